/*
 * Makes a mushroom bounce objects dropped onto it. Taps do nothing; the reaction comes from the
 * drop signal subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;

using Red;

public class JumpShroom : Touchable
{
	public Transform Platform;
	public SpineUtil ShroomSpine;
	public string AnimName;

	// Use this for initialization
	void Start () {
		Signal.AddListener<EnvObject>( SignalType.EnvObjectDrop, HandleDrop, true );
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnDestroy() {
		Signal.RemoveListener<EnvObject>( SignalType.EnvObjectDrop, HandleDrop);
	}

	protected override void Activate(Vector3 position, Vector3 hitPoint, ActivateType type) {
	}
	
	
	public void HandleDrop(EnvObject obj) {
		Debug.Log( "Shoom at: "+Platform.position+" handle drop at: "+obj.MoveTarget.transform.position );
		var dist = Vector3.Distance( obj.MoveTarget.transform.position, Platform.position );
		// Only drops whose MoveTarget ends within 1 unit of the platform trigger the bounce.
		if( dist < 1f ) {
			ShroomSpine.PlayAnimation(AnimName, false);
			
			var set = RedTween.CreateSet("bounce");
			// Local offsets -0.35, +0.45, -0.1 and +0.1 sum to zero over 0.58 s, so the object
			// ends where it landed.
			set.Track(0).AddLocalMoveBy(obj.MoveTarget, new Vector3(0, -0.35f, 0), 0.08f, EaseType.EaseOutQuad);
            set.Track(0).AddLocalMoveBy(obj.MoveTarget, new Vector3(0, 0.45f, 0), 0.25f, EaseType.EaseInOutQuad);
            set.Track(0).AddLocalMoveBy(obj.MoveTarget, new Vector3(0, -0.1f, 0), 0.15f, EaseType.EaseInOutQuad);
            set.Track(0).AddLocalMoveBy(obj.MoveTarget, new Vector3(0, 0.1f, 0), 0.1f, EaseType.EaseInQuad);
			
			set.Play();
		}
	}
}
