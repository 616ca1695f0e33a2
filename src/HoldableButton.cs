/*
 * Tracks whether a pointer is held down on this object and shrinks it toward the pressed scale
 * while held. Pointer events only set IsHeld and the damping target, and Update moves the scale
 * toward that target every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoldableButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private DampenedFloat _scale;

    public bool IsHeld { get; private set; }

    [SerializeField] public float _normalScale = 1f;
    [SerializeField] public float _pressedScale = 0.9f;
    [SerializeField] public float _animationTime = 0.05f;

    private void Awake()
    {
        // Created in Awake so that inspector values are already loaded; the animation time becomes
        // the smooth time, and the default max speed of 0 means no speed limit.
        _scale = new DampenedFloat(_normalScale, _animationTime);
    }

    private void Update()
    {
        var currentScale = _scale.Update();
        transform.localScale = new Vector3(currentScale, currentScale, currentScale);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsHeld = true;
        _scale.TargetValue = _pressedScale;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsHeld = false;
        _scale.TargetValue = _normalScale;
    }
}
