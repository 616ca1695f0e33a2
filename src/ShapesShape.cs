/*
 * A shape piece made of an icon and a shadow sprite sharing one image, plus a collider, a shake
 * for wrong answers and a scale-pulse tween for right ones. OnEnable restores the default sort
 * order, the collider, the scale and the rotation each time the object becomes active.
 */
using UnityEngine;
using Red;

public class ShapesShape : MonoBehaviour {

	[Header("References:")]
	public SpriteRenderer Icon;
	public SpriteRenderer Shadow;
	public Collider ColliderRef;
	public Shake ShakeRef;

	[EditorReadOnly]
	public ShapeColorSetting ShapeColor;

	RedTween.Set _animateCorrect;

	[Header("Settings:")]
	public float ShapeSlotAlpha = 0.2f;
	public int ShapesDefaultSpriteOrder = 50;
	public float CorrectAnimateScale = 1.25f;
	public float CorrectAnimateTime = 0.75f;
	public EaseType CorrectAnimateEase = EaseType.EaseInBack;
	
	void OnEnable() 
	{
		SetSpriteOrder(ShapesDefaultSpriteOrder);

		ColliderRef.enabled = true;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
	}

	void OnDestroy()
	{
		if(_animateCorrect != null) { _animateCorrect.Kill(); _animateCorrect = null; }
	}

	public void SetShapeColor(ShapeColorSetting shapeColor, Sprite icon)
	{
		ShapeColor = shapeColor;
		// Icon and shadow get the same sprite; only the icon is tinted.
		Icon.sprite = Shadow.sprite = icon;
		SetColor(ShapeColor.Color);
	}

	public void SetColor(Color color)
	{
		Icon.color = color;
	}

	Color SetColorAlpha(Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	public void ToggleShadow(bool show)
	{
		Shadow.enabled = show;
	}

	public void ToggleSlot(bool show)
	{
		// Changes only the alpha: ShapeSlotAlpha (0.2 by default) when shown as a slot, fully
		// opaque otherwise.
		Icon.color = SetColorAlpha(Icon.color, show ? ShapeSlotAlpha : 1f);
	}

	public void ToggleVisible(bool show)
	{
		Icon.gameObject.SetActive(show);
		Shadow.gameObject.SetActive(show);
	}

	public void SetSpriteOrder(int layerIndex)
	{
		Icon.sortingOrder = layerIndex;
		// The shadow sorts one step below the icon; with the defaults, 50 and 49.
		Shadow.sortingOrder = layerIndex - 1;
	}

	public void OnIncorrect()
	{
		ShakeRef.Play();
	}

	public void OnCorrect(float delay=0)
	{
		// The collider is turned off so a correct shape is no longer hit, and any running pulse is
		// killed before a new one is built.
		ColliderRef.enabled = false;

		if(_animateCorrect != null) { _animateCorrect.Kill(); _animateCorrect = null; }
		_animateCorrect = RedTween.CreateSet("AnimateShape");
		_animateCorrect.Track().AddWait(delay);
		_animateCorrect.Track().AddScaleTo(gameObject, CorrectAnimateScale, CorrectAnimateTime * 0.5f, CorrectAnimateEase);
		// Queues a scale up to CorrectAnimateScale and a scale back to the scale read at this
		// call, each taking half of CorrectAnimateTime; with the defaults, 0.375 s each.
		_animateCorrect.Track().AddScaleTo(gameObject, transform.localScale.x, CorrectAnimateTime * 0.5f, CorrectAnimateEase);
		_animateCorrect.Play();
	}
}
