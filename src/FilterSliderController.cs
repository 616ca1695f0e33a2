using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Red;

/// <summary>
/// Derives from EventTrigger so the drag and pointer overrides get input without entries being
/// added.
/// </summary>
public class FilterSliderController : EventTrigger
{
	public RectTransform Slider;
	public RectTransform Rect;
	public RectTransform SliderContainer;

	DialogController	_control;
	Camera 				_camera;
	/// <summary>
	/// Half-range of the tab's travel in local units. Pointer y is clamped to ±350.
	/// </summary>
	float height = 350;

	Easing.Function _ease;
	CreateAPageLocation _location;

	void Start ()
	{
	}

	void Update ()
	{
	}

	public void SetData (DialogController ctrl, RectTransform rect, RectTransform slider, RectTransform container)
	{
		_control = ctrl;
		Slider = slider;
		Rect = rect;
		SliderContainer = container;

		var canvas = Managers.DialogManager.GetCanvasType(_control.Canvas);
		_ease = Easing.EaseFunction(EaseType.EaseInQuad);

		if (canvas != null)
		{
			_camera = canvas.worldCamera;
		}

		_location = Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>();

		SetSliderContainer();

		// Starts centred, which sets the filter value to 0.5 with fromInput false.
		SetSliderPosition(Vector3.zero);
	}

	public override void OnBeginDrag (PointerEventData data)
	{
		Debug.Log("OnBeginDrag called.");
	}

	public override void OnDrag (PointerEventData data)
	{
		Vector2 pos = CalculateLocalPos(data.position);
		SetSliderPosition(pos, true);
	}

	public override void OnEndDrag (PointerEventData data)
	{
		Debug.Log("OnEndDrag called.");
	}

	public override void OnPointerDown (PointerEventData data)
	{
		Vector2 pos = CalculateLocalPos(data.position);
		SetSliderPosition(pos, true);
	}

	public void SetSliderContainer ()
	{
		// The container is 270 wide on phones and 500 otherwise.
		if (Managers.Game.ScreenType == ScreenAspectType.Phone)
		{
			SliderContainer.sizeDelta = new Vector2(270, 0);
		}
		else
		{
			SliderContainer.sizeDelta = new Vector2(500, 0);
		}
	}

	public void SetSliderPosition (Vector2 pos, bool fromInput = false)
	{
		// The side of the page being at 0,0 and the bottom calling us to approximately
		// (-0.03,-0.97) it's easier to just assume that
		float percent = Mathf.Min(Mathf.Abs(pos.y),height) / -height;

		// move x on the sheet itself to slide it in and out
		float posx = _ease(-25.0f, 25.0f, percent);

		// rotate the pull tab to follow the bottom of the paper
		float rotz = _ease(0f, -10f, percent);
		// The tab tilts one way above centre and the opposite way below it.
		rotz = pos.y > 0f ? rotz : rotz * -1;

		// limit the pos
		float controlY = pos.y > height ? height : pos.y < -height ? -height : pos.y;

		// Maps y to 0..1. For example, y=-350 gives 0, y=0 gives 0.5 and y=350 gives 1.
		float filterValue = Mathf.InverseLerp(-height, height, controlY);

		Slider.anchoredPosition = new Vector3(posx - 20, controlY); // pull it up 20 px so it doesnt go right off the page
		Slider.localEulerAngles = new Vector3(0f, 0f, rotz);
		_location.SetFilterValue(filterValue, fromInput);
	}

	Vector2 CalculateLocalPos (Vector2 screenPos)
	{
		// Without a canvas camera every input maps to the centre, so the filter value snaps to
		// 0.5.
		if (_camera == null) return Vector2.zero;

		Vector2 localPos = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(Rect, screenPos, _camera, out localPos);

		return localPos;
	}
}
