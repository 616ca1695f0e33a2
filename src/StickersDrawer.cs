/*
 * Drawer panel that lists unlocked stickers in an infinite scroll and tracks which one is
 * selected. Activate fetches the items and takes the selection from _selectedId, or from the HUD
 * when neither that nor an earlier selection exists, then hands both to the scroll. HandleOpen
 * slides the frame up and clears the chosen flag, and picking a sticker or a tool sets it. If the
 * drawer closes with a sticker held but nothing chosen, HandleClose asks the sticker surface to
 * reselect.
 */
using UnityEngine;

public class StickersDrawer : ColoringDrawer
{
    public string DefaultSticker = "0";
    public InfiniteScroll Scroll;

    private StickerItem[] _items;
    private StickerItem _selectedSticker;
    /// <summary>
    /// Reset to false on every open; it tells HandleClose whether a sticker or tool was picked
    /// during this opening.
    /// </summary>
    private bool _stickerOrToolChosen;

    void Start()
    {
    }

    protected override void Reset(DialogController ctrl)
    {
        // Moves the frame to (240, 0) and empties the scroll; HandleOpen later repositions it
        // before sliding.
        Frame.anchoredPosition = new Vector2(240, 0);
        Scroll.Clear();
    }

    public override void Activate()
    {
        _items = Managers.Inventory.GetUnlockedItemList<StickerItem>(InvType.Sticker);

        // An explicit _selectedId wins; otherwise an existing selection is kept, and the HUD is
        // read only when there is none.
        if (_selectedId != null)
        {
            _selectedSticker = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, _selectedId);
        }
        else if(_selectedSticker == null)
        {
            var hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
            _selectedSticker = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, hud.SelectedSticker);
        }

        Scroll.SetSpacing(130);
        Scroll.SetItems(_items, _myController, "Sticker_Swatch", _selectedSticker);
        base.Activate();
    }

    #region Open / Close
    protected override void HandleOpen()
    {
        // Starts 240 units below and moves up by 240 over 0.5 s, ending at the origin.
        Frame.anchoredPosition = new Vector2(0, -240);
        Red.RedTween.UIMoveBy(Frame, new Vector3(0, 240, 0), .5f, Red.EaseType.EaseOutQuart, Opened);
        Scroll.SlideIn();
        _stickerOrToolChosen = false;
    }

    protected override void HandleClose()
    {
        Red.RedTween.UIMoveBy(Frame, new Vector3(0, -240, 0), .3f, Red.EaseType.EaseInQuart, Closed);

        if (!_stickerOrToolChosen)
        {
            if (_selectedSticker != null)
            {
                Managers.Game.Surface.Stickers.HandleReselectSticker();
            }
        }
    }
    #endregion

    public void HandleStickerSelect(StickerItem sticker)
    {
        _selectedSticker = sticker;
        _stickerOrToolChosen = true;
        // The id is passed to the controller so the scroll marks this sticker as selected.
        _myController.SetSelected(sticker.Id);
    }

    public void HandleToolSelect()
    {
        _stickerOrToolChosen = true;
        Managers.Game.Surface.Stickers.DrawSticker();
    }
}
