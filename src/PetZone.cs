/*
 * Holds a tappable zone's id, collider, tap sound and button animation. Its optional badge is
 * hidden at Start, and ShowBadge writes text into it and pops it in.
 */
using UnityEngine;

public class PetZone : MonoBehaviour
{
	public string 				Id;
	public PolygonCollider2D 	Collider;
	public BadgeAlert 			Badge;

	//Tap Event
	public SoundId				TapSound;
	public BtnUtil 				ButtonAnim;

    void Start()
    {
        if(Badge != null)
		{
			Badge.gameObject.SetActive(false);
		}
    }

    void Update()
    {
        
    }

	public void ShowBadge( BadgeType type, string data )
	{
		if(Badge != null)
		{
			Badge.TextBox.text = data;
			Badge.PopIn();
		}
	}
}
