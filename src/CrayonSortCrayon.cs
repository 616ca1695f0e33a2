/*
 * Drives one crayon through four states: riding a belt, being dragged, dropped and falling, or
 * resting in a box. The belt and location objects call the OnAddToBelt, OnRemoveFromBelt,
 * OnDropInBox and OnDropped transitions. Each transition sets State, the collider, the scale and
 * the sprite order together. Update then acts on State every frame. It despawns a belt crayon once
 * it passes the belt's despawn x, and makes a dropped crayon fall and spin until it goes below y
 * -12. Setup must run before a crayon is dropped or reaches the despawn point, because both paths
 * use the stored location.
 */
using UnityEngine;

public class CrayonSortCrayon : MonoBehaviour
{
    public enum CrayonSortCrayonState
    {
        OnBelt,
        Dragging,
        Dropped,
        InBox
    }

    [Header( "References:" )]
    public Transform Scale;
    public SpriteRenderer Fill;
    public SpriteRenderer Shading;
    public SpriteRenderer ShadowStanding;
    public SpriteRenderer ShadowSide;
    public Collider ColliderRef;

    [Header( "Settings:" )]
    public float ShadowSideSpacing = 0.25f;

    public float DroppedGravity = -0.2f;


    public int DragSpriteOrder = 30;
    public float DragScale = 1.0f;
    public float DroppedZ = 5;
    public float DroppedScale = 1.5f;
    public int DroppedSpriteOrder = 19;

    [EditorReadOnly]
    public CrayonSortCrayonState State;

    [EditorReadOnly]
    public Color CurrentColor;

    private CrayonSortLocation _location;
    private CrayonSortBelt _belt;
    private float _randomFallZRotation;

    /// <summary>
    /// Holds the last ToggleShadow request so that UpdateShadow can apply it again after a rotation
    /// change.
    /// </summary>
    private bool _showShadow = true;
    private Vector3 _shadowLeftPos = Vector3.zero;
    private Vector3 _shadowRightPos = Vector3.zero;

    private float _startScale = 1f;

    private void Awake()
    {
        // The two side-shadow offsets mirror each other on x, so a spacing of 0.25 gives -0.25 and
        // 0.25. They are read once here, so changing ShadowSideSpacing later has no effect.
        _shadowLeftPos.x = -ShadowSideSpacing;
        _shadowRightPos.x = ShadowSideSpacing;

        // Only the x component of the starting scale is kept, and SetScale applies it uniformly,
        // so a non-uniform starting scale becomes uniform.
        _startScale = Scale.localScale.x;
    }

    private void OnEnable()
    {
        // Each enable restores the starting size, for example after the crayon was left at
        // DroppedScale or DragScale.
        SetScale( _startScale );
    }

    public void Setup( CrayonSortLocation location )
    {
        _location = location;
    }

    public void OnAddToBelt( CrayonSortBelt belt )
    {
        _belt = belt;
        State = CrayonSortCrayonState.OnBelt;
        ColliderRef.enabled = true;

        ToggleShadow( true );
    }

    public void OnRemoveFromBelt()
    {
        // Uses Unity's object truth test, so a crayon that was never added to a belt, or whose
        // belt was destroyed, skips the belt callback.
        if ( _belt )
        {
            _belt.OnRemoveCrayonFromBelt( this );
        }

        State = CrayonSortCrayonState.Dragging;
        ColliderRef.enabled = false;

        transform.rotation = Quaternion.identity;
        SetScale( DragScale );
        SetSpriteOrder( DragSpriteOrder );

        UpdateShadow();
        ToggleShadow( false );
    }

    public void OnDropInBox()
    {
        State = CrayonSortCrayonState.InBox;
        ColliderRef.enabled = false;

        SetScale( _startScale );
    }

