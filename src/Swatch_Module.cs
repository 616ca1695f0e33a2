/*
 * Handles one colour swatch cell in a scroll list: SetData takes a SwatchData, tints the fill from
 * its hex colour and names the cell by its id, and selection toggles an optional highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class Swatch_Module : InfiniteScrollModule
{
    //DESIGN
    
    public SwatchData Data;
    public RectTransform    Highlight;

    public Image            Fill;
    
    protected override void Initialize()
    {
        if (Highlight != null)
        {
            Highlight.gameObject.SetActive(false);
        }
    }

    public override void Terminate()
    {
    }
    
    public override void SetData(BaseData data)
    {
        // Any other data type logs an error and leaves colour, name and id as they were, with Data
        // now null.
        Data = data as SwatchData;
        
        if (Data == null)
        {
            Debug.LogError("Error");
            return;
        }

        Color col;
        // The stored hex lacks a '#', which is added here for parsing.
        ColorUtility.TryParseHtmlString("#" + Data.Color, out col);
        Fill.color = col;
        
        Rect.gameObject.name = Data.Id;
        _id = Data.Id;
        BaseData = data;
    }
    
    public override void Reset()
    {
    }

    public override void Select()
    {
        DefaultSelectAnim();
        
        if (Highlight != null)
        {
            Highlight.gameObject.SetActive(true);
        }

        _selected = true;
        
        // Only Select announces the colour; MarkSelected shows the same state without sending
        // SelectColor and also re-centres the highlight.
        Signal.Send(SignalType.SelectColor, Data);
    }

    public override void Unselect()
    {
        if (!_selected)
            return;
        
        if (Highlight != null)
        {
            Highlight.gameObject.SetActive(false);
        }
        
        _selected = false;
    }

    public override void MarkSelected()
    {
        DefaultSelectAnim();
        _selected = true;

        if (Highlight != null)
        {
            Highlight.gameObject.SetActive(true);
            Highlight.anchoredPosition = Vector3.zero;
        }
    }
}
