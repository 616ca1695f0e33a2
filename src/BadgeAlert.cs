using Red;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A small badge with a text (for example a count) that pops in over a map zone.</summary>
public class BadgeAlert : MonoBehaviour
{
	public Text TextBox;

	/// <summary>Shows the badge, growing it from nothing with an elastic bounce.</summary>
	public void PopIn()
	{
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		RedTween.ScaleTo(gameObject, Vector3.one, 0.65f, EaseType.EaseOutElastic, null, 0, "BadgePop");
	}
}
