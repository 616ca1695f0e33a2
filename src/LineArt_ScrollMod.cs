/*
 * A scroll-list entry for one line-art page. SetData fills the label, thumbnail and new-content
 * badge from a StickerItem, and the selection, focus and drag-out callbacks report to the line-art
 * dialog's controller found in Initialize. Selecting a page, or dropping a dragged one, marks the
 * unlockable as used, hides its badge and sends a SelectSticker signal carrying the item and a
 * position. The _selected flag shared by Select, Unselect, Focus and Unfocus keeps focus from
 * overriding a selection. The label colour follows the state: green when selected, red when
 * focused, grey otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineArt_ScrollMod : InfiniteScrollModule {

    public Text PageName;
    public Image PageThumb;
    public NewContentBadge Badge;

    private StickerItem _data;
    private LineArt_Ctrl _myController;

    public string Group {
        get { return _data.Group; }
    }

    public string Item {
        get { return _data.StickerId; }
    }

    public string ScrollId {
        get { return _data.Id; }
    }

    public StickerItem Sticker {
        get { return _data; }
    }

    protected override void Initialize () {
        _myController = Managers.DialogManager.GetDialog<LineArt_Ctrl>("LineArtDialog");
    }

    public override void Terminate () {
    }

    public override void SetData (BaseData data) {

        // The 'as' cast gives null for data of the wrong type as well as for null input; both
        // cases log and leave the entry's fields unchanged.
        _data = data as StickerItem;
        if (_data == null) {
            Debug.LogError("Error: Could not convert data to PatternData.");
            return;
        }

        Rect.gameObject.name = _data.Id;
        PageThumb.sprite = _data.Sticker;
        _id = _data.Id;
        BaseData = data;
        PageName.text = "Page: " + _data.Id + " - " + _data.Name;

        // The badge is keyed by the line-art inventory type plus the page id, which is the same
        // pair Use passes to the unlocks manager.
        Badge.Initialize(InvType.LineArt, data.Id, false);
    }

    public override void Select () {
        Debug.Log("Page Selected");

        _selected = true;
        PageName.color = Color.green;
        _myController.SelectItem(this);

        Use();

        // A zero position marks a tap selection; ReleaseDragOut sends the same signal with the
        // release point instead.
        Signal.Send<StickerItem, Vector2>(SignalType.SelectSticker, _data, Vector2.zero);
    }

    public override void Unselect () {
        // Only an entry that is currently selected tells the controller to clear its selection, so
        // repeated calls notify it once.
        if(_selected) {
            _selected = false;
            PageName.color = Color.grey;
            _myController.UnselectSelectedItem();
        }
    }

    public override void MarkSelected () {
    }

    public override void Reset ()
    {
        // Resets the base state, then restores the unselected grey label.
        base.Reset();
        PageName.color = Color.grey;
    }

    public override void DragOut () {

        Debug.Log ("Drag out Sticker: " + Item + " Id: " + ScrollId);
        _myController.DragOutLineArt();
    }

    public override void ReleaseDragOut (Vector2 pos) {
        // Example for the offset: with a 200×100 thumbnail and the release landing at local (-50,
        // 25) from its pivot, the absolute values (50, 25) map through InverseLerp to (0.25,
        // 0.25), and restoring the signs gives (-0.25, 0.25). InverseLerp clamps, so each
        // component stays between -1 and 1.
        RectTransform rectTransform = PageThumb.gameObject.GetComponent<RectTransform>();
        // The canvas camera is needed to map the screen point into the thumbnail's local space.
        Camera cam = Managers.DialogManager.GetCanvasType(_myController.Canvas).worldCamera;
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pos, cam, out localPos);
        Vector2 dragVector = new Vector2 (Mathf.Abs (localPos.x), Mathf.Abs (localPos.y));
        // The flag and offset are written on the shared StickerItem before the signal goes out, so
        // receivers can read them.
        _data.DragOut = true;
        Vector2 size = rectTransform.sizeDelta;
        Vector2 offset = new Vector2(Mathf.InverseLerp(0f, size.x, dragVector.x), Mathf.InverseLerp(0f, size.y, dragVector.y));

        // offset.xy contain the normalized distance from the image's center for our drag
        offset = new Vector2(
            localPos.x < 0f ? -offset.x : offset.x,
            localPos.y < 0f ? -offset.y : offset.y
        );

        _data.DragOffset = offset;        
        
        Signal.Send<StickerItem, Vector2>(SignalType.SelectSticker, _data, pos);

        Use();
        _myController.SelectItem(this);
    }

    public override void Focus()
    {
        // A selected page ignores focus and keeps its green label.
        if(_selected)
        {
            return;
        }

        Debug.Log("Focused on: " + _data.Name);

        if(_myController == null)
        {
            return;
        }

        _myController.FocusOnItem(this);

        Use();
        PageName.color = Color.red;
    }

    public override void Unfocus()
    {
        PageName.color = Color.grey;
        _myController.UnfocusPage();

        // Unfocusing a selected page also clears the selection in the controller.
        if(_selected)
        {
            _myController.UnselectSelectedItem();
            _selected = false;
        }
    }


    /// <summary>
    /// Shared by selection and drag release: it records use of this page's unlockable and hides the
    /// new-content badge.
    /// </summary>
    private void Use()
    {
        Managers.UnlocksManager.UseUnlockable(InvType.LineArt, _data.Id);
        Badge.Hide(true);
    }

    // Use this for initialization
    void Start () {
    }
	
    // Update is called once per frame
    void Update () {
    }

}
