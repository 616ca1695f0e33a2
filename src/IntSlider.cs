/*
 * Integer slider that moves its own handle: drag deltas from IntSliderEvents move the handle along
 * Slot, and the handle's x maps linearly onto MinValue to MaxValue. Value changes on release, or
 * during the drag when LiveUpdate is set, while the label follows every move.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntSlider : MonoBehaviour {
    /// <summary>
    ///  Must have the Slider Things Set. MinValue and DefaultValue
    ///     Int!
    /// </summary>
    public IntSliderEvents SliderEvents;
    public Text ValueString;
    public RectTransform Slot;
    public int MinValue;
    public int MaxValue;
    public int DefaultValue;
    public bool LiveUpdate;
    public int Value {
        get {
            return _value;
        }
    }

    private int _value;
    private RectTransform _handle;
    private float _slotSize;
    private float _tickScale;
    private float _xPos;
    private bool _initialized;

    #region UNITY_CALLBACKS

    void Start () {
        SliderEvents.Setup(this);
        _handle = SliderEvents.gameObject.GetComponent<RectTransform>();
        Debug.Log("Slot Size = " + _slotSize);
    }

    void OnEnable()
    {
        // Re-enabling makes Update place the handle at DefaultValue again.
        _initialized = false;
    }

    void Update()
    {
        // Retried each frame until Select finds Slot laid out with a nonzero width.
        if (!_initialized)
        {
            SetDefaultValue();
        }
    }

    #endregion UNITY_CALLBACKS

    public void SetDefaultValue()
    {
        Select();

        // With range 0 to 10, default 5 and a 200 track, the handle goes to x 100 and the value
        // becomes 5.
        float normalised = Mathf.InverseLerp(MinValue, MaxValue, DefaultValue);
        float newX = Mathf.Lerp(0, _slotSize, normalised);
        _xPos = newX;
        _handle.anchoredPosition = new Vector2(newX, 0f);
        SetValue(newX, true);
    }

    public void ChangeDefaultValue(int i)
    {
        // Sets Value without moving the handle; the handle follows the next SetDefaultValue.
        DefaultValue = i;
        _value = i;
    }

    public void Select ()
    {
        if (Slot.rect.width == 0f) return;
        // 20 units of the slot stay off the track; a 220 wide slot gives a 200 track and
        // _tickScale 0.005.
        _slotSize = Slot.rect.width - 20f;
        _tickScale = 1f / _slotSize;
        _initialized = true;
    }

    public void MoveSlider(Vector2 pos)
    {
        Debug.Log("Move Slider to: " + pos);
        // _xPos adds raw deltas unclamped, so after an overshoot past an end the pointer must come
        // back that far before the handle moves; EndDrag resyncs it to the handle.
        _xPos += pos.x;
        if (_xPos <= 0f)
        {
            _handle.anchoredPosition = Vector2.zero;
        } else if (_xPos >= _slotSize) {
            _handle.anchoredPosition = new Vector2(_slotSize, 0f);
        } else {
            _handle.anchoredPosition = new Vector2(_xPos, 0f);
        }
        SetValue(_handle.anchoredPosition.x, false);
    }

    public void EndDrag()
    {
        _xPos = _handle.anchoredPosition.x;
        SetValue(_xPos, true);
    }

    public void SetValue(float sliderPos, bool updateValue)
    {
        float norm = sliderPos * _tickScale;
        float lerped = Mathf.Lerp(MinValue, MaxValue, norm);
        // Flooring means MaxValue is reached only at the very end of the track.
        int val = Mathf.FloorToInt(lerped);
        
        ValueString.text = val.ToString();
        
        // The label is already set, so it can show a value that Value does not yet hold.
        if (val == _value)
            return;

        if (LiveUpdate || updateValue)
        {
             _value = val;
        }
        Debug.Log("New Value: "+ _value);
    }

}