    public void OnDropped()
    {
        State = CrayonSortCrayonState.Dropped;
        // This is the spin added each frame, 0.25 to 1 degree. The next line flips its sign when
        // MathUtils.RandomChance(50) returns true.
        _randomFallZRotation = UnityEngine.Random.Range( 0.25f, 1.0f );
        _randomFallZRotation = MathUtils.RandomChance( 50 ) ? -_randomFallZRotation : _randomFallZRotation;

        Vector3 worldPos = transform.position;
        // Converting to screen space and back keeps the crayon at the same spot on screen while
        // only its depth changes. For a camera at z -10 facing +z, the screen depth is 10 +
        // DroppedZ = 15, which puts the crayon at world z 5.
        Vector3 screenPos = _location.EnvCamera.WorldToScreenPoint( worldPos );
        screenPos.z = -_location.EnvCamera.transform.position.z + DroppedZ;
        worldPos = _location.EnvCamera.ScreenToWorldPoint( screenPos );
        transform.position = worldPos;
        SetSpriteOrder( DroppedSpriteOrder );
        SetScale( DroppedScale );
        ColliderRef.enabled = false;
    }

    public void SetColor( Color color )
    {
        Fill.color = color;
        CurrentColor = color;
    }

    public void SetSpriteOrder( int layerIndex )
    {
        // The shadows go one order below the fill and the shading one above it, so 30 gives 29, 30
        // and 31.
        ShadowStanding.sortingOrder = ShadowSide.sortingOrder = layerIndex - 1;

        Fill.sortingOrder = layerIndex;
        Shading.sortingOrder = layerIndex + 1;
    }

    public void SetScale( float scale )
    {
        Scale.localScale = Vector3.one * scale;
    }

    public void ToggleShadow( bool show )
    {
        _showShadow = show;
        UpdateShadow();
    }

    private void UpdateShadow()
    {
        if ( _showShadow )
        {
            // eulerAngles.z lies in [0, 360). Above 180 the side shadow is placed on the right,
            // and between 0 and 180 it is placed on the left. Exactly 0 or 180 shows the standing
            // shadow.
            float zRot = transform.rotation.eulerAngles.z;
            if ( zRot > 180 )
            {
                ShadowStanding.gameObject.SetActive( false );
                ShadowSide.gameObject.SetActive( true );

                ShadowSide.transform.localPosition = _shadowRightPos;
            }
            else if ( zRot > 0 && zRot < 180 )
            {
                ShadowStanding.gameObject.SetActive( false );
                ShadowSide.gameObject.SetActive( true );

                ShadowSide.transform.localPosition = _shadowLeftPos;
            }
            else
            {
                ShadowStanding.gameObject.SetActive( true );
                ShadowSide.gameObject.SetActive( false );
            }
        }
        else
        {
            ShadowStanding.gameObject.SetActive( false );
            ShadowSide.gameObject.SetActive( false );
        }
    }

    private void Update()
    {
        if ( State == CrayonSortCrayonState.OnBelt && _belt != null && _location != null )
        {
            float despawnPos = _belt.GetDespawnPos().x;
            // The despawn test follows the belt direction: a normal belt ends at or below the
            // despawn x, and a reversed belt ends at or above it.
            if ( ( !_belt.Reversed && transform.position.x <= despawnPos ) || ( _belt.Reversed && transform.position.x >= despawnPos ) )
            {
                _belt.OnRemoveCrayonFromBelt( this );
                _location.DespawnCrayon( this );
            }
        }
        else if ( State == CrayonSortCrayonState.Dropped )
        {
            // The fall moves a fixed DroppedGravity each frame, with no delta time, and the spin
            // is added in the same way.
            transform.position = transform.position + new Vector3( 0, DroppedGravity, 0 );
            Vector3 rot = transform.rotation.eulerAngles;
            rot.z += _randomFallZRotation;
            transform.rotation = Quaternion.Euler( rot );

            // Below y -12 the falling crayon is returned to the location.
            if ( transform.position.y <= -12 )
            {
                _location.DespawnCrayon( this );
            }
        }
    }
}
