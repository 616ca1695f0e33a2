/*
 * Animates a pooled swirl effect. While it plays, a RedTween step function feeds values into
 * UpdateSwirl, which maps each one through curves onto UV scroll speeds, a shader fade amount and
 * the forces on a shared bubble particle system. When the tween ends or the effect despawns,
 * StopAnimating kills it and zeroes the bubble forces. SetColor tints every setting's mesh.
 */
using Red;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Each Vector2 is a from–to range: x applies at curve value 0 and y at curve value 1.
/// </summary>
[Serializable]
public class MoldMakerTankSwirlSetting
{
    public Vector2 UScrollSpeed;
    public Vector2 VScrollSpeed;
    public Vector2 FadeAmount;
    public string ColorShaderProp = "_Color";
    public string FadeShaderProp = "_FadeAmount";
    public AnimationCurve ScrollerCurve;
    public UVScroller Scroller;
    public MeshRenderer Mesh;
}

public class MoldMakerTankSwirlsFX : SimpleEffect
{
    [Header("Settings:")]
    public EaseType AnimateEase;
    public MoldMakerTankSwirlSetting[] Settings;
    public AnimationCurve TankBubblesCurve;
    [HideInInspector]
    public ParticleSystem TankBubblesFX;
    /// <summary>
    /// With the default range, force x runs from 0 to −50 as TankBubblesCurve goes from 0 to 1.
    /// </summary>
    public Vector2 TankBubblesXForce = new Vector2(0f, -50f);
    public Vector2 TankBubblesYForce = new Vector2(0f, -1f);
    public float ColorShiftAmount = 0.2f;

    RedTween.Set _animateSwirl;
    float _percent = 0f;
    
    /// <summary>
    /// UpdateSwirl(0) first applies the start values. StopAnimating then kills any previous tween
    /// and zeroes the bubble forces until the new tween's first step. StepFunction gets
    /// UpdateSwirl, EffectTime and AnimateEase, with OnAnimateSwirlDone as its completion callback.
    /// </summary>
    protected override IEnumerator PlayEffect()
    {
        UpdateSwirl(0f);
        StopAnimating();

        _animateSwirl = RedTween.StepFunction(UpdateSwirl, EffectTime, AnimateEase, OnAnimateSwirlDone);

        return base.PlayEffect();
    }

    public override void Despawn()
    {
        StopAnimating();

        base.Despawn();
    }

    public void SetColor(Color color)
    {
        // Applies the same brightness nudge as the tank, but by ColorShiftAmount. At 0.2 the
        // factor is 1.2 for colors that match black and 0.8 for the rest.
        if (ColorUtils.CompareColors(color, Color.black, false))
            color = ColorUtils.ShiftColor(color, 1f + ColorShiftAmount);
        else
            color = ColorUtils.ShiftColor(color, 1f - ColorShiftAmount);

        for (int i = 0; i < Settings.Length; i++)
        {
            Settings[i].Mesh.material.SetColor(Settings[i].ColorShaderProp, color);
        }
    }
    
    void UpdateSwirl(float val)
    {
        MoldMakerTankSwirlSetting setting;
        for (int i = 0; i < Settings.Length; i++)
        {
            setting = Settings[i];
            if (setting.Scroller)
            {
                // For example, UScrollSpeed (0, 2) with a curve value of 0.5 gives 0 + 2 × 0.5 =
                // 1.
                setting.Scroller.UScrollSpeed = setting.UScrollSpeed.x + (setting.UScrollSpeed.y - setting.UScrollSpeed.x) * setting.ScrollerCurve.Evaluate(val);
                setting.Scroller.VScrollSpeed = setting.VScrollSpeed.x + (setting.VScrollSpeed.y - setting.VScrollSpeed.x) * setting.ScrollerCurve.Evaluate(val);
            }

            if (setting.Mesh)
            {
                setting.Mesh.material.SetFloat(setting.FadeShaderProp, setting.FadeAmount.x + (setting.FadeAmount.y - setting.FadeAmount.x) * setting.ScrollerCurve.Evaluate(val));
            }
        }

        //update tank bubbles speed
        if (TankBubblesFX)
        {
            // The module is a struct handle whose setters write straight to the particle system,
            // so it needs no assigning back.
            ParticleSystem.ForceOverLifetimeModule fm = TankBubblesFX.forceOverLifetime;
            fm.x = TankBubblesXForce.x + (TankBubblesXForce.y - TankBubblesXForce.x) * TankBubblesCurve.Evaluate(val);
            fm.y = TankBubblesYForce.x + (TankBubblesYForce.y - TankBubblesYForce.x) * TankBubblesCurve.Evaluate(val);
        }

        _percent = val;
    }
        
    /// <summary>
    /// When the tween finishes, the bubble forces return to zero through StopAnimating.
    /// </summary>
    void OnAnimateSwirlDone()
    {
        _percent = 0f;
        StopAnimating();
    }

    void StopAnimating()
    {
        if (_animateSwirl != null)
        {
            _animateSwirl.Kill();
            _animateSwirl = null;
        }

        //reset tank bubbles fx
        if (TankBubblesFX)
        {
            ParticleSystem.ForceOverLifetimeModule fm = TankBubblesFX.forceOverLifetime;
            fm.x = 0f;
            fm.y = 0f;
        }
    }
}
