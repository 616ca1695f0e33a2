/*
 * Scroll-list cell that shows one sticker item and turns taps and drags into sticker placement.
 * SetData binds the item, its icon and its new-content badge. Select flies a copy of the icon
 * outward, and when that tween ends it draws the sticker and signals the selection. DragOut
 * signals a drag, and ReleaseDragOut records where on the icon the finger let go before it draws
 * and signals. Select and DragOut both call Use, which marks the sticker used and hides the badge;
 * the item's DragOut flag is set on release and cleared by Touch and Unselect.
 */
using UnityEngine;
using UnityEngine.UI;

public class StickerModule : InfiniteScrollModule
{
    public StickerItem Data;
    public Image Fill;
    public RectTransform Highlight;
    public NewContentBadge Badge;

    /// <summary>
    /// The highlight starts hidden and is shown only by Select or MarkSelected.
    /// </summary>
    protected override void Initialize()
    {
        Highlight.gameObject.SetActive(false);
    }

    public override void Terminate()
    {
    }

    /// <summary>
    /// Anything that is not a StickerItem is logged and rejected, with Data left null and nothing
    /// else changed.
    /// </summary>
    public override void SetData(BaseData data)
    {
        Data = data as StickerItem;
        if (Data == null)
        {
            Debug.LogError("Error: Could not convert data to PatternData.");
            return;
        }

        Rect.gameObject.name = Data.Id;

        Fill.sprite = Data.StickerIcon;

        // _id and BaseData are set only after the cast succeeds, so a rejected item keeps the
        // previous values here.
        _id = Data.Id;
        BaseData = data;

        Badge.Initialize(InvType.Sticker, Data.Id);
    }

    public override void Select()
    {
        DefaultSelectAnim();
        _selected = true;
        Highlight.gameObject.SetActive(true);
        Debug.LogWarning("Select Sticker: " + Data.Name + " Id: " + Data.Id);
        // The fly-out tween draws the sticker and sends SelectSticker when it ends, so selection
        // finishes after the animation rather than here.
        AnimateStickerOut();

        Use();
    }

    public override void Unselect()
    {
        // Returns early when the cell is not selected, so repeated calls touch neither the
        // highlight nor the drag flag.
        if (!_selected) return;

        Highlight.gameObject.SetActive(false);

        _selected = false;
        Data.DragOut = false;
    }

    public override void Reset()
    {
    }

    public override void Touch()
    {
        // Clears a drag flag left over from an earlier release at the start of a new touch.
        Data.DragOut = false;
    }

    public override void DragOut()
    {
        Debug.Log("Drag out Sticker: " + Data.Name + " Id: " + Data.Id);
        Highlight.gameObject.SetActive(false);
        Signal.Send(SignalType.DragSticker, Data);

        Use();
    }

    /// <summary>
    /// Converts the release point into the fill's local space, relative to its pivot, and stores a
    /// signed fraction of the fill size per axis in DragOffset. Example: size 100×100 and local
    /// point (-30, 60) give an abs offset of (30, 60), fractions (0.3, 0.6) and a DragOffset of
    /// (-0.3, 0.6). InverseLerp clamps, so a point beyond the size gives ±1.
    /// </summary>
    public override void ReleaseDragOut(Vector2 pos)
    {
        RectTransform fillRect = Fill.gameObject.GetComponent<RectTransform>();
        var dialog = Managers.DialogManager.GetDialog("ColoringToolsDialog");
        // The camera comes from the canvas of the ColoringTools dialog, and the conversion uses it
        // to map screen space.
        Camera cam = Managers.DialogManager.GetCanvasType(dialog.Canvas).worldCamera;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(fillRect, pos, cam, out Vector2 localPoint);

        var offset = new Vector2(Mathf.Abs(localPoint.x), Mathf.Abs(localPoint.y));
        Data.DragOut = true;

        var size = fillRect.sizeDelta;
        var uniformOffset = new Vector2(Mathf.InverseLerp(0, size.x, offset.x), Mathf.InverseLerp(0, size.y, offset.y));
        var offsetVector = new Vector2(localPoint.x < 0 ? -uniformOffset.x : uniformOffset.x,
            localPoint.y < 0 ? -uniformOffset.y : uniformOffset.y);
        Data.DragOffset = offsetVector;

        // Draws and signals at once with the release position, unlike Select, which waits for its
        // tween and sends Vector2.zero.
        Managers.Game.Surface.Stickers.DrawSticker();
        Signal.Send(SignalType.SelectSticker, Data, pos);

        Debug.Log($"Position: {pos} - Offset: {localPoint} OffPercent: {uniformOffset}");
    }

    /// <summary>
    /// Gives the selected look without the fly-out, Use or any signal, and recentres the highlight.
    /// </summary>
    public override void MarkSelected()
    {
        DefaultSelectAnim();

        Highlight.gameObject.SetActive(true);
        Highlight.anchoredPosition = Vector3.zero;
        _selected = true;
    }

    private void Use()
    {
        Managers.UnlocksManager.UseUnlockable(InvType.Sticker, Data.Id);
        Badge.Hide();
    }

    /// <summary>
    /// Reparents a copy of the icon with its world position kept, then runs move and scale on two
    /// tracks at the same time.
    /// </summary>
    private void AnimateStickerOut()
    {
        // Instantiating under the fill's own parent gives the copy the fill's local layout before
        // it is moved to Parent.
        Image flyer = Instantiate(Fill, Fill.transform.parent, false);
        flyer.transform.SetParent(Parent.transform, true);
        // DragSticker is also sent as the flight starts, so listeners get the item before the
        // tween runs.
        Signal.Send(SignalType.DragSticker, Data);

        var rect = flyer.gameObject.GetComponent<RectTransform>();
        // The move is the negated anchored position plus 200 units up, split into two halves on
        // one track. Example: anchored (40, -10) gives a move of (-40, 210), so each half is (-20,
        // 105).
        Vector3 move = rect.anchoredPosition * -1;
        move += new Vector3(0, 200, 0);
        var set = Red.RedTween.CreateSet("thing");
        set.Track().AddUIMoveBy(rect, move * .5f, .3f, Red.EaseType.EaseInQuad);
        set.Track().AddUIMoveBy(rect, move * .5f, .3f, Red.EaseType.EaseOutQuart);
        // The second track scales up to 2.5 and back to 1 over the same 0.6 seconds as the move.
        set.Track(1).AddScaleTo(flyer.gameObject, 2.5f, .3f, Red.EaseType.EaseOutQuad);
        set.Track(1).AddScaleTo(flyer.gameObject, 1f, .3f, Red.EaseType.EaseInQuart);

        // The copy is destroyed once the flight ends; this module keeps its own fill.
        set.SetEndAction(() =>
        {
            Managers.Game.Surface.Stickers.DrawSticker();
            Signal.Send(SignalType.SelectSticker, Data, Vector2.zero);

            Destroy(flyer.gameObject);
        });
        set.Play();
    }
}
