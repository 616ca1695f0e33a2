/*
 * A horizontal carousel of items that the player drags or taps to bring one item into place. Items
 * sit under Content at Spacing intervals. Dragging moves ColliderRef's transform within elastic
 * limits. On a tap or a release, AnimateToItem tweens Content to x = -Spacing × index. FitToItems
 * resizes the collider and the drag limits whenever items are added or removed. OnLateUpdate
 * scrolls the belt texture by how far the collider's transform has moved from its starting
 * position. After Disable, the input methods do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class MoldMakerBelt : MonoBehaviour
{
    public bool AutoUpdate;

    public Transform Content;

    public MeshRenderer Belt;

    public float Spacing = 8.5f;

    public BoxCollider ColliderRef;

    public Camera EnvCamera;

    public float DragBeltEdge = 1;
    public float DragBeltEdgeElastic = 8;

    public float BeltAnimateTime = 1.0f;
    public Red.EaseType BeltAnimateEase = Red.EaseType.EaseInOutQuad;


    public float BeltAnimateInTime = 1.0f;
    public float BeltAnimateInDelayTime = 1.0f;
    public Red.EaseType BeltAnimateInEase = Red.EaseType.EaseInOutQuad;

    [EditorReadOnly]
    public int CurrentIndex;

    public float OffsetPerWorldUnit = 0.0475f;

    public bool AnimateInOnStart = true;
    public float AnimateToPercOnStart = 0.5f;

    public float BeltColliderExtend = 5;

    public string BeltShaderTexName = "_MainTex";

    private bool _dragBelt;

    private RedTween.Set _animateBelt;

    private float _dragDeltaX;

    private List<GameObject> _items = new List<GameObject>( );

    private Vector3 _beltStartPos = Vector3.zero;
    private Vector3 _dragBeltStartPos = Vector3.zero;
    private Vector2 _dragBeltEdges = Vector2.zero;

    private Vector2 _beltOffset = Vector2.zero;

    private bool _enabled = true;

    private bool _animatingBelt = false;

    private int _beltShaderId;

    public bool IsAnimating
    {
        get
        {
            return _animatingBelt;
        }
    }

    private void Awake()
    {
        _beltShaderId = Shader.PropertyToID( BeltShaderTexName );

        // The start position is captured before Start shifts the collider, so the texture offset
        // is measured from the unshifted place.
        _beltStartPos = ColliderRef.transform.position;
    }

    private void Start()
    {
        ColliderRef.enabled = true;

        if ( AnimateInOnStart )
        {
            Vector3 pos = ColliderRef.transform.localPosition;
            // When animating in, the collider starts 25 units to the right, and AnimateIn later
            // tweens the belt to an item.
            pos.x += 25;
            ColliderRef.transform.localPosition = pos;
        }
    }

    public void AnimateIn()
    {
        // With 7 items and AnimateToPercOnStart at 0.5, floor(3.5) picks index 3.
        int index = Mathf.FloorToInt( _items.Count * AnimateToPercOnStart );

        AnimateToItem( index, true );
    }

    public void Disable()
    {
        _enabled = false;
        ColliderRef.enabled = false;
    }

    private void OnDestroy()
    {
        StopAnimatingBelt();
    }

    public bool OnTap( Vector3 position )
    {
        if ( !_enabled )
        {
            return false;
        }


        if ( !_dragBelt )
        {
            Collider collider = CheckRay<Collider>( position );

            if ( collider )
            {
                // A tap on the belt itself does nothing. Only a tap on a listed item moves the
                // belt.
                if ( collider != ColliderRef )
                {
                    int index = _items.IndexOf( collider.gameObject );

                    if ( index >= 0 )
                    {
                        AnimateToItem( index );
                    }
                }
            }
        }
        // This is reached on every path through the method, so OnTap returns false whether or not
        // the belt moved.
        return false;
    }

    public void OnDragStart( Vector3 position )
    {
        if (!_enabled)
        {
            return;
        }

        Collider collider = CheckRay<Collider>( position );

        if ( collider )
        {
            int index = _items.IndexOf( collider.gameObject );

            if ( collider == ColliderRef || index >= 0 )
            {
                _dragBelt = true;

                position.z = ColliderRef.transform.position.z;
                // The grab point is stored relative to the belt's x, so the belt keeps its offset
                // under the pointer instead of jumping.
                _dragBeltStartPos = EnvCamera.ScreenToWorldPoint( position );
                _dragBeltStartPos.x -= ColliderRef.transform.position.x;

                StopAnimatingBelt();

            }
        }
    }

    public void OnDragUpdate( Vector3 position, Vector3 delta )
    {
        if ( !_enabled )
        {
            return;
        }

        if ( _dragBelt )
        {
            Vector3 move = ColliderRef.transform.position;

            position.z = move.z;

            move.x = EnvCamera.ScreenToWorldPoint( position ).x - _dragBeltStartPos.x;

            // Past the right limit the movement is elastic. With DragBeltEdge 1,
            // DragBeltEdgeElastic 8 and a raw x of 5, the distance is 4 and interp is 0.5, so x
            // becomes 1 + 4 × 0.5 = 3. A distance of 8 or more gives interp 0 and places the belt
            // back at the limit.
            if ( move.x >= _dragBeltEdges.x )
            {
                float distance = Mathf.Abs( move.x - _dragBeltEdges.x );
                float interp = 1.0f - Mathf.Clamp( distance / DragBeltEdgeElastic, 0.0f, 1.0f );

                float clampedDistance = Mathf.Clamp( distance, 0.0f, DragBeltEdgeElastic );
                move.x = _dragBeltEdges.x + ( clampedDistance * interp );
            }
            else if ( move.x <= _dragBeltEdges.y )
            {
                // This is the same elastic rule for the left limit, which is the negated span of
                // the items.
                float distance = Mathf.Abs( _dragBeltEdges.y - move.x );
                float interp = 1.0f - Mathf.Clamp( distance / DragBeltEdgeElastic, 0.0f, 1.0f );

                float clampedDistance = Mathf.Clamp( distance, 0.0f, DragBeltEdgeElastic );
                move.x = _dragBeltEdges.y - ( clampedDistance * interp );
            }

            ColliderRef.transform.position = move;
            // The last frame's horizontal delta decides which way the index rounds on release.
            _dragDeltaX = delta.x;
        }
    }

    public void OnDragEnd( Vector3 position )
    {
        if ( !_enabled )
        {
            return;
        }
        _dragBelt = false;

        // Items come to rest at x = -Spacing × index, so the negated position gives a positive
        // distance along the belt.
        float x = -ColliderRef.transform.localPosition.x;
        float sizeX = _items.Count * Spacing;

        // This reduces to x / Spacing. With x at 12.75 and Spacing at 8.5, perc is 1.5. No drag
        // delta rounds this to 2, a positive delta floors it to 1 and a negative delta ceils it to
        // 2.
        float perc = x / sizeX * _items.Count;

        int index = 0;

        if ( _dragDeltaX == 0 )
        {
            index = Mathf.RoundToInt( perc );
        }
        else if ( _dragDeltaX > 0 )
        {
            index = Mathf.FloorToInt( perc );
        }
        else if ( _dragDeltaX < 0 )
        {
            index = Mathf.CeilToInt( perc );
        }

        index = Mathf.Clamp( index, 0, _items.Count - 1 );

        AnimateToItem( index );
    }

    private T CheckRay<T>( Vector3 pos )
    {
        Ray ray = EnvCamera.ScreenPointToRay( pos );
        RaycastHit hit;

        // The ray reaches 150 units. It returns the T component on the object that was hit, or
        // default when nothing is hit.
        if ( Physics.Raycast( ray, out hit, 150 ) )
        {
            T collider = hit.transform.gameObject.GetComponent<T>();

            Debug.DrawRay( ray.origin, hit.point, Color.green, 1.0f );
            return collider;
        }

        Debug.DrawLine( ray.origin, ray.direction * 150, Color.red, 1.0f );
        return default( T );
    }

    void AnimateToItem( int index, bool isAnimIn = false )
    {
        CurrentIndex = index;

        StopAnimatingBelt();

        Vector3 pos = ColliderRef.transform.localPosition;
        // The target keeps y and z from ColliderRef's local position, but the tween moves Content.
        pos.x = -Spacing * index;

        _animatingBelt = true;

        // The in-animation uses its own time, ease and delay. Other moves start at once.
        // OnAnimateBeltDone clears IsAnimating when the tween finishes.
        _animateBelt = RedTween.LocalMoveTo( Content.gameObject, pos, isAnimIn ? BeltAnimateInTime : BeltAnimateTime, isAnimIn ? BeltAnimateInEase : BeltAnimateEase, OnAnimateBeltDone, isAnimIn ? BeltAnimateInDelayTime : 0);
    }

    void OnAnimateBeltDone()
    {
        _animatingBelt = false;
    }

    private void StopAnimatingBelt()
    {
        _animatingBelt = false;

        if ( _animateBelt != null )
        {
            _animateBelt.Kill();
            _animateBelt = null;
        }
    }

    public void AddItem( GameObject item )
    {
        item.transform.SetParent( Content, false );
        // Items are laid out left to right by insertion order; RemoveItem lays the remaining
        // items out again.
        item.transform.localPosition = new Vector3( Spacing * _items.Count, 0, 0 );

        _items.Add( item );

        FitToItems();
    }

    public void RemoveItem( GameObject item )
    {
        // The remaining items are laid out again from x 0, so no gap is left.
        _items.Remove( item );

        for ( int i = 0; i < _items.Count; i++ )
        {
            _items[i].transform.localPosition = new Vector3( Spacing * i, 0, 0 );
        }

        FitToItems();
    }

    /// <summary>Sizes the collider and the drag limits to the items on the belt.</summary>
    void FitToItems()
    {
        Vector3 size = ColliderRef.size;
        // With 4 items, Spacing 8.5 and an extend of 5, the width is 34 + 10 = 44. The center is
        // (34 - 8.5) / 2 = 12.75, halfway between the first item at 0 and the last at 25.5.
        size.x = Spacing * _items.Count + BeltColliderExtend * 2;
        ColliderRef.size = size;

        Vector3 center = ColliderRef.center;
        center.x = ( Spacing * _items.Count - Spacing ) * 0.5f;
        ColliderRef.center = center;

        float sizeX = ( _items.Count - 1 ) * Spacing;
        // x is the right drag limit and y the left one. With 4 items the left limit is -25.5.
        _dragBeltEdges = new Vector2( DragBeltEdge, -sizeX );
    }

    private void LateUpdate()
    {
        // When AutoUpdate is off, the caller must call OnLateUpdate itself to scroll the texture.
        if ( AutoUpdate && gameObject.activeInHierarchy )
        {
            OnLateUpdate();
        }
    }

    public void OnLateUpdate()
    {
        // Moving the belt 10 units left of its start gives an offset of 10 × 0.0475 = 0.475
        // texture units.
        float offset = _beltStartPos.x - ColliderRef.transform.position.x;
        _beltOffset.x = offset * OffsetPerWorldUnit;

        // Reading Renderer.material gives this renderer its own material instance, so only this
        // belt's texture scrolls.
        Belt.material.SetTextureOffset( _beltShaderId, _beltOffset );
    }
}
