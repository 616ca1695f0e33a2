/*
 * Manages one sorting box with a row of CrayonCount evenly spaced slots. Setup resets the box and
 * pre-fills random slots with crayons in the box's color, OnAddCrayon puts a dropped crayon into
 * the first free slot, and OnIncorrect flashes and shakes a cross. Animate slides the box in or
 * out, and adds are refused while it moves or once every slot is filled. Crayons are taken from
 * and despawned back to the CrayonSortLocation. SetColor should run before Setup, because AutoFill
 * colors its crayons from CurrentColor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class CrayonSortBox : MonoBehaviour
{
    /// <summary>
    /// Vertical distance Animate moves the box: up from its start position when coming in, down
    /// from that position when going out.
    /// </summary>
    public float AnimateAmount = 0;

    [Header("Settings:")]
    public int CrayonCount = 8;
    public float CrayonAreaWidth = 3.6f;
    public int CrayonSpriteOrder = 8;

    /// <summary>
    /// Range for the fraction of slots AutoFill fills.
    /// </summary>
    public Vector2 AutoFillChance = new Vector2(0.2f, 0.6f);

    public float AnimateTime = 1;
    public EaseType AnimateEase = EaseType.EaseInOutQuad;

    public float CorrectIncorrectTime = 2;
    public float IncorrectXShakeTime = 0.5f;
    public float IncorrectXShakeFrequency = 2;
    public float IncorrectXShakeIntensity = 2;
    public bool IncorrectXShakeX = true;
    public bool IncorrectXShakeY = true;
    public float AnimateCrayonTime = 0.75f;
    public EaseType AnimateCrayonEase = EaseType.EaseInOutQuad;

    [Header("References:")]
    public SpriteRenderer Fill;
    public SpriteRenderer CrayonFill;
    public GameObject Crayons;
    public GameObject Incorrect;
    public GameObject IncorrectX;
    public GameObject Correct;
    public Collider ColliderRef;
    public ParticleSystem CompletedFX;

    [EditorReadOnly]
    public int CurrentColorIndex = -1;

    [EditorReadOnly]
    public Color CurrentColor;

    [EditorReadOnly]
    public bool IsCompleting = false;

    private RedTween.Set _animIncorrectX;
    private Vector3 _incorrectXRestPos;
    private RedTween.Set _animBox;
    /// <summary>
    /// One tween set is added here for each animated crayon drop; KillAnimations kills them all.
    /// </summary>
    private List<RedTween.Set> _animCrayons = new List<RedTween.Set>();
   
    private CrayonSortLocation _location;
    private CrayonSortCrayon[] _crayons;
    /// <summary>
    /// Number of occupied slots; IsFull compares it with CrayonCount.
    /// </summary>
    private int _crayonCount = 0;
    private float _crayonSpacing = 0;
    private bool _animating = false;
    /// <summary>
    /// Local position captured on the first Animate call; Vector3.zero here means it has not been
    /// captured yet.
    /// </summary>
    private Vector3 _startPos;

    public bool IsFull { get { return _crayonCount == CrayonCount; } }
    public bool IsAnimating { get { return _animating; } }

    private void OnDestroy()
    {
        KillAnimations();
    }

    /// <summary>
    /// Stops the cross shake, the box slide and every crayon tween, and is called when the object
    /// is destroyed.
    /// </summary>
    private void KillAnimations()
    {
        if(_animIncorrectX != null)
        {
            _animIncorrectX.Kill();
            _animIncorrectX = null;
        }

        if (_animBox != null)
        {
            _animBox.Kill();
            _animBox = null;
        }

        if(_animCrayons != null && _animCrayons.Count > 0)
        {
            for (int i = 0; i < _animCrayons.Count; i++)
            {
                _animCrayons[i].Kill();
                _animCrayons[i] = null;
            }
            _animCrayons.Clear();
        }
    }

    public void Setup(CrayonSortLocation location)
    {
        _location = location;
        // Slots sit _crayonSpacing apart from x = 0: with the defaults 3.6 / 8 = 0.45, so slot 7
        // is at 3.15.
        _crayonSpacing = CrayonAreaWidth / CrayonCount;

        // Reset runs first so AutoFill works on a fresh, empty slot array.
        Reset();
        AutoFill();
    }

    public void AutoFill()
    {
        // With the defaults, 8 × a random 0.2 to 0.6 gives 1.6 to 4.8, which rounds to 2 to 5
        // slots.
        int amountToFill = Mathf.Clamp(0, Mathf.RoundToInt((CrayonCount * UnityEngine.Random.Range(AutoFillChance.x, AutoFillChance.y))), CrayonCount);
        bool[] filled = new bool[CrayonCount];

        for (int i = 0; i < filled.Length; i++)
        {
            filled[i] = false;
        }

        // Slots are chosen by retrying random indices until an unfilled one turns up, so each
        // chosen slot is distinct.
        bool searching = true;
        int random = UnityEngine.Random.Range(0, filled.Length);

        for (int i = 0; i < amountToFill; i++)
        {
            searching = true;
            while(searching)
            {
                random = UnityEngine.Random.Range(0, filled.Length);
                if(!filled[random])
                {
                    filled[random] = true;
                    searching = false;
                }
            }
        }
         
        for (int i = 0; i < CrayonCount; i++)
        {
            if(filled[i])
            {
                var crayon = _location.SpawnCrayon();
                if (crayon)
                {
                    crayon.SetColor(this.CurrentColor);
                    crayon.OnDropInBox();
                    // Placed without animation, so pre-filled crayons appear in their slots at
                    // once.
                    PutCrayonInBox(crayon, i, false);
                }
            }
        }
    }

    public bool OnAddCrayon(CrayonSortCrayon crayon)
    {
        // Crayons are refused while the box slides in or out or when every slot is taken, and the
        // method then returns false.
        if (!IsFull && !_animating)
        {
            crayon.OnDropInBox();
            Managers.SoundManager.PlaySound(SoundId.CrayonSort_CrayonCorrect);

            // The first empty slot from the left gets the crayon, so gaps left by AutoFill fill
            // before later slots.
            for (int i = 0; i < _crayons.Length; i++)
            {
                if(_crayons[i] == null)
                {
                    PutCrayonInBox(crayon, i);
                    StartCoroutine(ShowFeedback(true));
                    break;
                }
            }

            // With the collider off, no more crayons can be dropped on a full box until Reset or
            // OnAnimatedIn turns it back on.
            if(this.IsFull)
            {
                ColliderRef.enabled = false;
            }

            return true;
        }

        return false;
    }

    private void PutCrayonInBox(CrayonSortCrayon crayon, int index, bool animate = true)
    {
        // The world position is converted to container space before parenting with
        // worldPositionStays false, so the crayon starts from where it was dropped.
        Vector3 localPos = Crayons.transform.InverseTransformPoint(crayon.transform.position);
        crayon.transform.SetParent(Crayons.transform, false);
        crayon.transform.localPosition = localPos;
        crayon.transform.localRotation = Quaternion.identity;
        crayon.transform.localScale = Vector3.one;

        Vector3 pos = new Vector3(_crayonSpacing * index, 0, 0);
        Vector3 aboveBoxPos = pos + new Vector3(0, 1, 0);

        // The crayon rises to one unit above its slot and then drops in, each leg taking half of
        // AnimateCrayonTime; the callback fires at the end of the first leg.
        if(animate)
        {   
            var anim = RedTween.CreateSet("Crayon_" + index);
            anim.Track(0).AddLocalMoveTo(crayon.gameObject, aboveBoxPos, AnimateCrayonTime * 0.5f, AnimateCrayonEase, () =>
            {
                OnAnimateCrayonDone(crayon);
            });
            anim.Track(0).AddLocalMoveTo(crayon.gameObject, pos, AnimateCrayonTime * 0.5f, AnimateCrayonEase);         
            anim.Play();
            _animCrayons.Add(anim);
        }
        else
        {
            crayon.transform.localPosition = pos;
            OnAnimateCrayonDone(crayon);
        }

        // The slot and the count update at once, before any tween finishes, so IsFull and the next
        // OnAddCrayon already see this crayon.
        _crayons[index] = crayon;
        _crayonCount++;
    }

    private void OnAnimateCrayonDone(CrayonSortCrayon crayon)
    {
        crayon.SetSpriteOrder(CrayonSpriteOrder);

        // Any crayon whose callback runs while the box is full starts the completion effect.
        if(IsFull)
        {
            StartCoroutine(ShowCompleteFX());
        }
    }

    public void OnIncorrect()
    {
        StartCoroutine(ShowFeedback(false));
        Managers.SoundManager.PlaySound(SoundId.CrayonSort_CrayonIncorrect);
    }

    private IEnumerator ShowFeedback(bool isCorrect)
    {
        Incorrect.SetActive(!isCorrect);
        Correct.SetActive(isCorrect);

        if (!isCorrect)
            ShakeIncorrectX();

        yield return new WaitForSeconds(CorrectIncorrectTime);

        // A full box keeps its marks showing after the delay.
        if(IsFull == false)
        {
            Incorrect.SetActive(false);
            Correct.SetActive(false);
        }
    }

    private void ShakeIncorrectX()
    {
        // A shake that is already running is killed and the cross snapped back to the rest
        // position, so repeated shakes do not drift; the first shake records that position.
        if (_animIncorrectX != null)
        {
            _animIncorrectX.Kill();
            IncorrectX.transform.localPosition = _incorrectXRestPos;
        }
        else
        {
            _incorrectXRestPos = IncorrectX.transform.localPosition;
        }

        _animIncorrectX = RedTween.CreateSet("Shake");

        // Each step lasts 0.1 / frequency seconds, and index is the number of steps that fill
        // IncorrectXShakeTime: with the defaults 0.1 / 2 = 0.05 s, and ceil(0.5 / 0.05) = 10
        // steps.
        float overallTime = 0.1f / IncorrectXShakeFrequency;
        int index = Mathf.CeilToInt(IncorrectXShakeTime / overallTime);

        Vector3 localPos = IncorrectX.transform.localPosition;
        // pos1 is a random offset of 0.5 to 1 per enabled axis in the positive direction and pos2
        // the same in the negative direction, both scaled by the intensity.
        Vector3 pos1 = new Vector3(IncorrectXShakeX ? UnityEngine.Random.Range(0.5f, 1f) : 0, IncorrectXShakeY ? UnityEngine.Random.Range(0.5f, 1f) : 0, 0) * IncorrectXShakeIntensity;
        Vector3 pos2 = new Vector3(IncorrectXShakeX ? UnityEngine.Random.Range(-0.5f, -1f) : 0, IncorrectXShakeY ? UnityEngine.Random.Range(-0.5f, -1) : 0, 0) * IncorrectXShakeIntensity;

        // Short shakes use fixed patterns: one step split into two halves, two steps, or three
        // steps made of a full swing, a half swing back and a return.
        if (index == 1)
        {
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + (pos1 * 0.5f), overallTime * 0.5f, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos, overallTime * 0.5f, EaseType.Linear);
        }
        else if (index == 2)
        {
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + (pos1 * 0.5f), overallTime, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos, overallTime, EaseType.Linear);
        }
        else if(index == 3)
        {
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + (pos1), overallTime, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + (pos2 * 0.5f), overallTime, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos , overallTime, EaseType.Linear);
        }
        else
        {
            // Longer shakes use index - 3 random steps followed by three settling steps; with the
            // defaults, 7 + 3 = 10 steps of 0.05 s fill the 0.5 s.
            int extraIndex = index - 3;
            for (int i = 0; i < extraIndex; i++)
            {
                Vector3 rand = Vector3.zero;
                // m flips the near end of each random range: with m = -1, even steps draw from
                // -0.5 to 1 instead of 0.5 to 1, so the cross can swing either way.
                int m = UnityEngine.Random.value > 0.5 ? 1 : -1;

                if (i % 2 == 0)
                {
                    rand = new Vector3(IncorrectXShakeX ? UnityEngine.Random.Range(0.5f * m, 1f) : 0, IncorrectXShakeY ? UnityEngine.Random.Range(0.5f * m, 1f) : 0, 0) * IncorrectXShakeIntensity;
                }
                else
                {
                    rand = new Vector3(IncorrectXShakeX ? UnityEngine.Random.Range(-0.5f * m, -1f) : 0, IncorrectXShakeY ? UnityEngine.Random.Range(-0.5f * m, -1) : 0, 0) * IncorrectXShakeIntensity;
                }

                _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + (rand), overallTime, EaseType.Linear);
            }

            // The parity of extraIndex decides which half swing comes first.
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + ((extraIndex % 2 == 0 ? pos1 : pos2) * 0.5f), overallTime, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos + ((extraIndex % 2 == 0 ? pos2 : pos1) * 0.5f), overallTime, EaseType.Linear);
            _animIncorrectX.Track(0).AddLocalMoveTo(IncorrectX, localPos, overallTime, EaseType.Linear);
        }

        _animIncorrectX.Play();
    }

    public void Animate(bool animateIn, float delay = 0)
    {
        _animating = true;

        if (_animBox != null)
        {
            _animBox.Kill();
            _animBox = null;
        }

        // The rest position is stored on the first call; a box that really sits at the origin is
        // captured again on each call.
        if(_startPos == Vector3.zero)
            _startPos = base.transform.localPosition;

        Vector3 accumPos = _startPos;

        if (animateIn)
        {
            // Coming in always starts from the rest position and ends AnimateAmount above it;
            // going out moves from wherever the box is to AnimateAmount below the rest position.
            base.transform.localPosition = _startPos;
            accumPos.y += AnimateAmount;
            // The collider comes back on only when this tween finishes, in OnAnimatedIn.
            _animBox = RedTween.LocalMoveTo(this.gameObject, accumPos, AnimateTime, AnimateEase, OnAnimatedIn, delay);
        }
        else
        {
            accumPos.y -= AnimateAmount;
            _animBox = RedTween.LocalMoveTo(this.gameObject, accumPos, AnimateTime, AnimateEase, OnAnimatedOut, delay);
        }
    }

    private void OnAnimatedIn()
    {
        _animating = false;
        ColliderRef.enabled = true;
    }

    private void OnAnimatedOut()
    {
        _animating = false;
    }

    public void Reset()
    {
        IsCompleting = false;
        Incorrect.SetActive(false);
        Correct.SetActive(false);
        // Despawns every slotted crayon back to the location and allocates a fresh, empty slot
        // array.
        RemoveAllCrayons();

        // Turned back on because a box that was full has it disabled.
        ColliderRef.enabled = true;

        CompletedFX.gameObject.SetActive(false);
    }

    private void RemoveAllCrayons()
    {
        if (_crayons != null && _crayons.Length > 0)
        {
            for (int i = 0; i < _crayons.Length; i++)
            {
                if (_crayons[i])
                    _location.DespawnCrayon(_crayons[i]);
            }
        }

        // The new array is sized by the current CrayonCount, so every slot starts null and the
        // count restarts at 0.
        _crayons = new CrayonSortCrayon[CrayonCount];
        _crayonCount = 0;
    }

    public void SetColor(Color color)
    {
        // The same color goes to the box sprite, the crayon sprite and CurrentColor, which
        // AutoFill and the belt's box-color spawns read.
        this.Fill.color = this.CrayonFill.color = color;
        this.CurrentColor = color;
    }

    private IEnumerator ShowCompleteFX()
    {
        CompletedFX.gameObject.SetActive(true);
        // The completion particles stay on for a fixed 5 seconds, whatever the other settings are.
        yield return new WaitForSeconds(5f);
        CompletedFX.gameObject.SetActive(false);
    }
}
