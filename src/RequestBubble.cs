/*
 * Draws a world-space bubble that follows a target transform and shows up to two icons and a mask
 * that reveals them as progress goes up. Init sets the target and base scale and records the icon
 * scale that SetIcon, SetIcon2 and SetIconMask multiply, so it should run before them. Each
 * LateUpdate keeps the bubble upright, mirrors the bubble sprite when Flipped changes, and moves
 * the smoothed follow point plus a scaled offset. ShowBubble, HideBubble and BounceIcon play scale
 * and move tweens under a tag unique to this bubble.
 */
using System;
using UnityEngine;
using Red;

public class RequestBubble : MonoBehaviour 
{
	private const string TweenTag = "RequestBubbleTween";

	/// <summary>
	/// Adding the instance id keeps tags from different bubbles apart, so killing or creating a set
	/// touches only this bubble's tweens.
	/// </summary>
	private string InstanceTweenTag { get { return TweenTag + GetInstanceID(); } }

	public Transform Target;
	public SpriteRenderer BubbleRenderer;
	public SpriteRenderer IconRenderer;
	public SpriteRenderer Icon2Renderer;
	public SpriteMask IconMask;
	public Vector3 MaskProgressOffset;
	public bool Flipped;
	public Vector3 Offset = new Vector3(2f, 3f, -1f);
	public float SmoothFactor = 0.8f;
	public Touchable Touchable;
	public Collider TouchCollider;
	public Action<RequestBubble> TouchCallback;
	/// <summary>
	/// Show and Hide scale to multiples of this, so a bubble shown after Init returns to the size
	/// Init gave it.
	/// </summary>
	private float _baseScale = 1f;
	/// <summary>
	/// Holds the smoothed target point without the offset, so the offset is added fresh each frame
	/// and is never smoothed.
	/// </summary>
	private Vector3 _currPos;
	/// <summary>
	/// Stays Vector3.one until Init copies the icon's scale from the scene.
	/// </summary>
	private Vector3 _iconBaseScale = Vector3.one;
	/// <summary>
	/// Remembers the flip already applied, so the x scale is negated only when Flipped changes;
	/// toggling it twice restores the sprite.
	/// </summary>
	private bool _flippedBubble;

	private void Start()
	{
		// Start runs after Init, so with a target _currPos stays the unoffset point, as in Init.
		_currPos = Target != null ? Target.position : transform.position;
	}

	private void OnDestroy()
	{
		// Each bubble tags its tweens with its own instance id, so only this bubble's tweens stop.
		RedTween.KillTweensWithTag(InstanceTweenTag);
	}

	private void LateUpdate()
	{
		// Reset every frame so a rotating parent or target never tilts the bubble.
		transform.rotation = Quaternion.identity;
		if (_flippedBubble != Flipped)
		{
			Vector3 scale = BubbleRenderer.transform.localScale;
			scale.x *= -1f;
			BubbleRenderer.transform.localScale = scale;
			_flippedBubble = Flipped;
		}
		if (Target != null)
		{
			Vector3 targetPos = MathUtils.SmoothedVector(_currPos, Target.position, SmoothFactor, Time.deltaTime);
			Vector3 offset = CalcOffset();
			transform.position = targetPos + offset;
			_currPos = targetPos;
		}
	}

	private Vector3 CalcOffset()
	{
		// TransformPoint applies the bubble's scale to Offset; with a scale of 2 and no parent,
		// the default Offset gives an x of 4 and a y of 6.
		Vector3 offset = transform.TransformPoint(Offset) - transform.position;
		if (Flipped)
			offset.x *= -1f;
		return offset;
	}

	public void Init(Transform target, float baseScale)
	{
		Target = target;
		_baseScale = baseScale;
		transform.localScale = Vector2.one * _baseScale;
		transform.position = Target.position;
		// This must follow the scale set above, because CalcOffset reads the current scale.
		transform.position += CalcOffset();
		_currPos = Target.position;
		_iconBaseScale = IconRenderer.transform.localScale;
	}

	public void ShowBubble(float delay)
	{
		gameObject.SetActive(true);
		// Starts from zero so the tweens below can pop it in.
		transform.localScale = Vector3.zero;
		RedTween.Set sequence = RedTween.CreateSet(InstanceTweenTag);
		sequence.Track().AddWait(delay, () => Managers.SoundManager.PlaySound(SoundId.Pet_RequestBubble));
		// In the order added, the scale overshoots to 1.2 times base in 0.25s, dips to 0.9 times
		// in 0.15s, and settles at base in 0.1s.
		sequence.Track().AddScaleTo(gameObject, Vector3.one * _baseScale * 1.2f, 0.25f, EaseType.EaseOutQuad);
		sequence.Track().AddScaleTo(gameObject, Vector3.one * _baseScale * 0.9f, 0.15f, EaseType.EaseInOutQuad);
		sequence.Track().AddScaleTo(gameObject, Vector3.one * _baseScale, 0.1f, EaseType.EaseInQuad);
		sequence.Play();
	}

