/*
 * Runs the line art drawer. It fills an InfiniteScroll with the unlocked line art items, raises
 * the drawer and fades in the cover on enter, and lowers it again on exit or drag-out. The
 * starting item is chosen again on each enter: the last selected item first, then the item whose
 * Id matches DefaultLineArtId, then the first item. Selecting an item stores it and hides the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineArt_Ctrl : DialogController
{
    public InfiniteScroll ItemsScroll;
    public RectTransform DrawerContainer;

    public Image Cover;

    private StickerItem[] _items;
    private LineArt_ScrollMod _selectedItem;
    private LineArt_ScrollMod _focusedItem;
    private BaseData _focusedBook;
    private Red.RedTween.Set _drawerAnim;
    private StickerGroupData _startGroup;
    private StickerItem _startItem;
    private bool _settling;
    private bool _hidden;

    public string DefaultLineArtId = "0";

    protected override bool OnInitialize()
    {
        LoadLineArtData();

        ItemsScroll.SetSpacing(360f);
        ItemsScroll.SetItems(_items, this, "LineArt_Module", _startItem);
        // The drawer starts 1000 units below its place. ShowDrawer and HideDrawer move it relative
        // to where it is by +1000 and -1000, so the two calls must alternate to keep it aligned.
        DrawerContainer.anchoredPosition = new Vector2(0, -1000);

        return true;
    }

    protected override void OnTerminate()
    {

    }

    protected override void OnEnter()
    {
        SetStartItemAndGroup();

        ItemsScroll.ResetItems(_startItem);
        Managers.Game.Surface.Stickers.DeselectSticker();
        
        _settling = true;
        // _settling stays true until the scroll finishes settling on the start item.
        ItemsScroll.SettleOnStartItem(800f, 1.5f, () => { _settling = false; });

        ShowDrawer(Entered);
    }

    protected override void OnExit()
    {
        // DragOutLineArt has already lowered the drawer, so a second move down is skipped.
        if (_hidden)
        {
            Exited();
            return;
        }        
        HideDrawer(Exited);
    }

    private void LoadLineArtData()
    {
        _items = Managers.Inventory.GetUnlockedItemList<StickerItem>(InvType.LineArt);
        LineArtData data = Managers.DataHub.GetData<LineArtData>();

        if (data == null)
        {
            return;
        }

        SetStartItemAndGroup();
    }

    private void SetStartItemAndGroup()
    {
        // Needs at least one unlocked item; with an empty array this index throws.
        _startItem = _items[0];
        if (_selectedItem != null)
        {
            _startItem = _selectedItem.Sticker;
        }
        else
        {
            for (int i = 0; i < _items.Length; ++i)
            {
                if (_items[i].Id == DefaultLineArtId)
                {
                    _startItem = _items[i];
                    break;
                }
            }
        }
    }

    private System.Collections.Generic.List<PageScrollData> GetFeaturedPages()
    {
        System.Collections.Generic.List<PageScrollData> content = new System.Collections.Generic.List<PageScrollData>();
        System.Collections.Generic.List<string> ids = Managers.ArtOrganizer.GetCurrentFeatures();

        for (int i = 0; i < ids.Count; i++)
        {
            // Each featured id is wrapped with the fixed first argument "0".
            PageScrollData data = new PageScrollData("0", ids[i]);
            content.Add(data);
        }

        return content;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void SelectGroup(StickerGroupData group)
    {
        for (int i = 0; i < _items.Length; ++i)
        {
            // Jumps to the first item belonging to the group. If no item matches, nothing happens.
            if (_items[i].Group == group.Id)
            {
                ItemsScroll.JumpToItem(_items[i]);
                return;
            }
        }
    }

    public void DragOutLineArt()
    {
        HideDrawer(null);
    }

    private void HideDrawer(System.Action end)
    {
        _hidden = true;
        _drawerAnim = Red.RedTween.CreateSet("AnimateOut");
        _drawerAnim.Track(0, true).AddUIMoveBy(DrawerContainer, new Vector3(0, -1000, 0), 0.3f, Red.EaseType.EaseInQuad);
        // The cover fades to 0 in parallel with the 0.3 second drop, and end runs when the whole
        // set finishes.
        _drawerAnim.Track(1, true).AddUIFadeTo(Cover, 0, 0.4f, Red.EaseType.Linear);
        _drawerAnim.SetEndAction(end);
        _drawerAnim.Play();
    }

    private void ShowDrawer(System.Action end)
    {
        _hidden = false;
        _drawerAnim = Red.RedTween.CreateSet("AnimateIn");
        _drawerAnim.Track(0, true).AddUIMoveBy(DrawerContainer, new Vector3(0, 1000, 0), 0.8f, Red.EaseType.EaseOutQuint);
        // The cover fades to a quarter alpha while the drawer rises over 0.8 seconds.
        _drawerAnim.Track(1, true).AddUIFadeTo(Cover, 0.25f, 0.4f, Red.EaseType.Linear);
        _drawerAnim.SetEndAction(end);
        _drawerAnim.Play();
    }

    public void SelectItem(LineArt_ScrollMod item)
    {
        // Kept so that the next OnEnter starts the scroll on this item, until UnselectSelectedItem
        // clears it.
        _selectedItem = item;
        Managers.DialogManager.Hide("LineArtDialog");
    }

    public void UnselectSelectedItem()
    {
        _selectedItem = null;
    }

    public void FocusOnItem(LineArt_ScrollMod page)
    {
        _focusedItem = page;
        if (_settling)
        {
            return;
        }        
    }

    public void UnfocusPage()
    {
        _focusedItem = null;
    }

    public void CloseDrawer()
    {
        Managers.DialogManager.Hide("LineArtDialog");
    }

}
