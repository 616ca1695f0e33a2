/*
 * Cell for one stamp. SetData shows the stamp sprite tinted with the HUD's selected colour and
 * sets up its new-content badge. Select broadcasts the StampItem on SelectStamp, then records the
 * stamp as used and hides the badge.
 */
using UnityEngine.UI;
using UnityEngine;

public class StampModule : InfiniteScrollModule
{
    #region Fields

    public StampItem Data;

    public Image Fill;
    public RectTransform Highlight;
    public NewContentBadge Badge;
    
    #endregion Fields

    protected override void Initialize()
    {
    }

    public override void Terminate()
    {
    }

    public override void SetData(BaseData data)
    {
        Data = data as StampItem;
        
        if(Data == null)
        {
            Debug.LogError("Error: Could not convert data to StampData.");
            return;
        }

        Rect.gameObject.name = Data.Id;
        Fill.sprite = Data.Stamp;
       
        // The tint is read only here, so a colour picked later shows on this cell only after
        // SetData runs again.
        Fill.color = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud").SelectedColor;
        
        _id = Data.Id;
        
        BaseData = data;
        Badge.Initialize(InvType.Stamp, Data.Id);
    }
        
    public override void Select()
    {
        DefaultSelectAnim();
        Highlight.gameObject.SetActive(true);
        
        Signal.Send(SignalType.SelectStamp, Data);
        
        Use();
    }
    
    public override void Unselect()
    {
        if(!_selected)
            return;
       
        Highlight.gameObject.SetActive(false);
        _selected = false;
    }
    
    public override void MarkSelected()
    {
        Highlight.gameObject.SetActive(true);
        _selected = true;
    }
    
    public override void Reset()
    {
    }

    /// <summary>
    /// Runs on every Select but not on MarkSelected, so restoring a selection does not count as
    /// use.
    /// </summary>
    private void Use()
    {
        Managers.UnlocksManager.UseUnlockable(InvType.Stamp, Data.Id);
        Badge.Hide();
    }
}
