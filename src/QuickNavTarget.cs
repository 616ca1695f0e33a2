using UnityEngine;

/// <summary>
/// Marks a navigation target for a GameSection, with transforms for its new badge and where rewards
/// are shown.
/// </summary>
public class QuickNavTarget : MonoBehaviour {

	/// <summary>
	/// Assigned in the inspector. Nothing in this class reads or checks these fields.
	/// </summary>
	public GameSection Section;
	public Transform NewBadge;
	public Transform RewardTarget;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
