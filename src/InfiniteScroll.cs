/*
 * Shows a looping list of items in a fixed row of Width slots by recycling them: when the
 * Container moves, a slot that passes one end is moved to the other end and given the next item.
 * _items holds the list in display order, _slots and _swatches are parallel arrays of slot
 * transforms and their modules, and _topPointer and _botPointer index the items in the end slots.
 * SetItems or SetGroupedItems must run first to set the controller, build slots and fill modules.
 * Pointer handlers registered in Start drive drags, snapping flings, click selection and dragging
 * modules out of the row.
 */
using System;
using Red;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InfiniteScroll : MonoBehaviour
{
	public RectTransform Container;
	public GameObject SlotTemplate;
	public GameObject DividerTemplate;
	/// <summary>
	/// Number of slots Initialize builds; with an odd count one slot rests exactly at x 0, the
	/// center that focus and snapping aim for.
	/// </summary>
	public int Width;
	public float VerticalSpacing;
	public float HorzSpacing;
	public bool LeftToRight;
	public bool SelectCentered;
	public bool FocusCentered;
	public bool FreeDrag;
	public bool CenterWhenSelected;
	public bool DragableItems;
	/// <summary>
	/// Side of the Container's pivot through which the pointer must leave to start dragging a
	/// module out; the check is not exclusive, so a diagonal exit counts when one axis matches.
	/// </summary>
	public DirectionType DragOutDirection;
	public bool UseCurve;
	public float CurveHeight;
	public float CurveWidth;

	// ------------------------- SCROLL VIEW DATA
	BaseData[] _items;

	/// <summary>
	/// Slot 0 starts rightmost and each next slot sits one HorzSpacing further left; _swatches
	/// holds each slot's module at the same index.
	/// </summary>
	RectTransform[] _slots;

	/// <summary>
	/// An entry stays null where FillContent could not create a module, which is why the lookups
	/// below check for null.
	/// </summary>
	InfiniteScrollModule[] _swatches;
	
	/// <summary>
	/// Index in _items of the centered item. With no focused module it counts half the slot count
	/// on from _topPointer, wrapping once: 10 items, 5 slots and _topPointer 8 give 8 + 2 = 10,
	/// wrapped to 0. Otherwise it returns the first _items index whose Id matches the focused
	/// module.
	/// </summary>
	private int CenterPointer
	{
		get
		{
			if(_focusedModule == null)
			{
				int centerIndex = _topPointer + _slots.Length/2;
				if(centerIndex >= _items.Length)
				{
					centerIndex -= _items.Length;
				}
				return centerIndex;
			}
			else
			{
				for(int i = 0; i < _items.Length; i++)
				{
					if(_items[i].Id == _focusedModule.Id)
					{
						return i;
					}
				}
				Debug.LogError("Could not find focus module.");
				// Fallback when the focused Id is not in _items: the rounded midpoint of the two
				// pointers.
				return Mathf.RoundToInt(Mathf.Lerp(_topPointer, _botPointer, 0.5f));
			}
		}
	}

	public string CenterItemId
	{
		get { return _items[CenterPointer].Id; }
	}

	public InfiniteScrollModule FocusedModule
	{
		get { return _focusedModule; }
	}
	
	UnityEngine.EventSystems.EventTrigger Trigger;

	bool _initialized;
	public bool Initialized
	{
		get { return _initialized; }
	}

	/// <summary>
	/// Container units per screen pixel, applied to drag deltas; it stays 1 until SetScaleFactor
	/// replaces it.
	/// </summary>
	private float _scaleFactor = 1;
	/// <summary>
	/// False while the whole list fits (see Initialize); _centerWhenSelected keeps the
	/// CenterWhenSelected value that Clear restores.
	/// </summary>
	private bool _scrollActive = true;
	private bool _centerWhenSelected;
	
	/// <summary>
	/// Visible canvas width in Container units; the literal only applies until
	/// CalculateContainerWidth runs in Initialize.
	/// </summary>
	float _containerWidth = 1150;

	private string _moduleName;
	private string _dividerName;
	
	/// <summary>
	/// Registers the pointer handlers on the EventTrigger this object must carry, and with UseCurve
	/// prepares the easing function and 1/CurveWidth that ApplyCurve uses to normalize slot x.
	/// </summary>
	private void Start()
	{
		Trigger = GetComponent<EventTrigger>();

		EventTrigger.Entry dragEntry = new EventTrigger.Entry();
		dragEntry.eventID = EventTriggerType.Drag;
		dragEntry.callback.AddListener((data) => { OnDragDelegate((PointerEventData)data); });
		Trigger.triggers.Add(dragEntry);

		EventTrigger.Entry touchEntry = new EventTrigger.Entry();
		touchEntry.eventID = EventTriggerType.PointerDown;
		touchEntry.callback.AddListener((data) => { OnTouchDelegate((PointerEventData)data); });
		Trigger.triggers.Add(touchEntry);

		EventTrigger.Entry releaseEntry = new EventTrigger.Entry();
		releaseEntry.eventID = EventTriggerType.PointerUp;
		releaseEntry.callback.AddListener((data) => { OnReleaseDelegate((PointerEventData)data); });
		Trigger.triggers.Add(releaseEntry);

		EventTrigger.Entry clickEntry = new EventTrigger.Entry();
		clickEntry.eventID = EventTriggerType.PointerClick;
		clickEntry.callback.AddListener((data) => { OnClickDelegate((PointerEventData)data); });
		Trigger.triggers.Add(clickEntry);

		EventTrigger.Entry exitEntry = new EventTrigger.Entry();
		exitEntry.eventID = EventTriggerType.PointerExit;
		exitEntry.callback.AddListener((data) => { OnPointerExitDelegate((PointerEventData)data); });
		Trigger.triggers.Add(exitEntry);

		if(UseCurve)
		{
			_curve = Easing.EaseFunction(EaseType.EaseInSine);
			_curveWidthFactor = 1/CurveWidth;
		}
	}
	
	private void Update()
	{
		// Nothing runs before Initialize or while the row fits. Recycling and focus checks run
		// only during a touch or tween, when the Container can move, but the curve is reapplied
		// every frame.
		if(!_initialized || !_scrollActive)
			{
				return;
			}
			if(_touching || _tween != null)
			{
				EvaluateSlotShift();
				EvaluateFocus();
			}
			
			if(_initialized && UseCurve)
			{
				ApplyCurve();
			}
	}

	/// <summary>
	/// Signed x step of the last drag frame, or the distance of the current slide; its sign picks
	/// the end EvaluateSlotShift recycles from, and at release it sets the fling length.
	/// </summary>
	private float _releaseVelocity;

	/// <summary>
	/// Running Container tween; while non-null Update keeps recycling, and a new slide or a touch
	/// ends it early.
	/// </summary>
	private RedTween.Set _tween;

	private bool _touching;
	/// <summary>
	/// X positions of the rightmost and leftmost slots, kept current by ShiftSlot as slots jump
	/// between ends.
	/// </summary>
	private float _topSlot;
	private float _botSlot;

	/// <summary>
	/// Item indices shown in the rightmost and leftmost slots; both step together and wrap within
	/// _items.Length.
	/// </summary>
	private int _topPointer;
	private int _botPointer;

	private DialogController _controller;

	private InfiniteScrollModule _selectedModule;
	private InfiniteScrollModule _touchedModule;

	private InfiniteScrollModule _focusedModule;
	private BaseData _selectedItem;

	private Vector2 _touchPosition;

	private Vector2 _touchedDrag;
	
	private Canvas _ctrlCanvas;
	
	private RectTransform _rect;
	
	private RectTransform _dragFromRect;
	
	/// <summary>
	/// True while a module pulled out of the row follows the pointer freely, until release.
	/// </summary>
	private bool _placingDraggedItem;

	private Easing.Function _curve;
	private float _curveWidthFactor;
	
	// -------------------- Scale Calc
	private float _usableScreenWidth;
	
	private bool _scaleFactorSet;

	/// <summary>
	/// Sets each slot's y from its offset (Container x plus slot x) scaled by 1/CurveWidth, passing
	/// plus and minus half CurveHeight to the easing function as its two ends; the slot's own y,
	/// including the template's offset, is replaced.
	/// </summary>
	private void ApplyCurve()
	{
		for(int i = 0; i < _slots.Length; i++)
		{
			float x = Container.anchoredPosition.x + _slots[i].anchoredPosition.x;
			float xN = x*_curveWidthFactor; //normalized
			
			float y = _curve(CurveHeight*0.5f, CurveHeight*-0.5f, xN);
			_slots[i].anchoredPosition = new Vector2(_slots[i].anchoredPosition.x, y);
		}
	}

	public void SetFocusCentered(bool focus)
	{
		FocusCentered = focus;
	}

	/// <summary>
	/// Destroys the slot objects and empties the arrays, so the next SetItems or SetGroupedItems
	/// rebuilds the slots through Initialize.
	/// </summary>
	public void Clear()
	{
		if (_slots != null && _slots.Length > 0)
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				Destroy(_slots[i].gameObject);
			}
		}

		_slots = new RectTransform[0];
		_swatches = new Swatch_Module[0];
		_items = new SwatchData[0];

		// A strip whose last list fitted scrolls and centers again for the next one, which
		// Initialize measures anew.
		if (!_scrollActive)
		{
			_scrollActive = true;
			CenterWhenSelected = _centerWhenSelected;
		}

		_initialized = false;
	}

	private void OnDestroy()
	{
		if (_touchedModule!=null)
			Destroy(_touchedModule.gameObject);
	}

	/// <summary>
	/// Takes the canvas from _controller, so SetItems or SetGroupedItems must assign it first. Slot
	/// i sits at (Width - 1) * HorzSpacing / 2 - i * HorzSpacing: with Width 5 and spacing 100 the
	/// slots are at 200, 100, 0, -100, -200, so _topSlot is 200 and _botSlot -200.
	/// </summary>
	public void Initialize(string canvas)
	{
		_ctrlCanvas = Managers.DialogManager.GetCanvasType(_controller.Canvas);
		CalculateContainerWidth();

		_rect = gameObject.GetComponent<RectTransform>();

		if (_slots != null && _slots.Length > 0)
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				Destroy(_slots[i].gameObject);
			}
		}
		
		Container.anchoredPosition = Vector2.zero;

		_slots = new RectTransform[Width];

		var temp_slotRT = SlotTemplate.GetComponent<RectTransform>();

		for (int i = 0; i < Width; i++)
		{
			var slotGO = Instantiate(SlotTemplate, Container);
			slotGO.SetActive(true);
			slotGO.name = "Slot_" + i;

			RectTransform slotRT = slotGO.GetComponent<RectTransform>();
			slotRT.sizeDelta = new Vector2(HorzSpacing, VerticalSpacing);
			float dist = (Width - 1) * HorzSpacing * 0.5f - i * HorzSpacing;
			slotRT.anchoredPosition = new Vector3(dist, temp_slotRT.anchoredPosition.y);

			_slots[i] = slotRT;

			if (i == 0) _topSlot = slotRT.anchoredPosition.x;
			if (i == Width - 1) _botSlot = slotRT.anchoredPosition.x;
		}

		// When every item fits inside the visible width, scrolling and centering on selection are
		// turned off until Clear.
		if (_slots.Length == _items.Length && _items.Length * HorzSpacing < _containerWidth)
		{
			// E.g. 5 items in 5 slots at spacing 200 span 1000 units, under a 1150-unit container,
			// so the row fits.
			Debug.Log("No Need to scroll this " + gameObject.name);
			_scrollActive = false;
			_centerWhenSelected = CenterWhenSelected;
			CenterWhenSelected = false;
		}

		_initialized = true;
	}

	/// <summary>
	/// Maps the canvas rect's corners to world and then screen space, and maps their two screen x
	/// values, at screen y 0, into Container's local space; the distance is the visible width in
	/// Container units. Without a canvas RectTransform the full screen width is used.
	/// _usableScreenWidth keeps the same span in pixels.
	/// </summary>
	private void CalculateContainerWidth()
	{
		_usableScreenWidth = Screen.width;
		
		
		var touchMinPos = new Vector2(0, 0); //Added for Short Screen
		var touchMaxPos = new Vector2(Screen.width, 0); //Added for Short Screen
		
		var canvasRect = _ctrlCanvas.GetComponent<RectTransform>();
		if (canvasRect!=null)
		{
			var canvasMinPos = (Vector3) canvasRect.rect.min;
			var canvasMaxPos = (Vector3) canvasRect.rect.max;
			canvasMinPos = _ctrlCanvas.transform.TransformPoint(canvasMinPos);
			canvasMaxPos = _ctrlCanvas.transform.TransformPoint(canvasMaxPos);
			canvasMinPos = (Vector3) RectTransformUtility.WorldToScreenPoint(_ctrlCanvas.worldCamera, canvasMinPos);
			canvasMaxPos = (Vector3) RectTransformUtility.WorldToScreenPoint(_ctrlCanvas.worldCamera, canvasMaxPos);

			touchMinPos.x = canvasMinPos.x;
			touchMaxPos.x = canvasMaxPos.x;

			_usableScreenWidth = touchMaxPos.x - touchMinPos.x;
		}
		
		Vector2 containerMin;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(Container, touchMinPos, _ctrlCanvas.worldCamera, out containerMin);

		Vector2 containerMax;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(Container, touchMaxPos, _ctrlCanvas.worldCamera, out containerMax);

		_containerWidth = Vector2.Distance(containerMin, containerMax);
	}

	/// <summary>
	/// Runs only while _scaleFactor is still 1, so once set it is kept, even across Clear. E.g.
	/// 1150 Container units over 575 screen pixels give 2, so a 10-pixel drag moves the Container
	/// 20 units.
	/// </summary>
	void SetScaleFactor()
	{
		if (!Mathf.Approximately(_scaleFactor, 1f) || Container == null || Container.gameObject == null)
			return;
		
		_scaleFactor = _containerWidth / _usableScreenWidth;

		_scaleFactorSet = true;
	}
	
	
	public void SetSpacing(float space)
	{
		HorzSpacing = space;
	}

	/// <summary>
	/// Flattens the groups with one divider entry after each group, the last included, so the count
	/// is groups plus items: groups of 3 and 2 give 7 entries, a0 a1 a2 Divider_0 b0 b1 Divider_1.
	/// With LeftToRight the sequence is written from the array's end, reversing it; dividers are
	/// later recognised by their Id prefix.
	/// </summary>
	public void SetGroupedItems(BaseData[][] items, DialogController ctrl, string module, string divider, BaseData selected = null)
	{
		if(items.Length == 0)
		{
			Debug.LogError("There are no items to fill the scroll");
			return;
		}

		_moduleName = module;
		_dividerName = divider;
		_controller = ctrl;

		int itemCount = items.Length;
		int differentTypes = 0;
		for (int i = 0; i < items.Length; i++)
		{
			itemCount += items[i].Length;
		}
		_items = new BaseData[itemCount];
		int index = 0;

		for (int j = 0; j < items.Length; j++)
		{
			for (int jj = 0; jj < items[j].Length; jj++)
			{
				if (LeftToRight)
				{
					_items[_items.Length - 1 - index] = items[j][jj];
				}
				else
				{
					_items[index] = items[j][jj];
				}
				index++;
			}

			if (LeftToRight)
			{
				_items[_items.Length - 1 - index] = new BaseData("Divider_" + differentTypes);
			}
			else
			{
				_items[index] = new BaseData("Divider_" + differentTypes);
			}
			differentTypes++;
			index++;
		}

		if (!_initialized)
			Initialize(ctrl.Canvas);
		
		SetScaleFactor();
		
		FillContent(selected, module, divider);
	}
	
	/// <summary>
	/// Copies the items, reversed with LeftToRight, builds the slots on first use and fills them so
	/// that selected sits in slot Width / 2.
	/// </summary>
	public void SetItems(BaseData[] items, DialogController ctrl, string module, BaseData selected = null)
	{
		if(items.Length == 0)
		{
			Debug.LogError("There are no items to fill the scroll");
			return;
		}

		_moduleName = module;
		_dividerName = string.Empty;
		
		_items = new BaseData[items.Length];
		_controller = ctrl;
		for (int i = 0; i < items.Length; i++)
		{
			if(LeftToRight)
			{
				_items[items.Length - 1 - i] = items[i];
			}
			else
			{
				_items[i] = items[i];
			}
		}

		if(!_initialized)
			Initialize(ctrl.Canvas);
		
		SetScaleFactor();
		
		if(_scrollActive)
		{
			FillContent(selected, module);
		}
		else
		{
			// When the row fits, Width equals the item count, so the middle passed item is
			// centered: 5 items without LeftToRight give items[2] at index 2, a start of 0, and
			// slots showing items 0 to 4 in order.
			int centerIndex = Mathf.FloorToInt(Width*0.5f);
			BaseData center = items[centerIndex];
			FillContent(center, module);
		}
		

		SetSelected(selected);
	}

	/// <summary>
	/// Rebuilds the strip in place: slots return to their start positions and the existing modules
	/// are re-filled, but a grouped strip's slots get new modules of their items' kinds (SetSlot).
	/// </summary>
	public void ResetItems(BaseData selected = null)
	{
		Container.anchoredPosition = Vector3.zero;

		var temp_slotRT = SlotTemplate.GetComponent<RectTransform>();

		for (int i = 0; i < _slots.Length; i++)
		{
			float dist = (Width - 1) * HorzSpacing * 0.5f - i * HorzSpacing;
			_slots[i].anchoredPosition = new Vector3(dist, temp_slotRT.anchoredPosition.y);

			if (i == 0) _topSlot = dist;
			else if (i == _slots.Length - 1) _botSlot = dist;
		}

		int startingItem = FindStartingItem(selected);

		Debug.Log("Starting Item is: " + startingItem);

		_topPointer = startingItem;

		// Modules stay in their slots; module j gets item startingItem + j wrapped with %, and
		// _botPointer ends on the last slot's item.
		for (int j = 0; j < _swatches.Length; j++)
		{
			int index = startingItem + j;
			if (index >= _items.Length)
				index %= _items.Length;

			int slot = j;

			if (slot >= _swatches.Length)
				slot -= _swatches.Length;
			// In a grouped strip a slot may change between a divider and an item, so it gets the
			// module of its item's kind.
			if (string.IsNullOrEmpty(_dividerName))
				_swatches[slot].SetData(_items[index]);
			else
				SetSlot(slot, _items[index]);

			_botPointer = index;
		}

		for (int i = 0; i < _swatches.Length; i++)
		{
			_swatches[i].Reset();
		}

		SetSelected(selected);
	}
	
	/// <summary>
	/// An item already shown in a slot is slid to the center by that slot's position; otherwise
	/// NewSlideToItem works from item indices.
	/// </summary>
	public void JumpToItem(BaseData item, bool select = false, Action endAction = null)
	{
		InfiniteScrollModule module = null;

		for (int i = 0; i < _swatches.Length; i++)
		{
			if (_swatches[i].Id == item.Id)
			{
				module = _swatches[i];
				break;
			}
		}

		if (module != null)
		{
			SlideToModule(module, endAction);
		}
		else
		{
			NewSlideToItem(item, endAction);
		}
	}

	/// <summary>
	/// Creates one module per slot, slot i getting item startingItem + i wrapped by _items.Length;
	/// the loop lets a short list repeat, e.g. 3 items in 5 slots from 0 give 0, 1, 2, 0, 1. An Id
	/// longer than 7 characters starting with "Divider" picks the divider prefab name. A failed
	/// creation leaves null and does not move _botPointer.
	/// </summary>
	private void FillContent(BaseData selected, string module, string divider = "")
	{
		int startingItem = FindStartingItem(selected);

		// The modules of the list before go, so that the new ones do not pile up over them.
		if (_swatches != null)
		{
			for (int i = 0; i < _swatches.Length; i++)
			{
				_controller.DestroyModule(_swatches[i]);
			}
		}

		_swatches = new InfiniteScrollModule[_slots.Length];
		_topPointer = startingItem;

		for (int i = 0; i < _slots.Length; i++)
		{
			int index = i + startingItem;

			while (_items.Length != 0 && index >= _items.Length)
			{
				index -= _items.Length;
			}

			InfiniteScrollModule newModule = null;
			if (_items[index].Id.Length > 7 && _items[index].Id.Substring(0, 7) == "Divider")
			{
				newModule = _controller.AddModule<InfiniteScrollModule>(divider, _slots[i].gameObject, Vector2.zero);
			}
			else
			{
				newModule = _controller.AddModule<InfiniteScrollModule>(module, _slots[i].gameObject, Vector2.zero);
			}

			if (newModule != null)
			{
				newModule.SetData(_items[index]);

				_swatches[i] = newModule;

				_botPointer = index;
			}
			else
			{
				Debug.LogError("Scroll Module: " + module + " could not be created. Check Dialog Controller: " + _controller.Name + " to make sure it contains this module.");
			}
		}
	}


	/// <summary>
	/// Returns the _topPointer that puts selected in slot Width / 2. With 10 items and Width 5
	/// (half 2): selected at 6 gives 4, slots show 4 to 8; selected at 1 gives 10 - (2 - 1) = 9,
	/// slots show 9, 0, 1, 2, 3. Null or an unknown Id gives 0; with duplicate Ids the last match
	/// wins since the loop does not stop.
	/// </summary>
	private int FindStartingItem(BaseData selected)
	{
		int startingItem = 0;
		if (selected != null)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				if (selected.Id == _items[i].Id)
				{
					int halfWidth = Width / 2;
					if (i < halfWidth)
					{
						startingItem = _items.Length - (halfWidth - i);
					}
					else
					{
						startingItem = i - halfWidth;
					}
				}
			}
		}
		return startingItem;
	}
	
	/// <summary>
	/// Null keeps the current selection. The item is stored even if no visible module shows it, so
	/// ShiftSlot marks it once its module scrolls into view; only the first visible match is marked
	/// here.
	/// </summary>
	public void SetSelected(BaseData data)
	{
		if(data == null)
		{
			Debug.Log("No color was selected.");
			return;
		}

		_selectedItem = data;

		for (int i = 0; i < _swatches.Length; i++)
		{
			if (_swatches[i] != null && _swatches[i].Id == data.Id)
			{
				_swatches[i].MarkSelected();
				_selectedModule = _swatches[i];
				break;
			}
		}
	}
	
	/// <summary>
	/// Searches only modules now in slots, so an item scrolled out of view returns null.
	/// </summary>
	public InfiniteScrollModule FindActiveModuleWithId(string id)
	{
		for (int i = 0; i < _swatches.Length; i++)
		{
			if (_swatches[i] != null && _swatches[i].Id == id)
			{
				return _swatches[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Focuses the slot whose offset lies strictly within half a spacing of 0; with spacing 100
	/// that is -50 &lt; x &lt; 50, so at exactly 50 or -50 no slot takes over and the old focus
	/// stays.
	/// </summary>
	private void EvaluateFocus()
	{
		float dist = HorzSpacing * 0.5f;
		for (int i = 0; i < _slots.Length; i++)
		{
			float x = Container.anchoredPosition.x + _slots[i].anchoredPosition.x;

			if (x < dist && x > -dist)
			{
				FocusModule(i);
			}
		}
	}

	/// <summary>
	/// Focus visuals change only with FocusCentered, but _focusedModule is tracked either way
	/// because CenterPointer relies on it; a module with the focused Id is ignored.
	/// </summary>
	private void FocusModule(int index)
	{
		if (_focusedModule != null && _swatches[index].Id == _focusedModule.Id)
		{
			return;
		}
		if (FocusCentered)
		{
			if(_focusedModule != null)
			{
				_focusedModule.Unfocus();
			}
			_swatches[index].Focus();
		}
		
		_focusedModule = _swatches[index];
	}
	
	/// <summary>
	/// The sign of _releaseVelocity picks the leading side: moving right, slots beyond the right
	/// limit go to the left end, otherwise slots beyond the left limit go to the right end. The
	/// limit is the end slots' resting offset, 200 for Width 5 and spacing 100.
	/// </summary>
	private void EvaluateSlotShift()
	{
		float dist = (Width - 1) * HorzSpacing * 0.5f;
		for (int i = 0; i < _slots.Length; i++)
		{
			if (_releaseVelocity > 0)
			{
				if (Container.anchoredPosition.x + _slots[i].anchoredPosition.x > dist)
				{
					ShiftSlot(i, false);
				}
			}
			else
			{
				if (_slots[i].anchoredPosition.x + Container.anchoredPosition.x < -dist)
				{
					ShiftSlot(i, true);
				}
			}
		}
	}

	/// <summary>
	/// Reuses the slot's module only when its runtime type equals the data's runtime type;
	/// otherwise the module is destroyed through the controller and a new one made from the divider
	/// or item prefab name, chosen by Id prefix as in FillContent.
	/// </summary>
	private void SetSlot(int slot, BaseData data)
	{
		if (_swatches[slot].GetType() == data.GetType())
		{
			_swatches[slot].SetData(data);
		}
		else
		{
			_controller.DestroyModule(_swatches[slot]);
			InfiniteScrollModule newModule = null;

			if (data.Id.Length > 7 && data.Id.Substring(0, 7) == "Divider")
			{
				newModule = _controller.AddModule<InfiniteScrollModule>(_dividerName, _slots[slot].gameObject, Vector2.zero);
			}
			else
			{
				newModule = _controller.AddModule<InfiniteScrollModule>(_moduleName, _slots[slot].gameObject, Vector2.zero);
			}

			if (newModule != null)
			{
				newModule.SetData(data);
				_swatches[slot] = newModule;
			}
		}
	}

	/// <summary>
	/// With Width 5 and spacing 100, shifting up puts the slot at _topSlot + 100 = 300, makes 300
	/// the new _topSlot and moves _botSlot from -200 to -100; _topPointer steps back (0 wraps to
	/// the last index), the slot takes that item and _botPointer steps back too. Shifting down
	/// mirrors this at the left end.
	/// </summary>
	private void ShiftSlot(int slot, bool up)
	{
		if (up)
		{
			_slots[slot].anchoredPosition = new Vector2(_topSlot + HorzSpacing,
				_slots[slot].anchoredPosition.y);
			_botSlot += HorzSpacing;
			_topSlot = _slots[slot].anchoredPosition.x;

			if (_topPointer == 0)
			{
				_topPointer = _items.Length - 1;
			}
			else
			{
				_topPointer--;
			}
			SetSlot(slot, _items[_topPointer]);

			if (_botPointer == 0)
			{
				_botPointer = _items.Length - 1;
			}
			else
			{
				_botPointer--;
			}

		}
		else
		{
			_slots[slot].anchoredPosition = new Vector2(_botSlot - HorzSpacing,
				_slots[slot].anchoredPosition.y);
			_botSlot = _slots[slot].anchoredPosition.x;
			_topSlot -= HorzSpacing;

			
			if (_botPointer == _items.Length - 1)
			{
				_botPointer = 0;
			}
			else
			{
				_botPointer++;
			}

			SetSlot(slot, _items[_botPointer]);

			if (_topPointer == _items.Length - 1)
			{
				_topPointer = 0;
			}
			else
			{
				_topPointer++;
			}
		}

		// A recycled module may still carry its previous item's selection, so it is cleared and
		// marked again only if it now shows the stored selected item.
		_swatches[slot].Unselect();

		if (_selectedItem != null)
		{
			if (_selectedItem.Id == _swatches[slot].Id)
			{
				_swatches[slot].MarkSelected();
				_selectedModule = _swatches[slot];
			}
		}
	}

	/// <summary>
	/// Flings by velocity times 16 (12 with SelectCentered). Unless FreeDrag, the distance is
	/// trimmed so the Container stops on a multiple of HorzSpacing; C# % keeps the dividend's sign.
	/// Spacing 100, Container at 30: velocity 5 gives 80, offset 110 % 100 = 10, final 70, ending
	/// at 100; velocity -5 gives -80, offset -50, final -130, ending at -100.
	/// </summary>
	private void SlideItems(float velocity)
	{
		float durRatio = 16;
		if (SelectCentered)
		{
			durRatio = 12;
		}
		float xDist = velocity * durRatio;
		float xFinalDist = 0;

		
		float currentOffset = 0;
		
		if (FreeDrag)
		{
			xFinalDist = xDist;
		}
		else
		{
			if (velocity >= 0)
			{
				currentOffset = (Container.anchoredPosition.x + xDist) % HorzSpacing;
				xFinalDist = (xDist) - currentOffset;
				// A result of zero or less is raised by one spacing, so a forward fling always
				// moves forward.
				xFinalDist += xFinalDist > 0 ? 0 : HorzSpacing;

			}
			else
			{
				currentOffset = (Container.anchoredPosition.x + xDist) % HorzSpacing;
				xFinalDist = (xDist) - currentOffset - HorzSpacing;
			}
		}
		
		Vector3 move = new Vector3(xFinalDist, 0, 0);
		
		Debug.Log("Release Velocity: " + velocity + "xDist: " + xDist + " currentOffset: " + currentOffset + " finalDist: " + xFinalDist);

		float slideStrength = Mathf.Abs(velocity);


		if (_tween != null)
		{
			_tween.ForceEnd();
		}

		// Duration grows with speed within bounds: |v| * 0.015 clamped to 0.5 to 2 s with
		// SelectCentered, otherwise |v| * 0.04 clamped to 1 to 4 s; velocity 50 gives 0.75 s or 2
		// s.
		float time;
		if (SelectCentered)
		{
			time = Mathf.Clamp(slideStrength * 0.015f, 0.5f, 2f);
			_tween = RedTween.UIMoveBy(Container, move, time, EaseType.EaseOutCubic, EndTweenSelect);
		}
		else
		{
			time = Mathf.Clamp(slideStrength * 0.04f, 1f, 4f);
			_tween = RedTween.UIMoveBy(Container, move, time, EaseType.EaseOutExpo, EndTweenSelect);
		}
	}

	/// <summary>
	/// Moves by whole spacings so the target reaches the center the shorter way round the loop: 10
	/// items, center 1, target 8 give dist -7, which exceeds 5 and becomes 3, a move of -300 at
	/// spacing 100. An Id not found counts as index 0.
	/// </summary>
	private void SlideToItem(BaseData item, Action endAction)
	{
		int targetIndex = 0;
		for (int i = 0; i < _items.Length; i++)
		{
			if (_items[i].Id == item.Id)
			{
				targetIndex = i;
				break;
			}
		}

		int dist = CenterPointer - targetIndex;

		int straightDist = Mathf.Abs(dist);
		if (straightDist > _items.Length / 2)
		{
			dist = (_items.Length - straightDist) * (dist < 0 ? 1 : -1);
		}

		float xDist = -(dist * HorzSpacing);
		_releaseVelocity = xDist;

		Vector3 move = new Vector3(xDist, 0, 0);

		if (_tween != null)
		{
			_tween.ForceEnd();
		}
		_tween = RedTween.UIMoveBy(Container, move, 1, EaseType.EaseOutCubic, () => { EndTweenSimple(endAction); });
	}
	
	/// <summary>
	/// Same shortest-way distance, but more than 7 spacings is cut to 7: dist -10 shifts both
	/// pointers by +3 and animates +7 spacings; dist 10 shifts them by -3 and animates -7. Modules
	/// already in slots keep their data, and slots recycled during the tween take items from the
	/// moved pointers.
	/// </summary>
	private void NewSlideToItem(BaseData item, Action endAction)
	{
		int targetIndex = 0;
		for (int i = 0; i < _items.Length; i++)
		{
			if (_items[i].Id == item.Id)
			{
				targetIndex = i;
				break;
			}
		}

		int dist = CenterPointer - targetIndex;
		
		int straightDist = Mathf.Abs(dist);
		Debug.Log("SuperSlide - TargetIndex: "+targetIndex+" - CenterPointer: "+CenterPointer+" - Dist: "+dist);
		
		if (straightDist > _items.Length / 2)
		{
			dist = (_items.Length - straightDist) * (dist < 0 ? 1 : -1);
			Debug.Log("Adjusted Distance to closest point -  New Dist: "+dist);
		}




		straightDist = Mathf.Abs(dist);

		float xDist = -(dist * HorzSpacing);


		if (straightDist > 7)
		{
			int scrollsToAdjust = 0;
			
			if (dist < 0)
			{
				xDist = 7f * HorzSpacing * (dist < 0 ? 1 : -1);
				scrollsToAdjust = (dist + 7) * (dist < 0 ? -1 : 1);
			}
			else
			{
				xDist =  7f * HorzSpacing * (dist < 0 ? 1 : -1);
				scrollsToAdjust = (dist - 7) * (dist < 0 ? 1 : -1);
			}
			
			AddToPointers(scrollsToAdjust);
			EvaluateSlotShift();
			EvaluateFocus();

			Debug.Log("SuperSlide - Original Dist: " +dist + " - Shift Pointers By: "+ scrollsToAdjust + " to ("+_topPointer+", "+_botPointer+") - Final Move: "+ xDist);
		}

		if (_tween != null)
		{
			_tween.ForceEnd();
		}
		
		_releaseVelocity = xDist;
		
		Vector3 move = new Vector3(xDist, 0, 0);

		_tween = RedTween.UIMoveBy(Container, move, 1, EaseType.EaseOutCubic, () =>
		{
			EndTweenSimple(endAction);
			Debug.Log("New Center Pointer: "+CenterPointer);
		});
	}

	private void AddToPointers(int amount)
	{
		AddToPointer(true, amount);
		AddToPointer(false, amount);
	}

	/// <summary>
	/// Wraps only once, so amount must lie within plus or minus _items.Length: with 10 items, 8 + 3
	/// gives 1 and 1 - 3 gives 8.
	/// </summary>
	private void AddToPointer(bool bot, int amount)
	{
		int pointer = bot ? _botPointer : _topPointer;

		pointer += amount;

		if (pointer > _items.Length - 1)
		{
			pointer -= _items.Length;
		}
		else if (pointer < 0)
		{
			pointer = _items.Length + pointer;
		}

		if (bot)
		{
			_botPointer = pointer;
		}
		else
		{
			_topPointer = pointer;
		}
	}

	/// <summary>
	/// Moves the Container by minus the slot's current offset so the slot lands at 0: Container at
	/// 40 and slot at -100 give a move of 60.
	/// </summary>
	private void SlideToModule(InfiniteScrollModule target, Action endAction)
	{
		float targetX = target.Rect.parent.gameObject.GetComponent<RectTransform>().anchoredPosition.x;
		float containerX = Container.anchoredPosition.x;

		float xDist = -(containerX + targetX);

		if (_tween != null)
		{
			_tween.ForceEnd();
		}
		_releaseVelocity = xDist;
		_tween = RedTween.UIMoveBy(Container, new Vector3(xDist, 0, 0), 0.75f, EaseType.EaseOutQuart, () => { EndTweenSimple(endAction); });
	}

	/// <summary>
	/// Same centering move as SlideToModule, started by a selection and with no end action.
	/// </summary>
	private void SlideSelectItems(InfiniteScrollModule selected)
	{
		Debug.Log("Centering Selection...");

		float targetX = selected.Rect.parent.gameObject.GetComponent<RectTransform>().anchoredPosition.x;
		float containerX = Container.anchoredPosition.x;

		float xDist = -(containerX + targetX);

		if (_tween != null)
		{
			_tween.ForceEnd();
		}
		_releaseVelocity = xDist;
		_tween = RedTween.UIMoveBy(Container, new Vector3(xDist, 0, 0), 0.75f, EaseType.EaseOutQuart, () => { EndTweenSimple(null); });
	}

	/// <summary>
	/// Clearing _tween stops Update's recycling and focus checks until the next touch or slide.
	/// </summary>
	private void EndTweenSimple(Action endAction)
	{
		_tween = null;
		if (endAction != null)
		{
			endAction();
		}
	}

	/// <summary>
	/// After a fling with SelectCentered, selects the module whose slot rests within 10 units of
	/// the center, without sliding again.
	/// </summary>
	private void EndTweenSelect()
	{
		_tween = null;

		if (SelectCentered)
		{
			float containerX = Container.anchoredPosition.x;
			for (int i = 0; i < _slots.Length; i++)
			{
				float slotX = _slots[i].anchoredPosition.x;
				if (Mathf.Abs(containerX + slotX) < 10)
				{
					SelectModule(_swatches[i], false);
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Classifies each axis by sign, approximately zero being None, and matches either against dir;
	/// with exclusive the other axis must be None. E.g. (30, 50) matches Up only when not
	/// exclusive, (0, 50) either way.
	/// </summary>
	private bool IsVectorInDirection(Vector2 vector, DirectionType dir, bool exclusive)
	{
		DirectionType dirY = DirectionType.None;
		DirectionType dirX = DirectionType.None;
		if (Mathf.Approximately(vector.x, 0))
		{
			dirX = DirectionType.None;
		}
		else if (vector.x > 0)
		{
			dirX = DirectionType.Right;
		}
		else
		{
			dirX = DirectionType.Left;
		}

		if (Mathf.Approximately(vector.y, 0))
		{
			dirY = DirectionType.None;
		}
		else if (vector.y > 0)
		{
			dirY = DirectionType.Up;
		}
		else
		{
			dirY = DirectionType.Down;
		}

		if (dirY == dir)
		{
			bool vectorIsExclusive = dirX == DirectionType.None;
			if (vectorIsExclusive || !exclusive)
			{
				return true;
			}
		}

		if (dirX == dir)
		{
			bool vectorIsExclusive = dirY == DirectionType.None;
			if (vectorIsExclusive || !exclusive)
			{
				return true;
			}
		}
		return false;
	}
	
	// ------------- TOUCH -------------

	public void OnDragDelegate(PointerEventData data)
	{
		// Drags count only after a touch began here and while the row scrolls.
		if (!_touching || !_scrollActive)
		{
			return;
		}

		if (DragItem)
		{
			// A pulled-out module follows the pointer on both axes while the row stays still;
			// otherwise the touched module follows vertically only and the Container still scrolls
			// horizontally.
			Vector2 delta = Vector2.zero;
			if (_placingDraggedItem)
			{
				delta = new Vector2(data.delta.x * _scaleFactor, data.delta.y * _scaleFactor);
				_touchedModule.Rect.anchoredPosition += delta;
				_touchedDrag += delta;
				_touchedModule.OnDrag(data.position, data.delta);
				return;
			}
			else
			{
				delta = new Vector2(0, data.delta.y * _scaleFactor);
				_touchedModule.Rect.anchoredPosition += delta;
				_touchedDrag += delta;
				_touchedModule.OnDrag(data.position, data.delta);
			}
		}
		Vector2 deltaX = new Vector2(data.delta.x * _scaleFactor, 0);
		Container.anchoredPosition += deltaX;
		// This frame's scaled x delta is the fling velocity at release and the recycling direction
		// meanwhile.
		_releaseVelocity = deltaX.x;
	}

	public void OnTouchDelegate(PointerEventData data)
	{
		Debug.Log("Touch: " + data.position);
		// Kept so OnClickDelegate can tell a tap from a drag.
		_touchPosition = data.position;

		// A touch stops any running slide where it is.
		if (_tween != null)
		{
			_tween.ForceEnd();
			_tween = null;
		}

		_releaseVelocity = 0;

		_touchedModule = GetContainingModule(data.position);

		if (_touchedModule != null)
		{
			_touchedModule.Touch();
		}

		_touching = true;
	}
	
	public void OnReleaseDelegate(PointerEventData data)
	{
	    Debug.Log("Pre - Release: " + data.position);

	    if (!_touching || !_scrollActive)
	    {
	        return;
	    }

	    Debug.Log("Release: " + data.position);

	    // Only a release ending a drag flings the Container.
	    if(data.dragging)
		{
			SlideItems(_releaseVelocity);
		}
		
		if (DragItem)
		{
			if (_placingDraggedItem)
			{
				_placingDraggedItem = false;

				_touchedModule.ReleaseDragOut(data.position);

				_touchedDrag = Vector2.zero;
				
				// If there is a drop zone, place it there
				if (_dragFromRect != null && _touchedModule.Rect != null)
				{
					_touchedModule.Rect.SetParent(_dragFromRect, true);

					_dragFromRect = null;
					
					// if it should return to the top elegantly
					if (!_touchedModule.InstantReturnOnRelease)
					{
						RedTween.LocalMoveTo(_touchedModule.Rect.gameObject, Vector3.zero, 0.15f, EaseType.EaseOutQuad);

						_touchedModule.ReturnToDrawer();
					}
					else
					{
						_touchedModule.Rect.anchoredPosition = Vector2.zero;
						_touchedModule.ReturnToDrawer();
					}
				}
			}
			else
			{
				// A module dragged only vertically tweens back by its accumulated offset, undoing
				// _touchedDrag.
				if (_touchedModule != null)
				{
					
					RedTween.UIMoveBy(_touchedModule.Rect, new Vector3(-_touchedDrag.x, -_touchedDrag.y, 0), 0.15f, EaseType.EaseOutQuad);
					_touchedModule.ReturnToDrawer();
				}
				_touchedDrag = Vector2.zero;
			}
		}

		_touching = false;
	}

	public void OnClickDelegate(PointerEventData data)
	{
		Debug.Log("Click: " + data.position);

		float dist =
			Vector2.Distance(_touchPosition, data.position);
		
		// Press and release more than 20 pixels apart count as a drag, not a click.
		if(dist > 20f)
		{
			return;
		}

		InfiniteScrollModule module = GetContainingModule(data.position);

		if (module == null)
		{
			return;
		}

		SelectModule(module);
	}
	
	/// <summary>
	/// Hit-tests the slot rects, not the modules, against the screen point with the canvas camera,
	/// returning the first hit slot's module.
	/// </summary>
	public InfiniteScrollModule GetContainingModule(Vector2 position)
	{
		for (int i = 0; i < _slots.Length; i++)
		{
			bool hit = RectTransformUtility.RectangleContainsScreenPoint(_slots[i], position, _ctrlCanvas.worldCamera);

			if (hit)
			{
				Debug.Log("Clicked position: "+position+" - On Swatch: "+_swatches[i].Id);
				return _swatches[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The previous module is unselected only when the new Id differs from the stored item, so
	/// selecting the same item again keeps it marked. Centering also needs allowSlide and a
	/// scrolling row; EndTweenSelect passes false since its fling already stopped at the center.
	/// </summary>
	public void SelectModule(InfiniteScrollModule selected, bool allowSlide = true)
	{
		if (_selectedModule != null)
		{
			if (selected.Id != _selectedItem.Id)
			{
				_selectedModule.Unselect();
			}
		}

		selected.Select();
		_selectedModule = selected;
		_selectedItem = selected.BaseData;
		
		if (CenterWhenSelected && allowSlide && _scrollActive)
		{
			SlideSelectItems(selected);
		}
	}

	/// <summary>
	/// Leaving mid-touch either starts a drag-out or ends the touch as a release. localPos is the
	/// exit point relative to the Container's pivot, so Up means leaving above it.
	/// </summary>
	public void OnPointerExitDelegate(PointerEventData data)
	{
		Debug.Log("Pointer Exit: " + data.position);
		if (!_touching || !_scrollActive)
		{
			return;
		}
		
		Vector2 localPos = new Vector2();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(Container, data.position, _ctrlCanvas.worldCamera,out localPos);
		if (DragItem && IsVectorInDirection(localPos,DragOutDirection, false))
		{
			if (_touchedModule != null && !_placingDraggedItem)
			{
				// The module keeps its world position under the controller and its slot is
				// remembered for release; velocity is zeroed because OnDragDelegate stops updating
				// it while the module is out.
				_dragFromRect = _touchedModule.Rect.parent as RectTransform;
				_touchedModule.Rect.SetParent(_controller.transform, true);
				_touchedModule.DragOut();
				_placingDraggedItem = true;
				_releaseVelocity = 0;
			}
		}
		else
		{
			OnReleaseDelegate(data);
		}
	}

	/// <summary>
	/// A module can be dragged only when dragging is on, it is not selected and its Id is not
	/// exactly "Divider".
	/// </summary>
	private bool DragItem
	{
		get { return DragableItems && _touchedModule != null && !_touchedModule.IsSelected && _touchedModule.Id != "Divider"; }
	}

	// ------ SCROLL INTRO --------
	public void SlideIn()
	{
		// Drops each slot 200 units, then raises it back in a tween set with a delay of 0.06 s per
		// slot away from the middle: with 5 slots, slot 2 starts first and slots 0 and 4 wait 0.12
		// s. The scale factor is computed when the set ends.
		for(int i = 0; i < _slots.Length; i++)
		{
			_slots[i].anchoredPosition += new Vector2(0, -200);
		}

		RedTween.Set introSet = RedTween.CreateSet("anim");
		introSet.SetDelay(0.1f);

		int middleSlot = _slots.Length/2;
		
		for(int i = 0; i < _slots.Length; i++)
		{
			float waitTime = Mathf.Abs(i - middleSlot);
			introSet.Track(i,true).AddWait(waitTime*0.06f);
			introSet.Track(i, true).AddUIMoveBy(_slots[i],new Vector3(0, 200,0), 0.35f, EaseType.EaseOutBack);
		}
		introSet.SetEndAction(SetScaleFactor);
		introSet.Play();
	}

	public void SettleOnStartItem(float distance, float time, Action end)
	{
		// Skipped when the row fits. Otherwise the Container is placed at -distance and tweened
		// back to 0, so the row slides into place; _releaseVelocity takes distance so slots
		// recycle toward the motion.
		if(!_scrollActive)
			return;
		
		Container.anchoredPosition = new Vector2(-distance, 0);
	
		_releaseVelocity = distance;
		_tween = RedTween.UIMoveBy(Container, new Vector3(distance, 0, 0), time, EaseType.EaseOutQuint,()=>{
			EndTweenSimple(end);
			SetScaleFactor();
			
		});
	}
}
