/*
 * Acts as a scroll-list cell for one costume accessory in the pet dress-up location. SetData binds
 * an AccessoryUIItem, registers the cell with the location and shows it as worn (half-faded fill,
 * selected marker, shadow hidden) or not worn. Selecting, starting a drag and dropping are
 * announced through the CostumeSelect, CostumeDragStart and CostumeDrop signals for the location
 * to act on. While the cell is dragged, its shadow stays at the drawer spot and fades as the cell
 * moves vertically. Remove and UpdateShadow rely on the shadow position and color saved in
 * Initialize.
 */
using System;
using Red;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CostumeModule : InfiniteScrollModule
{
    public AccessoryUIItem  Data;

    public Image            Fill;
    public Image            Selected;
    public Image            Shadow;

    public NewContentBadge  Badge;

    private PetDressUpLocation _loc;

    private Vector2 _originalShadowPos;
    private Color   _originalShadowColor;

    /// <summary>
    /// Raises the initialize event.
    /// </summary>
    protected override void Initialize()
    {
        // These are the resting values that Remove restores and that UpdateShadow offsets and
        // fades from.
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
        if (_loc == null) {
            _loc = Managers.LocationManager.GetCurrentLocation<PetDressUpLocation>();
        }

        // A reused cell first unregisters its previous item, so the location stops tracking it
        // under the old accessory before it is rebound.
        if (Data != null) {
            _loc.UnregisterAccessoryUI(Data);
        }

        // A failed cast leaves Data null and the cell unregistered, because the old item was
        // already unregistered above.
        Data = data as AccessoryUIItem;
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

        _loc.RegisterAccessoryUI(this);

        // The worn state is read from the location without animation, so a recycled cell shows the
        // right state immediately.
        if (_loc.IsWearingAccessory(Data.Id, Data.Type)) {
            Wear(false);
        } else {
            Remove(false);
        }

        if(Badge != null)
        {
            // The badge is optional on this cell and is skipped when it is not assigned.
            Badge.Initialize(InvType.AccessoryUI, data.Id, false);
        }
    }

    /// <summary>
    /// Select this instance.
    /// </summary>
    public override void Select()
    {
        DefaultSelectAnim();
        _selected = true;

        Debug.LogWarning("Select Sticker: " + Data.Id + " Id: " + Data.Id);

        Signal.Send<CostumeModule>(SignalType.CostumeSelect, this);
    }

    /// <summary>
    /// Unselect this instance.
    /// </summary>
    public override void Unselect()
    {
        _selected = false;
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
        // Only an unselected cell brings its shadow back. For 0.15 seconds the step function and
        // its end callback rerun UpdateShadow, so the shadow tracks the cell as it returns.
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

        // Subtracting the cell's offset keeps the shadow visually at its original spot while the
        // cell moves. For example, with the cell at (0, 50) the shadow goes to original minus (0,
        // 50), dev is 50, fadeT is 0.5 and alpha is halved. At 100 or more it is fully
        // transparent.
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
    public void Wear(bool animate = true)
    {
        // Wear does not set _selected; only Remove and the selection methods change that flag.
        Fill.color = new Color(1, 1, 1, 0.5f);
        Selected.gameObject.SetActive(true);
        Shadow.gameObject.SetActive(false);

		if (animate) {
            DefaultSelectAnim();
        }

        if (Badge != null) {
            Badge.Hide(false);
        }

        // Wearing counts as using the unlockable, which can clear its new-content state.
        Managers.UnlocksManager.UseUnlockable(InvType.AccessoryUI, Data.Id);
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
        Debug.Log("Drag out Sticker: " + Data.Id);
        // The shadow is hidden while the item is dragged out of the strip; ReturnToDrawer shows it
        // again.
        Shadow.gameObject.SetActive(false);

        Signal.Send<CostumeModule>(SignalType.CostumeDragStart, this);
    }

    public override void ReleaseDragOut(Vector2 pos)
    {
        // The drop position goes out with the cell, and listeners decide whether it lands on the
        // pet.
        Signal.Send<Vector2, CostumeModule>(SignalType.CostumeDrop, pos, this);
    }
    
    /// <summary>
    /// Marks as selected.
    /// </summary>
    public override void MarkSelected()
    {   
        DefaultSelectAnim();
        _selected = true;
    }
}
