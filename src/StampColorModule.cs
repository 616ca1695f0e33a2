/*
 * Cell for one stamp colour. SetData fills the image with the swatch's hex colour, and Select
 * broadcasts the SwatchData on SelectStampColor, which the stamps drawer listens for.
 */
using UnityEngine;
using UnityEngine.UI;

public class StampColorModule : InfiniteScrollModule
{
    #region Fields

    public SwatchData Data;

    public Image Fill;
    public Image Highlight;
    public Image Outline;
    
    #endregion Fields

    protected override void Initialize()
    {
    }

    public override void Terminate()
    {
    }

    public override void SetData(BaseData data)
    {
        // On a failed cast, Data becomes null and the method returns, leaving the previous fill,
        // name and id in place.
        Data = data as SwatchData;
        
        if(Data == null)
        {
            Debug.LogError("Error: Could not convert data to SwatchData.");
            return;
        }

        Rect.gameObject.name = Data.Id;
        
        Color backgroundColor;
        ColorUtility.TryParseHtmlString("#" + Data.Color, out backgroundColor);
        Fill.color = backgroundColor;

        // A fill that is exactly Color.white triggers HandleWhite, which turns on the optional
        // Outline and tints the Highlight grey at 0.75.
        if (backgroundColor.Equals(Color.white))
        {
            HandleWhite();
        }
        
        _id = Data.Id;
        
        // The highlight starts hidden for every bound swatch, and Select or MarkSelected turns it
        // back on.
        Highlight.gameObject.SetActive(false);
        BaseData = data;
    }

    private void HandleWhite()
    {
        if (Outline != null)
        {
            Outline.gameObject.SetActive(true);
        }
        
        Highlight.color = new Color(.75f,.75f,.75f);
    }
        
    public override void Select()
    {
        DefaultSelectAnim();
        Highlight.gameObject.SetActive(true);
        
        Signal.Send(SignalType.SelectStampColor, Data);
    }
    
    public override void Unselect()
    {
        if(!_selected)
            return;
       
        Highlight.gameObject.SetActive(false);
        _selected = false;
    }
    
    /// <summary>
    /// Shows the highlight without animation, sound or signal.
    /// </summary>
    public override void MarkSelected()
    {
        Highlight.gameObject.SetActive(true);
        _selected = true;
    }
    
    public override void Reset()
    {
    }
}
