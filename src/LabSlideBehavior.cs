/*
 * Spawns a copy of a template every 3 seconds and sends it along a fixed path through Points[0] to
 * Points[8], so Points needs at least nine entries. Slide builds one tween set for each copy.
 * Track 0 moves between consecutive points. Track 1 adds a vertical offset that goes out and back
 * within each leg, which makes the path arc. The copy's sorting order changes at two waypoints,
 * and the copy is destroyed when the set ends. OnDestroy kills both tags, which stops the spawn
 * loop and any slide in flight.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class LabSlideBehavior : MonoBehaviour
{
	public GameObject Obj1;
	public List<Transform> Points;
	public SpriteRenderer Sprite;

	void Start()
	{
		CreateObject();
	}

	void Update()
	{
	}

	private void OnDestroy()
	{
		Red.RedTween.KillTweensWithTag( "slide" );
		Red.RedTween.KillTweensWithTag( "slideCreate" );
	}

	void CreateObject()
	{
		// The copy shares the template's parent and is activated here, so the template itself can
		// stay inactive.
		GameObject playobj = Instantiate( Obj1, Obj1.transform.parent );
       
        playobj.transform.position = Points[ 0 ].position;
        playobj.SetActive( true );
        Slide( playobj );
		// The tagged wait calls this method again, which forms a 3-second loop that only ends when
		// the "slideCreate" tag is killed.
		RedTween.Wait( 3, CreateObject, "slideCreate" );
	}

	public void Slide( GameObject go )
	{
		SpriteRenderer sr = go.GetComponentInChildren<SpriteRenderer>();
		// The copy starts at sorting order 210. The callbacks given with later moves change it.
		sr.sortingOrder = 210;
		Red.RedTween.Set tween = RedTween.CreateSet( "slide" );

		//start g
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 1 ].position.x, Points[ 1 ].position.y, Points[ 1 ].position.z ), 2, EaseType.EaseOutQuad );

		// Direction points from the leg's end back toward its start. With Points[0].y at 4 and
		// Points[1].y at 0, track 1 offsets 2 up and then 2 down. Its two 1-second steps span the
		// same 2 seconds as the track 0 move and cancel out.
		Vector3 direction = Points[ 0 ].position - Points[ 1 ].position;

		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * 0.5f ), 1, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.5f ), 1, EaseType.EaseInQuad );

		//go to 2
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 2 ].position.x, Points[ 2 ].position.y, Points[ 2 ].position.z ), 2, EaseType.EaseInQuad );

		// On this leg the signs are reversed, so the arc bends the other way for the same height
		// change.
		direction = Points[ 1 ].position - Points[ 2 ].position;

		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.5f ), 1, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * 0.5f ), 1, EaseType.EaseInQuad );

		//go to 3
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 3 ].position.x, Points[ 3 ].position.y, Points[ 3 ].position.z ), 1.2f, EaseType.EaseOutQuad,
		() => {
        	// This callback comes with the move to Points[3] and lowers the order to 204. The one
        	// given with the move to Points[5] raises it back to 210.
        	sr.sortingOrder = 204;
		} );

		direction = Points[ 2 ].position - Points[ 3 ].position;

		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * 0.5f ), 0.6f, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.5f ), 0.6f, EaseType.EaseInQuad );

		//go to 4
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 4 ].position.x, Points[ 4 ].position.y, Points[ 4 ].position.z ), 1.2f, EaseType.EaseInQuad );

		direction = Points[ 3 ].position - Points[ 4 ].position;

		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.5f ), 0.6f, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * 0.5f ), 0.6f, EaseType.EaseInQuad );

		//go to 5
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 5 ].position.x, Points[ 5 ].position.y, Points[ 5 ].position.z ), 3, EaseType.EaseOutQuad,
		() => {
        	sr.sortingOrder = 210;
		} );

		direction = Points[ 4 ].position - Points[ 5 ].position;

		// Here the arc is 0.3 of the height change, and its 1.6 and 1.4 second steps add up to the
		// leg's 3 seconds.
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y  * 0.3f ), 1.6f, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.3f ), 1.4f, EaseType.EaseInQuad );

		//go to 6
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 6 ].position.x, Points[ 6 ].position.y, Points[ 6 ].position.z ), 2.4f, EaseType.EaseInQuad );

		direction = Points[ 5 ].position - Points[ 6 ].position;

		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * -0.5f ), 1.2f, EaseType.EaseOutQuad );
		tween.Track( 1 ).AddMoveToModifier( go, new Vector3( 0, direction.y * 0.5f ), 1.2f, EaseType.EaseInQuad	 );

		//Final destination
        //complete
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 7 ].position.x, Points[ 7 ].position.y, Points[ 7 ].position.z ), 3.2f, EaseType.Linear );
		// The last two legs have no track 1 steps, so they are straight linear moves.
		tween.Track( 0 ).AddMoveTo( go, new Vector3( Points[ 8 ].position.x, Points[ 8 ].position.y, Points[ 8 ].position.z ), 5, EaseType.Linear );

        tween.SetEndAction(
			() => {
                // Destroys the slid copy, never the template.
                Destroy( go );
			} );

        tween.Play();
	}
}
