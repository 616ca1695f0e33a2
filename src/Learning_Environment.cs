/*
 * Animates the learning room's background. Two map transforms scroll right and leapfrog to loop,
 * three vials empty and refill with random colors at random intervals, and the beaker fades from
 * one color to the next in a repeating cycle. Enter starts the vial and beaker cycles after the
 * base Enter. The tween sets carry the tags "vile" and "beaker" so OnDestroy can kill them. The
 * beaker cycle keeps its state in _current and _next.
 */
using System.Collections.Generic;
using UnityEngine;

using Red;
using Spine;

public class Learning_Environment : EnvironmentMap
{
    public SpriteRenderer BeakerSprite;

    public Transform Vile1Trans;
    public Transform Vile2Trans;
    public Transform Vile3Trans;

    // Fluids
    public SpriteRenderer Vile1Fluid;
    public SpriteRenderer Vile2Fluid;
    public SpriteRenderer Vile3Fluid;

    public Transform Map1;
    public Transform Map2;

    public SpineUtil Pet;

    public List<Color> VileColors;
    public List<Color> BeakerColors;

    /// <summary>
    /// _current is the color the beaker fades from and _next the one it fades to; each cycle's end
    /// copies _next into _current.
    /// </summary>
    private Color _current;
    private Color _next;

    /// <summary>
    /// Constructor.
    /// </summary>
    public Learning_Environment()
        : base()
    {
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    public override void Enter(System.Action endAction)
    {
        base.Enter(endAction);

        InitializeViles();
        // The beaker starts from the color the sprite has in the scene.
        _current = BeakerSprite.color;
        RefreshBeaker();
    }

    void Update()
    {
        // Both maps move right at 0.2 units per second.
        float speed = Time.deltaTime * 0.2f;
        Map1.Translate(new Vector3(speed, 0, 0));
        Map2.Translate(new Vector3(speed, 0, 0));

        // When Map2 reaches x 3.3 it takes Map1's place and Map1 goes 3.3 behind it; e.g. with
        // Map1 at 0, Map2 moves to 0 and Map1 to -3.3.
        if (Map2.localPosition.x >= 3.3f)
        {
            Map2.localPosition = Map1.localPosition;
            Map1.localPosition = Map2.localPosition - new Vector3(3.3f, 0, 0);
        }
    }

    private void OnDestroy()
    {
        RedTween.KillTweensWithTag("vile");
        RedTween.KillTweensWithTag("beaker");
    }

    private void InitializeViles()
    {
        // Each vial waits its own 2 to 8 seconds before its first refresh, so the three start out
        // of step.
        float vial1 = Random.Range(2.0f, 8.0f);
        float vial2 = Random.Range(2.0f, 8.0f);
        float vial3 = Random.Range(2.0f, 8.0f);

        Color col1 = VileColors[Random.Range(0, VileColors.Count)];
        Color col2 = VileColors[Random.Range(0, VileColors.Count)];
        Color col3 = VileColors[Random.Range(0, VileColors.Count)];

        Vile1Fluid.color = col1;
        Vile2Fluid.color = col2;
        Vile3Fluid.color = col3;

        RedTween.Set set = RedTween.CreateSet("vile");
        set.Track().AddWait(vial1, () => { RefreshVile(Vile1Trans, Vile1Fluid); });
        set.Track().AddWait(vial2, () => { RefreshVile(Vile2Trans, Vile2Fluid); });
        set.Track().AddWait(vial3, () => { RefreshVile(Vile3Trans, Vile3Fluid); });
        set.Play();
    }

    private void RefreshVile(Transform vt, SpriteRenderer sr)
    {
        RedTween.Set set = RedTween.CreateSet("vile");
        // The first scale's end callback picks the new fluid color, and the end action reschedules
        // this vial after a fresh 3 to 9 second wait, so each vial loops until its tweens are
        // killed.
        set.Track().AddScaleTo(vt.gameObject, new Vector3(1, 0, 1), 1.0f, EaseType.EaseInQuad,
            () =>
            {
                int index = Random.Range(0, VileColors.Count);
                Color col = VileColors[index];
                sr.color = col;
            });

        set.Track().AddScaleTo(vt.gameObject, Vector3.one, 1.0f, EaseType.EaseOutQuad, null);

        float vial = Random.Range(3.0f, 9.0f);

        set.Track().AddWait(vial);
        set.SetEndAction(() => { RefreshVile(vt, sr); });
        set.Play();
    }

    private void RefreshBeaker()
    {
        // The same random wait of 3 to 7 seconds is used both before and after the 2-second fade.
        float beaker = Random.Range(3.0f, 7.0f);
        // The next beaker color comes from the vial palette.
        _next = VileColors[Random.Range(0, VileColors.Count)];

        RedTween.Set set = RedTween.CreateSet("beaker");
        set.Track().AddWait(beaker);
        set.Track().AddStepFunction(StepBeaker, 2.0f, EaseType.Linear);
        set.Track().AddWait(beaker);
        set.SetEndAction(() => { _current = _next; RefreshBeaker(); });
        set.Play();
    }

    /// <summary>
    /// Tween step callback with val from 0 to 1; e.g. 0.5 gives the midpoint of the two colors.
    /// </summary>
    public void StepBeaker(float val)
    {
        Color col = Color.Lerp(_current, _next, val);
        BeakerSprite.color = col;
    }
}