	public void HideBubble(float delay)
	{
		RedTween.Set sequence = RedTween.CreateSet(InstanceTweenTag);
		sequence.Track().AddWait(delay, () => Managers.SoundManager.PlaySound(SoundId.Pet_RequestBubbleDone));
		sequence.Track().AddScaleTo(gameObject, Vector3.one * _baseScale * 1.2f, 0.15f, EaseType.EaseOutQuad);
		sequence.Track().AddScaleTo(gameObject, Vector3.zero, 0.15f, EaseType.EaseInOutQuad);
		// Deactivates the object once the shrink finishes; ShowBubble activates it again.
		sequence.SetEndAction(() => gameObject.SetActive(false));
		sequence.Play();
	}

	public void BounceIcon()
	{
		// Tweens the icon's parent, not IconRenderer, so the scale that SetIcon set on the
		// renderer is kept.
		GameObject iconObject = IconRenderer.gameObject.transform.parent.gameObject;
		// Each step's time is a fraction of this, so the dip takes 0.0625s and the return 0.1875s.
		float iconBounceSpeed = 0.25f;
		Vector3 iconBaseScale = Vector3.one;
		// Snaps up by 0.1 first, so the icon drops to -0.1 and then comes back to rest at 0.
		iconObject.transform.localPosition = new Vector3(0f, 0.1f, 0f);
		RedTween.Set sequence = RedTween.CreateSet(InstanceTweenTag);
		sequence.Track().AddLocalMoveTo(iconObject, new Vector3(0f, -0.1f, 0f), 0.25f * iconBounceSpeed, EaseType.EaseOutQuart);
		sequence.Track().AddLocalMoveTo(iconObject, new Vector3(0f, 0f, 0f), 0.75f * iconBounceSpeed, EaseType.EaseInOutQuart);
		// On track 1 the parent doubles in x and y, with z unchanged, then goes back to unit
		// scale.
		sequence.Track(1).AddScaleTo(iconObject, new Vector3(iconBaseScale.x * 2f, iconBaseScale.y * 2f, iconBaseScale.z), 0.25f * iconBounceSpeed, EaseType.EaseOutQuart);
		sequence.Track(1).AddScaleTo(iconObject, iconBaseScale, 0.75f * iconBounceSpeed, EaseType.EaseInOutQuart);
		sequence.Play();		
	}
	
	public void SetIcon(Sprite icon, Color color, float scale = 1f)
	{
		IconRenderer.sprite = icon;
		IconRenderer.color = color;
		IconRenderer.transform.localScale = _iconBaseScale * scale;
	}

	public void SetIcon2(Sprite icon, Color color, float scale = 1f)
	{
		Icon2Renderer.sprite = icon;
		Icon2Renderer.color = color;
		Icon2Renderer.transform.localScale = _iconBaseScale * scale;
	}

	public void SetIconMask(Sprite mask, bool maskIcon, bool maskIcon2, float scale = 1f, Vector3 maskProgressOffset = default(Vector3))
	{
		IconMask.sprite = mask;
		if (maskIcon)
			IconRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
		else
			IconRenderer.maskInteraction = SpriteMaskInteraction.None;
		if (maskIcon2)
			Icon2Renderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
		else
			Icon2Renderer.maskInteraction = SpriteMaskInteraction.None;
		IconMask.transform.localScale = _iconBaseScale * scale;
		MaskProgressOffset = maskProgressOffset;
	}

	public void UpdateProgress(float percent)
	{
		// A percent of 0 leaves the mask at MaskProgressOffset and 1 puts it at the centre; Lerp
		// clamps, so 1.5 acts like 1.
		IconMask.transform.localPosition = Vector3.Lerp(MaskProgressOffset, Vector3.zero, percent);
	}

	public void SetTouchable(bool touchable)
	{
		// Turns off both the Touchable and its collider, so a hidden request takes no touches.
		Touchable.enabled = touchable;
		TouchCollider.enabled = touchable;
	}

	public void OnTouched()
	{
		// Without a callback a touch does nothing.
		if (TouchCallback != null)
			TouchCallback(this);
	}    
}
