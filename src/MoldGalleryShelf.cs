/*
 * Ties a shelf's look to its vertical place on screen. Each LateUpdate maps the shelf's viewport y
 * to 0–1 within the ShelfPerc band. It uses that value to seek a paused animator, choose the
 * mesh's sorting order and flatten the mold shadows. It also hides the molds once the shelf is
 * well past either screen edge. Until Setup supplies a camera, nothing updates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoldGalleryShelf : MonoBehaviour
{
	[Header( "References:" )]
	public MeshRenderer ShelfMesh;
	public Animator ShelfAnimator;
	public SpriteRenderer Shadow;
	public Transform Molds;

	[Header( "Settings:" )]
	public Vector2 ShelfPerc = new Vector2( 0.1f, 0.9f );

	public float ShelfLayerAbovePerc = 0.5f;
	public int ShelfLayerAboveAmount = 5;

	public float ShadowsFullHidePerc = 0.5f;
	public Vector2 HideMoldsViewportDistance = new Vector2( -0.35f, 1.15f );

	private List<MoldMakerMoldCast> _molds = new List<MoldMakerMoldCast>( );

	private Camera _cameraRef;
	private float _percent;

	private int _animatorPathId = -1;

	[EditorReadOnly]
	public int CurrentSpriteOrder;

	public void Setup( Camera camera )
	{
		_cameraRef = camera;
		_percent = 0.0f;

		_molds = new List<MoldMakerMoldCast>( );

		// Speed 0 freezes the animator, so it shows only the frames picked by the seek in
		// SeekCurrentAnimState.
		ShelfAnimator.speed = 0.0f;

		UpdateShelf();
	}

	public void OnMoldAdded( MoldMakerMoldCast mold )
	{
		_molds.Add( mold );
	}

	public void SetSpriteOrder( int layerIndex )
	{
		CurrentSpriteOrder = layerIndex;

		Shadow.sortingOrder = layerIndex - 2;
		SetShelfSpriteOrder();
	}

	private void SetShelfSpriteOrder()
	{
		// At or above ShelfLayerAbovePerc, the mesh draws ShelfLayerAboveAmount orders above the
		// current order.
		ShelfMesh.sortingOrder = _percent >= ShelfLayerAbovePerc ? CurrentSpriteOrder + ShelfLayerAboveAmount : CurrentSpriteOrder;
	}

	private void LateUpdate()
	{
		UpdateShelf();
	}

	private void UpdateShelf()
	{
		if ( _cameraRef != null && ShelfAnimator != null )
		{
			_percent = Mathf.Clamp( _cameraRef.WorldToViewportPoint( transform.position ).y, 0.0f, 1.0f );

			if ( _percent >= ShelfPerc.x && _percent <= ShelfPerc.y )
			{
				// With ShelfPerc (0.1, 0.9), a viewport y of 0.5 becomes 0.4 / 0.8 = 0.5. Values
				// outside the band stick to 0 or 1.
				_percent = ( _percent - ShelfPerc.x ) / ( ShelfPerc.y - ShelfPerc.x );
			}
			else if ( _percent < ShelfPerc.x )
			{
				_percent = 0.0f;
			}
			else if ( _percent > ShelfPerc.y )
			{
				_percent = 1.0f;
			}

			SeekCurrentAnimState( _percent );
			SetShelfSpriteOrder();

			//Shadow scales down as it scrolls off-screen
			Vector3 shadowScale = Vector3.one * ( 1.0f - Mathf.Clamp( _percent / ShadowsFullHidePerc, 0.0f, 1.0f ) );
			shadowScale.x = shadowScale.z = 1.0f;

			for ( int i = 0; i < _molds.Count; i++ )
			{
				// The Unity object test skips molds that have been destroyed.
				if ( _molds[i] )
				{
					_molds[i].Shadow.transform.localScale = shadowScale;
				}
			}

			//Hide Molds off either end of screen
			bool show = true;
			// The unclamped viewport y is used here, so the limits of -0.35 and 1.15 can lie
			// beyond the screen.
			Vector3 vp = _cameraRef.WorldToViewportPoint( transform.position );
			if ( vp.y < HideMoldsViewportDistance.x )
			{
				show = false;
			}
			else if ( vp.y > HideMoldsViewportDistance.y )
			{
				show = false;
			}

			if ( show && !Molds.gameObject.activeSelf )
			{
				Molds.gameObject.SetActive( true );
			}
			else if ( !show && Molds.gameObject.activeSelf )
			{
				Molds.gameObject.SetActive( false );
			}
		}
	}

	private void SeekCurrentAnimState( float normalizedTime )
	{
		// -1 marks the state hash as not read yet. After the first read the hash is cached and
		// reused for every seek.
		if ( _animatorPathId < 0 )
		{
			AnimatorStateInfo state = ShelfAnimator.GetNextAnimatorStateInfo( 0 );
			_animatorPathId = state.fullPathHash;
		}

		ShelfAnimator.Play( _animatorPathId, 0, normalizedTime );
	}
}
