/*
 * Tracks how much of a letter stencil the player has filled in, and animates the hint paths and
 * the letter card. Setup assigns the draw textures, builds a grid of world-space cells over the
 * stencil's polygon collider, and starts playing the step paths one after another in a loop. Each
 * position passed to MarkAreaComplete marks the cells it touches. Once the marked share reaches
 * FillCompletionPercent, path animation stops, the hit area is disabled and OnComplete fires, once
 * per Setup. Separate RedTween sets drive the card's fade, reveal and wiggle; each is killed
 * before it is replaced and again in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;
using I2.Loc;

public class LettersObject : MonoBehaviour
{
    public delegate void LettersObjectCompleteDelegate(LettersObject letterObj);

    [Header("Settings:")]
    public string Letter;
    public Sprite LetterImage;
    public Sprite LetterCard;

    [Header("References:")]
    public BezierPathDisplay[] StepPaths;
    public SpriteRenderer Card;
    public PolygonCollider2D HitArea;

    [EditorReadOnly]
    public bool IsDrawing;
    [EditorReadOnly]
    public bool IsFillComplete; 
    [EditorReadOnly]
    public LettersDrawLayers DrawLayers;
    [EditorReadOnly]
    public float Width;
    [EditorReadOnly]
    public SpriteRenderer GhostCard;
    [EditorReadOnly]
    public BoxCollider2D DragCollider;

    public event LettersObjectCompleteDelegate OnComplete;

    bool _animating;
    int _currentAnimatePath;

    [EditorReadOnly]
    public float FillCompletionPercent = 0.8f;
    /// <summary>
    /// The two lists are parallel: _hits[i] records whether the cell _hitAreas[i] has been marked.
    /// A cell Rect stores its top edge in y and extends downward.
    /// </summary>
    List<Rect> _hitAreas = new List<Rect>();
    List<bool> _hits = new List<bool>();
    /// <summary>
    /// This sets the world units per cell side and so decides how many cells CalulateHitAreas
    /// builds. CalulateHitAreas overwrites _gridSize from the stencil's bounds.
    /// </summary>
    float _unitPerGrid = 70;
    Vector2 _gridSize = new Vector2(7,7);

    Rect _dragRect;
    /// <summary>
    /// The box tested around each touch is this many times the size of one cell.
    /// </summary>
    float _dragHitGridScale = 1.5f;

    RedTween.Set _animateRevealCard;
    RedTween.Set _animateFadeCard;
    RedTween.Set _animateWiggleCard;

    void Awake()
    {
        HitArea.enabled = false;
        IsDrawing = IsFillComplete = false;

        // The paths stay hidden until AnimatePaths shows them.
        TogglePaths(false);
    }

    void OnDestroy()
    {
        // Killing the tweens first keeps them from stepping objects that are about to be
        // destroyed.
        StopAnimatingCard();
        StopAnimatingFade();
        StopAnimatingWiggle();

        if (GhostCard)
        {
            GameObject.Destroy(GhostCard.gameObject);
        }
        // RevealLetter detaches Card from this object, so it has to be destroyed explicitly here.
        if (Card)
        {
            GameObject.Destroy(Card.gameObject);
        }
    }

    public void Setup(RenderTexture drawTexture, BezierPathDisplayStyle pathStyle)
    {
        IsDrawing = IsFillComplete = false;
        // The hit area must be enabled before CalulateHitAreas reads its bounds and probes it with
        // OverlapBox.
        HitArea.enabled = true;

        Card.sprite = LetterCard;
        DrawLayers.SetDrawTexure(LetterImage, LetterCard, drawTexture);
        // This resets the edge mesh to opaque white, undoing the alpha fade applied by
        // RevealLetter's step function.
        DrawLayers.EdgeDrawMesh.material.SetColor("_Color", Color.white);

        // Calling this rebuilds both cell lists, which clears any marks from an earlier run.
        CalulateHitAreas();

        for (int i = 0; i < StepPaths.Length; i++)
        {
            if(StepPaths[i])
            {
                StepPaths[i].Style = pathStyle;
                StepPaths[i].OnComplete += OnAnimatePathComplete;
            }
        }

        // AnimatePaths does nothing while a chain is already running.
        AnimatePaths();
    }
    public void SetTexture(Texture2D image)
    {
        DrawLayers.SetTexture(image);
    }
    public void OnDragged()
    {
        // Disabling the drag collider stops the card from being picked up again, and the ghost
        // card is shown in its place.
        DragCollider.enabled = false;

        StopAnimatingWiggle();

        if (GhostCard)
        {
            GhostCard.gameObject.SetActive(true);
        }
    }
    public void OnCorrectDropped()
    {

    }
    public void OnDropped()
    {

    }

    public void AnimatePaths()
    {
        if(!_animating)
        {
            TogglePaths(true);

            _animating = true;
            // The index starts at -1 so that the first AnimateNextPath call advances it to 0.
            _currentAnimatePath = -1;
            AnimateNextPath();
        }
    }
    void AnimateNextPath()
    {
        if(_animating)
        {
            _currentAnimatePath++;
            // The index wraps around, so with 3 paths the order is 0, 1, 2, 0 and so on.
            _currentAnimatePath = _currentAnimatePath >= StepPaths.Length ? 0 : _currentAnimatePath;

            BezierPathDisplay path = StepPaths[_currentAnimatePath];
            if(path)
            {
                path.AnimatePath();
            }
        }
    }
    /// <summary>
    /// Each path's OnComplete calls this to start the next path. After StopAnimatePaths clears
    /// _animating, the chain ends here.
    /// </summary>
    void OnAnimatePathComplete(BezierPathDisplay pathDisplay)
    {
        AnimateNextPath();
    }
    public void StopAnimatePaths()
    {
        // The flag is cleared before stopping the paths, so any completion that arrives afterwards
        // does not start another path.
        _animating = false;
        for (int i = 0; i < StepPaths.Length; i++)
        {
            if (StepPaths[i])
            {
                StepPaths[i].StopAnimatePath();
            }
        }
    }
    void TogglePaths(bool show)
    {
        for (int i = 0; i < StepPaths.Length; i++)
        {
            if (StepPaths[i])
            {
                StepPaths[i].gameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Splits the stencil bounds into cells of about _unitPerGrid units and samples each cell with
    /// 4x4 small boxes. A cell is kept if at least 40% of those boxes overlap a collider. For
    /// example, bounds 500 wide give RoundToInt(500/70) = 7 columns, each 71.4 units wide.
    /// </summary>
    void CalulateHitAreas()
    {
        Bounds stencilBounds = HitArea.bounds;

        _gridSize.x = Mathf.RoundToInt(stencilBounds.size.x / _unitPerGrid);
        _gridSize.y = Mathf.RoundToInt(stencilBounds.size.y / _unitPerGrid);

        // The grid is laid out from the top-left corner: rows step downward from the top edge, and
        // columns step rightward from the left edge.
        Vector3 posMin = new Vector3(stencilBounds.center.x - stencilBounds.extents.x, stencilBounds.center.y + stencilBounds.extents.y); //Top left
        Vector3 posMax = new Vector3(stencilBounds.center.x + stencilBounds.extents.x, stencilBounds.center.y + stencilBounds.extents.y); //Top right
        Vector3 posMin2 = new Vector3(stencilBounds.center.x - stencilBounds.extents.x, stencilBounds.center.y - stencilBounds.extents.y); //Bottom left
        Vector3 posMax2 = new Vector3(stencilBounds.center.x + stencilBounds.extents.x, stencilBounds.center.y - stencilBounds.extents.y); //Bottom right

        _hitAreas = new List<Rect>();
        _hits = new List<bool>();

        Vector2 hitSize = new Vector2((posMax.x - posMin.x) / _gridSize.x, (posMin.y - posMin2.y) / _gridSize.y);
        Rect hitRect;
        Vector2 hitPos = Vector2.zero;
        int pointCheckCount = 4;
        int hitCount = 0;
        Vector2 testPos = Vector2.zero;
        Vector2 testHit = new Vector2(hitSize.x / pointCheckCount, hitSize.y / pointCheckCount);
        float debugDuration = 2f;

        for (int y = 0; y < _gridSize.y; y++)
        {
            for (int x = 0; x < _gridSize.x; x++)
            {
                hitPos.x = posMin.x + (hitSize.x * x);
                hitPos.y = posMin.y - (hitSize.y * y);
                hitRect = new Rect(hitPos.x, hitPos.y, hitSize.x, hitSize.y);

                hitCount = 0;

                for (int j = 0; j < pointCheckCount; j++)
                {
                    for (int i = 0; i < pointCheckCount; i++)
                    {
                        // This is the top-left corner of sub-box i, j. The next two lines move it
                        // to the sub-box's centre, because OverlapBox takes a centre point.
                        testPos = new Vector2(hitRect.x + (testHit.x * i), hitRect.y - (testHit.y * j));

                        testPos.x += testHit.x * 0.5f;
                        testPos.y -= testHit.y * 0.5f;

                        // No layer mask is passed, so any 2D collider on the default raycast
                        // layers counts here, not only HitArea.
                        Collider2D overlap = Physics2D.OverlapBox(testPos, testHit, 0);
                        if (overlap != null)
                        {
                            hitCount++;
                        }
                        
                        // This shifts from the centre to the sub-box's top-right corner, which is
                        // where the debug outline below is drawn from.
                        testPos.x += testHit.x * 0.5f;
                        testPos.y += testHit.y * 0.5f;

                        Color hitColor = overlap != null ? Color.red : Color.green;

                        Vector3 p1 = testPos;
                        Vector3 p2 = testPos + (Vector2.left * testHit.x);
                        Vector3 p3 = testPos + (Vector2.down * testHit.y);
                        Vector3 p4 = p2 + (Vector3)(Vector2.down * testHit.y);

                        Debug.DrawLine(p1, p2, hitColor, debugDuration);
                        Debug.DrawLine(p1, p3, hitColor, debugDuration);
                        Debug.DrawLine(p2, p4, hitColor, debugDuration);
                        Debug.DrawLine(p3, p4, hitColor, debugDuration);

                    }
                }

                // 16 samples are taken, so at least 7 must overlap: 6 of 16 is 0.375 and fails,
                // while 7 of 16 is 0.4375 and passes.
                if (((float)hitCount / (pointCheckCount * pointCheckCount)) >= 0.4f)
                {
                    _hitAreas.Add(hitRect);
                    _hits.Add(false);
                }
            }
        }

        // Width is the full width of the stencil bounds in world units.
        Width = posMax.x - posMin.x;
    }

    public void MarkAreaComplete(Vector3 position)
    {
        // Once the fill is complete, further positions are ignored, so OnComplete cannot fire
        // again.
        if(IsFillComplete)
        {
            return;
        }

        // A single position can mark several cells, because the drag box is larger than a cell.
        for (int i = 0; i < _hitAreas.Count; i++)
        {
            if(IsHit(_hitAreas[i], position))
            {
                _hits[i] = true;
            }
        }

        if(CheckForCompletion(FillCompletionPercent))
        {
            IsFillComplete = true;
            Debug.Log("Fill complete");

            StopAnimatePaths();

            HitArea.enabled = false;

            if(OnComplete != null)
            {
                OnComplete(this);
            }
        }
    }
    bool IsHit(Rect area, Vector3 position)
    {
        // Cells are in world space, as the stencil's bounds are, and so is the touch.
        position.z = 0;

        Vector2 dragSize = new Vector2(area.width * _dragHitGridScale, area.height * _dragHitGridScale);
        // The touch box is centred on the position and is 1.5 times a cell. For a 70x70 cell it is
        // 105x105, and a touch at (10,20) gives x = -42.5 and y = 72.5. It is stored so the gizmo
        // can draw it.
        _dragRect = new Rect((position.x - (dragSize.x * 0.5f)), (position.y + (dragSize.y * 0.5f)), dragSize.x, dragSize.y);

        return area.Overlaps(_dragRect);
    }

    /// <summary>
    /// Counts the marked cells against all kept cells. For example, 16 of 20 gives 0.8, which
    /// passes for 0.8. If no cell was kept, 0/0 is NaN and the comparison is false.
    /// </summary>
    public bool CheckForCompletion(float checkPercent)
    {
        int success = 0;
        for (int i = 0; i < _hits.Count; i++)
        {
            if(_hits[i])
            {
                success++;
            }
        }

        float result = (float)success / (float)_hits.Count;

        return result >= checkPercent;
    }

    void OnDrawGizmos()
    {
        if (!IsDrawing)
        {
            return;
        }

        if (_hitAreas.Count > 0 && _hits.Count > 0)
        {
            for (int i = 0; i < _hitAreas.Count; i++)
            {
                Gizmos.color = _hits[i] ? Color.green : Color.red;
                // Cell y is the top edge, so half the height is subtracted to get the centre.
                Gizmos.DrawWireCube(new Vector3(_hitAreas[i].x + (_hitAreas[i].width * 0.5f), (_hitAreas[i].y - (_hitAreas[i].height * 0.5f))), new Vector3(_hitAreas[i].width, _hitAreas[i].height, 0));
            }
        }

        if (Application.isPlaying)
        {
            if (Input.GetMouseButton(0))
            {
                if (!IsFillComplete)
                {
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawWireCube(new Vector3(_dragRect.x + (_dragRect.width * 0.5f), (_dragRect.y - (_dragRect.height * 0.5f))), new Vector3(_dragRect.width, _dragRect.height, 0));
                }
            }
        }
    }

    public void Fade(bool fadeIn, bool instant = false)
    {
        StopAnimatingFade();

        // Fading out stops at half opacity rather than hiding the card.
        float opacity = fadeIn ? 1 : 0.5f;

        if(!instant)
        {
            _animateFadeCard = RedTween.CreateSet("AnimateFade");

            _animateFadeCard.Track(0).AddSpriteFadeTo(Card, opacity, 0.35f, EaseType.Linear);

            _animateFadeCard.Play();
        }
        else
        {
            Card.color = SetColorAlpha(Card.color, opacity);
        }
    }
    Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
    void StopAnimatingFade()
    {
        if (_animateFadeCard != null)
        {
            _animateFadeCard.Kill();
            _animateFadeCard = null;
        }
    }

    public void RevealLetter()
    {
        StopAnimatingCard();
        // The outside mesh is reparented onto the card, keeping its world pose, and masked by the
        // card texture, so it falls along with the card.
        DrawLayers.OutsideDrawMesh.transform.SetParent(Card.transform, true);

        DrawLayers.OutsideDrawMesh.material.SetTexture("_AlphaTex", LetterCard.texture);
        DrawLayers.OutsideDrawMesh.material.SetFloat("_FadeAmount", 0.3f);
        DrawLayers.OutsideDrawMesh.material.SetFloat("_Softness", 0.01f);

        DrawLayers.EdgeDrawMesh.gameObject.SetActive(true);
        DrawLayers.InsideDrawMesh.gameObject.SetActive(true);

        // Once detached, localPosition equals the world position, so endPos is 1000 world units
        // below the card.
        Card.transform.SetParent(null, true);

        Vector3 endPos = Card.transform.localPosition;
        endPos.y -= 1000;

        // The integer overload of Random.Range returns 20 to 59. MathUtils.RandomChance(50) then
        // picks the sign of the tilt.
        float rotationAmount = Random.Range(20,60);
        Vector3 rotateAmount = new Vector3(0, 0, MathUtils.RandomChance(50) ? -rotationAmount : rotationAmount);

        _animateRevealCard = RedTween.CreateSet("AnimateRevealCard");

        _animateRevealCard.Track(0).AddLocalMoveTo(Card.gameObject, endPos, 1.5f, EaseType.EaseInQuad);
        _animateRevealCard.Track(1).AddLocalRotateTo(Card.gameObject, rotateAmount, 1.5f, EaseType.EaseInQuad);
        _animateRevealCard.Track(2).AddStepFunction( (float val) => {
            // Over 1 second, the edge mesh alpha goes from 1 at val 0 to 0.4 at val 1.
            DrawLayers.EdgeDrawMesh.material.SetColor("_Color", SetColorAlpha(Color.white, 1 - (0.6f * val)));
        }, 1f, EaseType.EaseInQuad);

        _animateRevealCard.Play();
    }
    void StopAnimatingCard()
    {
        if(_animateRevealCard != null)
        {
            _animateRevealCard.Kill();
            _animateRevealCard = null;
        }
    }


    public void Wiggle()
    {
        StopAnimatingWiggle();

        _animateWiggleCard = RedTween.CreateSet("WiggleLetter");

        // The two 0.5 second steps on track 0 tilt the letter to -10 and then +10 degrees, and
        // Loop(-1) repeats the track. The set is stopped by StopAnimatingWiggle, which OnDragged,
        // OnDestroy or a new Wiggle call.
        _animateWiggleCard.Track(0).AddStepFunction( (float val) => {
            AnimateRotation(val, transform, transform.rotation, Quaternion.Euler(0,0,-10));
        }, 0.5f, EaseType.EaseInQuad);
        _animateWiggleCard.Track(0).AddStepFunction( (float val) => {
            AnimateRotation(val, transform, transform.rotation, Quaternion.Euler(0,0,10));
        }, 0.5f, EaseType.EaseInQuad);
        _animateWiggleCard.Track(0).Loop(-1);

        _animateWiggleCard.Play();
    }
    /// <summary>
    /// The start rotation passed in is the live rotation, read again every step, so each step moves
    /// a fraction of the remaining angle. The result is not a fixed interpolation from a fixed
    /// start.
    /// </summary>
    void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation)
    {
        obj.rotation = Quaternion.Slerp(startRotation, targetRotation, val);
    }
    void StopAnimatingWiggle()
    {
        if(_animateWiggleCard != null)
        {
            _animateWiggleCard.Kill();
            _animateWiggleCard = null;
        }
    }
}
