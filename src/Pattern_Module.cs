/*
 * Cell for one pattern. SetData shows the pattern's thumbnail. Select highlights the cell and
 * broadcasts the pattern id on SelectPattern for the patterns drawer to apply, while MarkSelected
 * highlights it without broadcasting.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pattern_Module : InfiniteScrollModule
{
    #region Fields
    
    public PatternItem Data;
    
    public Image Fill;
    public Sprite DefaultSprite;
    public RectTransform Highlight;
    
    #endregion Fields
    
    protected override void Initialize()
    {
        Highlight.gameObject.SetActive(false);
    }

    public override void Terminate()
    {
    }

    /// <summary>
    /// On a failed cast, Data becomes null and the method returns before _id or BaseData change. A
    /// missing thumbnail falls back to DefaultSprite.
    /// </summary>
    public override void SetData(BaseData data)
    {
        Data = data as PatternItem;
        
        if(Data == null)
        {
            Debug.LogError("Error: Could not convert data to PatternData.");
            return;
        }
        
        if (Data.Thumbnail == null)
        {
            Debug.LogWarning("Could not find Sprite: " + data.Id);
            Fill.sprite = DefaultSprite;
        }
        else
        {
            Fill.sprite = Data.Thumbnail;
        }
        
        Rect.gameObject.name = Data.Id;

        _id = Data.Id;
        BaseData = data;
    }
        
    public override void Select()
    {
        DefaultSelectAnim();
        _selected = true;
        Highlight.gameObject.SetActive(true);
        
        Signal.Send(SignalType.SelectPattern, Data.Id);
    }
    
    /// <summary>
    /// Does nothing unless the cell is selected, so unselecting an unselected cell has no effect.
    /// </summary>
    public override void Unselect()
    {
        if(!_selected)
            return;
       
        Color backgroundColor;
        ColorUtility.TryParseHtmlString("#FECB33FF", out backgroundColor);
        Highlight.gameObject.SetActive(false);
        _selected = false;
    }
    
    /// <summary>
    /// Plays the same animation and shows the same highlight as Select, with the highlight
    /// recentred, but sends no signal, so neither the drawer nor the surface is told.
    /// </summary>
    public override void MarkSelected()
    {
        DefaultSelectAnim();
        Highlight.gameObject.SetActive(true);
        Highlight.anchoredPosition = Vector3.zero;

        _selected = true;
    }
    
    public override void Reset()
    {
    }
}
