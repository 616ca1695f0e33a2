/*
 * A selectable spray can in the UI. SetColor tints every fill image and switches it between its
 * default and rainbow sprite. OnClick only raises OnSelect while the can is unselected. Select and
 * Deselect flip IsSelected and play one tween set: selecting lifts and tilts the bottle and lifts,
 * spins and fades out the cap, and deselecting returns them to the positions recorded in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using Red;

public class LettersSprayBottle : MonoBehaviour
{
    public delegate void LettersSprayBottleSelectDelegate(LettersSprayBottle bottle);

    public GameObject BottleGrp;
    public Image CapFill;
    public Image CapShading;
    public Image[] Fills;
    /// <summary>
    /// DefaultFills and RainbowFills are indexed in parallel with Fills, so each must be at least
    /// as long as Fills.
    /// </summary>
    public Sprite[] DefaultFills;
    public Sprite[] RainbowFills;

    [EditorReadOnly]
    public Color SprayColor;
    [EditorReadOnly]
    public bool IsRainbow;
    [EditorReadOnly]
    public bool IsSelected;

    public event LettersSprayBottleSelectDelegate OnSelect;

    RedTween.Set _animateBottle;

    public float BottleAnimateYAmount = 40;
    public float BottleAnimateRotateAmount = 10;
    public float BottleAnimateTime = 0.5f;
    public EaseType BottleAnimateEase = EaseType.EaseInOutBack;

    public float CapAnimateYAmount = 75;
    public float CapAnimateRotateAmount = 30;
    public float CapAnimateTime = 1f;
    public EaseType CapAnimateEase = EaseType.EaseInOutBack;

    Vector3 _bottleStartPos = Vector3.zero;
    Vector3 _capStartPos = Vector3.zero;
    List<Graphic> _capFades = new List<Graphic>();

    void Awake()
    {
        // The rest positions are captured before any tween moves the bottle or cap, and
        // deselecting moves back to them.
        _bottleStartPos = BottleGrp.transform.localPosition;
        _capStartPos = CapFill.transform.localPosition;

        // The cap fill and its shading fade together as one group.
        _capFades.Add(CapFill);
        _capFades.Add(CapShading);
    }

    void OnDestroy()
    {
        StopAnimatingBottle();
    }

    public void SetColor(Color color, bool isRainbow = false)
    {
        SprayColor = color;
        IsRainbow = isRainbow;

        for (int i = 0; i < Fills.Length; i++)
        {
            if(Fills[i])
            {
                Fills[i].color = color;
                Fills[i].sprite = isRainbow == false ? DefaultFills[i] : RainbowFills[i];
            }
        }
    }

    /// <summary>
    /// This only raises OnSelect and does not change IsSelected; the listener must call Select.
    /// </summary>
    public void OnClick()
    {
        if(!IsSelected)
        {
            if(OnSelect != null)
            {
                OnSelect(this);
            }
        }
    }

    public void Select()
    {
        if(!IsSelected)
        {
            IsSelected = true;
            AnimateSelected(IsSelected);
        }
    }
    public void Deselect()
    {
        if(IsSelected)
        {
            IsSelected = false;
            AnimateSelected(IsSelected);
        }
    }

    void AnimateSelected(bool selected)
    {
        // Killing the running set lets a reversal midway start from the current pose.
        StopAnimatingBottle();

        _animateBottle = RedTween.CreateSet("AnimateBottle");

        if(selected)
        {
            // The same random sign is used for the bottle and the cap, so they tilt the same way.
            bool posRotate = MathUtils.RandomChance(50);

            // Bottle
            Vector3 bottleTargetPos = _bottleStartPos;
            bottleTargetPos.y += BottleAnimateYAmount;
            _animateBottle.Track(0).AddLocalMoveTo(BottleGrp, bottleTargetPos, BottleAnimateTime, BottleAnimateEase);

            float bottleRotation = posRotate ? -BottleAnimateRotateAmount : BottleAnimateRotateAmount;
            _animateBottle.Track(1).AddStepFunction( (float val) => {
                // This sets the world rotation, slerping from the live rotation every step toward
                // a fixed Z tilt.
                AnimateRotation(val, BottleGrp.transform, BottleGrp.transform.rotation, Quaternion.Euler(0, 0, bottleRotation));
            }, BottleAnimateTime, BottleAnimateEase);

            // Cap
            Vector3 capTargetPos = _capStartPos;
            capTargetPos.y += CapAnimateYAmount;
            _animateBottle.Track(2).AddLocalMoveTo(CapFill.gameObject, capTargetPos, CapAnimateTime, CapAnimateEase);

            float capRotation = posRotate ? -CapAnimateRotateAmount : CapAnimateRotateAmount;
            _animateBottle.Track(3).AddStepFunction( (float val) => {
                AnimateRotation(val, CapFill.transform, CapFill.transform.rotation, Quaternion.Euler(0, 0, capRotation));
            }, CapAnimateTime, CapAnimateEase);

            // The cap graphics fade to zero alpha while the cap lifts off; deselecting fades them
            // back to 1.
            _animateBottle.Track(4).AddUIFadeTo(_capFades, 0, CapAnimateTime, CapAnimateEase);

            _animateBottle.Play();

            Managers.SoundManager.PlaySound(SoundId.Letters_Spray_CanSelect, null, Vector3.zero);
        }
        else
        {
            // Bottle
            _animateBottle.Track(0).AddLocalMoveTo(BottleGrp, _bottleStartPos, BottleAnimateTime, BottleAnimateEase);
            _animateBottle.Track(1).AddStepFunction( (float val) => {
                AnimateRotation(val, BottleGrp.transform, BottleGrp.transform.rotation, Quaternion.identity);
            }, BottleAnimateTime, BottleAnimateEase);

            // Cap
            _animateBottle.Track(2).AddLocalMoveTo(CapFill.gameObject, _capStartPos, CapAnimateTime, CapAnimateEase);
            _animateBottle.Track(3).AddStepFunction( (float val) => {
                AnimateRotation(val, CapFill.transform, CapFill.transform.rotation, Quaternion.identity);
            }, CapAnimateTime, CapAnimateEase);
            _animateBottle.Track(4).AddUIFadeTo(_capFades, 1, CapAnimateTime, CapAnimateEase);

            _animateBottle.Play();
        }
    }

    void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation)
    {
        obj.rotation = Quaternion.Slerp(startRotation, targetRotation, val);
    }
    void StopAnimatingBottle()
    {
        if(_animateBottle != null)
        {
            _animateBottle.Kill();
            _animateBottle = null;
        }
    }
}
