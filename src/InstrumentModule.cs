/*
 * Acts as a scroll-list cell for one instrument in the pet dance location. SetData binds an
 * InstrumentItem and shows it as attached or removed, based on whether the location reports it
 * active. A tap toggles it through AutoAssignInstrument or AutoRemoveInstrument, and a drop hands
 * the item and position to HandleDropInstrument. Here _selected tracks attachment: Attach sets it
 * and Remove clears it. Use marks the unlockable as used and hides the new-content badge.
 */
using Red;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class InstrumentModule : InfiniteScrollModule
{
    public InstrumentItem  Data;

    public Image            Fill;
    public Image            Selected;
    public Image            Shadow;

    public NewContentBadge  Badge;

    private PetDanceLocation _loc;

    private Vector2 _originalShadowPos;
    private Color   _originalShadowColor;

    /// <summary>
    /// Raises the initialize event.
    /// </summary>
    protected override void Initialize()
    {
        _originalShadowPos = Shadow.rectTransform.anchoredPosition;
        _originalShadowColor = Shadow.color;
	}
	
    /// <summary>
    /// Raises the terminate event.
    /// </summary>
    public override void Terminate()
    {
        
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    private void Update()
    {
		
	}

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetData(BaseData data)
    {
        // The location is looked up once, on the first bind, and reused for later rebinds of this
        // cell.
        if (_loc == null) {
            _loc = Managers.LocationManager.GetCurrentLocation<PetDanceLocation>();
        }

        Data = data as InstrumentItem;
        if(Data == null)
        {
            Debug.LogError("Error: Could not convert data to PatternData.");
            return;
        }

        Rect.gameObject.name = Data.Id;

        Fill.sprite = Data.Icon;
        Shadow.sprite = Data.Icon;

        _id = Data.Id;

        BaseData = data;

        if (_loc.InstrumentIsActive(_id)) {
            Attach(false);
        } else {
            Remove(false);
        }

        // Each bind starts with the instant-return flag cleared; only a drop the location accepts
        // sets it.
        InstantReturnOnRelease = false;
        Badge.Initialize(InvType.Instrument, data.Id, false);
    }

    /// <summary>
    /// Select this instance.
    /// </summary>
    public override void Select()
    {
        // _selected is saved and restored around DefaultSelectAnim, so the toggle below reads the
        // attached state from before the call.
        bool wasSelected = _selected;
        DefaultSelectAnim();
        _selected = wasSelected;

        Use();

        if (_loc != null) {
            // An unattached item is offered to the location for automatic placement; an attached
            // one is taken off.
            if (!_selected) {
                _loc.AutoAssignInstrument(Data);
            } else {
                _loc.AutoRemoveInstrument(Data);
            }
        }
    }

    /// <summary>
    /// Unselect this instance.
    /// </summary>
    public override void Unselect()
    {
    }

    public override void OnDrag(Vector3 pos, Vector3 delta)
    {
        UpdateShadow();
    }

    /// <summary>
    /// Returns to drawer.
    /// </summary>
    public override void ReturnToDrawer()
    {
        // For 0.15 seconds the step function and its end callback rerun UpdateShadow, so the
        // shadow follows the cell as it slides back.
        if (!_selected) {
            Shadow.gameObject.SetActive(true);
            RedTween.StepFunction(UpdateShadow, 0.15f, EaseType.Linear, UpdateShadow);
        }
    }

    private void UpdateShadow(float val)
    {
        UpdateShadow();
    }

    private void UpdateShadow()
    {
        if (Shadow == null) {
            return;
        }

        // The shadow is counter-offset by the cell's position so it stays put. For example, a cell
        // 25 units up gives dev 25, fadeT 0.25 and 75% of the original alpha.
        Shadow.rectTransform.anchoredPosition = _originalShadowPos + (Rect.anchoredPosition * -1);
        float dev = Mathf.Abs(Rect.anchoredPosition.y);

        float fadeT = Mathf.InverseLerp(0f, 100f, dev);
        float shadowVal = Mathf.Lerp(1, 0, fadeT);


        Color c = _originalShadowColor;
        c.a = c.a * shadowVal;
        Shadow.color = c;
    }

    /// <summary>
    /// Mark this item as being attached.
    /// </summary>
    /// <param name="animate">If set to <c>true</c> animate.</param>
    public void Attach(bool animate = true)
    {
        Fill.color = new Color(1, 1, 1, 0.5f);
        Selected.gameObject.SetActive(true);
        Shadow.gameObject.SetActive(false);

		if (animate) {
            DefaultSelectAnim();
        }   

        _selected = true;
    }

    /// <summary>
    /// Mark this item as being removed.
    /// </summary>
    /// <param name="animate">If set to <c>true</c> animate.</param>
    public void Remove(bool animate = true)
    {
        Fill.color = Color.white;
        Shadow.gameObject.SetActive(true);
        Shadow.color = _originalShadowColor;
        Shadow.rectTransform.anchoredPosition = _originalShadowPos;
        Selected.gameObject.SetActive(false);

        if (animate) {
            DefaultSelectAnim();
        }

        _selected = false;
    }

    public override void Reset()
    {
        
    }

    /// <summary>
    /// Marks as touched.
    /// </summary>
    public override void Touch()
    {
        
    }

    /// <summary>
    /// Drags out.
    /// </summary>
    public override void DragOut()
    {
        Shadow.gameObject.SetActive(false);
        // The flag is cleared at drag start so that a rejected drop animates back instead of
        // snapping.
        InstantReturnOnRelease = false;
        Use();
    }

    public override void ReleaseDragOut(Vector2 pos)
    {
        // When the location accepts the drop, the cell is marked to return instantly on release.
        if (_loc != null && _loc.HandleDropInstrument(Data, pos)) {
            InstantReturnOnRelease = true;
        }
    }

    private void Use()
    {
        Managers.UnlocksManager.UseUnlockable(InvType.Instrument, Data.Id);
        Badge.Hide(true);
    }
    
    /// <summary>
    /// Marks as selected.
    /// </summary>
    public override void MarkSelected()
    {   
    }
}
