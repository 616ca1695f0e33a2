/*
 * Animates a hatchery egg through recoloring, idle jumps, tap cracking and hatching, using Red
 * tween sets. ChangeEggColor, Wiggle and ShakeEgg each build a set tagged "EggAnim" and keep it in
 * _eggAnim. Before a new one starts, the running set is ended or killed, so two sets never drive
 * the same transforms at once. TapToCrack counts taps and swaps the crack overlays until the
 * eighth tap calls BreakEgg. BreakEgg shakes and zooms the camera, then asks the current hatchery
 * location to hatch.
 */
using UnityEngine;
using Red;

public class PetEgg : MonoBehaviour
{
    public GameObject EggAnchor;
    public GameObject EggContainer;
    public SpriteRenderer EggSprite;
    public SpriteRenderer EggSpots;
    public SpriteRenderer EggShade;
    public SpriteRenderer Crack0;
    public SpriteRenderer Crack1;
    public SpriteRenderer Crack2;
    public SpriteRenderer Crack3;
    public GameObject Platform;
    public GameObject PoofFX;
    public GameObject CrackFX;
    public CameraShakeUtil Shake;

	/// <summary>
	/// Holds the color last passed to ChangeEggColor. SetColor reads it later in the animation, so
	/// it must be stored before the set is built.
	/// </summary>
	private Color _color;
    /// <summary>
    /// Null when no egg set is running. End actions set it back to null, so later calls can tell
    /// there is nothing to stop.
    /// </summary>
    private RedTween.Set _eggAnim;
    private int _taps;
    /// <summary>
    /// Holds the anchor's world position from the last Wiggle. _anchorSaved stays false until then,
    /// so ResetEgg does not move the anchor before any jump.
    /// </summary>
    private Vector3 _anchorPos;
    private bool _anchorSaved;

    public Color BaseColor { get { return _color; } }
    public bool Hatched { get; private set; }

	/// <summary>
	/// Crack0 keeps its scene state and is shown by FirstCrack. The later overlays start hidden and
	/// appear one at a time from TapToCrack.
	/// </summary>
	void Start ()
    {
        Crack1.gameObject.SetActive(false);
        Crack2.gameObject.SetActive(false);
        Crack3.gameObject.SetActive(false);
        Hatched = false;
	}
	
	void Update ()
    {
		
	}

    /// <summary>
    /// Sets with these tags move this egg's transforms, zoom its camera and time the destruction of
    /// its effects, so they are stopped when the egg is destroyed.
    /// </summary>
    void OnDestroy()
    {
        //Clean up tweens
        RedTween.KillTweensWithTag("EggAnim");
        RedTween.KillTweensWithTag("PoofAnim");
        RedTween.KillTweensWithTag("crack");
        RedTween.KillTweensWithTag("ZoomCam");
    }

    public void FirstCrack()
    {
        Crack0.gameObject.SetActive(true);
    }

    public void ChangeEggColor(Color c)
    {
        _color = c;
        //force end the current animation
        if (_eggAnim != null)
        {
            _eggAnim.ForceEnd();
        }
        //spawn poof
        GameObject newPoof = Instantiate(PoofFX, this.transform);
        newPoof.transform.localPosition = Vector3.zero;
        ParticleSystem part = newPoof.GetComponent<ParticleSystem>();
        var main = part.main;
        main.startColor = c;
        // The poof prefab needs a ParticleSystem on its root and another on its second child. Both
        // are tinted with the new color.
        ParticleSystem part2 = newPoof.transform.GetChild(1).gameObject.GetComponent<ParticleSystem>();
        var main2 = part2.main;
        main2.startColor = c;
        //clean up the poof
        var destroySet = RedTween.CreateSet("PoofAnim");
        // A separate "PoofAnim" set removes the poof after 3 seconds, whatever the egg animation
        // does.
        destroySet.Track().AddWait(3);
        destroySet.SetEndAction(() => { Destroy(newPoof); });
        destroySet.Play();
        //start the particle

        newPoof.SetActive(true);
        //change the egg color
        _eggAnim = RedTween.CreateSet("EggAnim");
        //bounce egg down
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 0.75f, 0.1f, EaseType.EaseInQuad, SetColor);
        // The sprites change color through the SetColor callback on the 0.75 squash above. The egg
        // then overshoots to 1.1 and settles at 0.95 and 1, for 0.45 s in all.
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 1.1f, 0.15f, EaseType.EaseOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 0.95f, 0.1f, EaseType.EaseInOutQuad);
        //get bigger
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one, 0.1f, EaseType.EaseInOutQuad);
        //wiggle
        _eggAnim.Track(1).AddWait(0.15f);
        // The wiggle turns the container's parent, so it combines with the container's scale
        // bounce. It swings to 4, 13 and 9 degrees and ends at 10, the same tilt ResetEgg uses.
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0,0, 4), 0.3f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 13), 0.25f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 9), 0.2f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 10), 0.2f, EaseType.EaseInOutSine);
        
        _eggAnim.SetEndAction(() => 
        {
            FinishColorChange();
        });
        _eggAnim.Play();

		Managers.SoundManager.PlaySound( SoundId.Hatchery_ChangeColor );
    }

    void FinishColorChange ()
    {
        _eggAnim = null;
    }

	/// <summary>
	/// Only the body and the spots are tinted; EggShade keeps its color.
	/// </summary>
	void SetColor()
	{
		EggSprite.color = _color;
		EggSpots.color = _color;
	}

    public void Wiggle()
    {
        //force end the current animation
        if (_eggAnim != null)
        {
            // Killing a set leaves the egg mid-pose. ResetEgg restores the previously saved anchor
            // before it is read again below, so a mid-jump position never becomes the new rest
            // point.
            _eggAnim.Kill();
            ResetEgg();
        }
        _anchorPos = EggAnchor.transform.position;
        _anchorSaved = true;
        _eggAnim = RedTween.CreateSet("EggAnim");
        //squash and stretch
        _eggAnim.Track().AddScaleTo(EggContainer.transform.parent.gameObject, new Vector3(1.15f, 0.8f, 1), 0.2f, EaseType.EaseInQuad);
        _eggAnim.Track().AddScaleTo(EggContainer.transform.parent.gameObject, new Vector3(0.9f, 1.25f, 1), 0.4f, EaseType.EaseInOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer.transform.parent.gameObject, new Vector3(1.25f, 0.7f, 1), 0.3f, EaseType.EaseInOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer.transform.parent.gameObject, new Vector3(1, 1.1f, 1), 0.25f, EaseType.EaseInOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer.transform.parent.gameObject, new Vector3(1, 1, 1), 0.2f, EaseType.EaseInQuad);

        //jump
        _eggAnim.Track(1).AddWait(0.35f);
        // The jump starts at 0.35 s and lifts the anchor 150 world units. It lands back exactly on
        // the saved position at 0.75 s.
        _eggAnim.Track(1).AddMoveTo(EggAnchor, _anchorPos + new Vector3(0, 150, 0), 0.2f, EaseType.EaseInOutQuad);
        _eggAnim.Track(1).AddMoveTo(EggAnchor, _anchorPos, 0.2f, EaseType.EaseInQuad);

        //wiggle
        _eggAnim.Track(2).AddWait(0.65f);
        // The wiggle starts at 0.65 s, just before the landing, and ends at 1.75 s on the 10
        // degree rest tilt.
        _eggAnim.Track(2).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 16), 0.45f, EaseType.EaseInOutSine);
        _eggAnim.Track(2).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 8), 0.35f, EaseType.EaseInOutSine);
        _eggAnim.Track(2).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 11), 0.2f, EaseType.EaseInOutSine);
        _eggAnim.Track(2).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 10), 0.1f, EaseType.EaseInOutSine);

        // On completion the pose is snapped to its rest values, the same state an interrupted
        // Wiggle is reset to.
        _eggAnim.SetEndAction(() =>
        {
            ResetEgg();
            FinishColorChange();
        });
        _eggAnim.Play();
		
		Managers.SoundManager.PlaySound( SoundId.Hatchery_EggJump );
    }

    /// <summary>
    /// Rest pose is unit scale, a 10 degree tilt and the anchor position saved by the last Wiggle.
    /// Called before any Wiggle, the anchor stays where it is.
    /// </summary>
    public void ResetEgg()
    {
        EggContainer.transform.parent.localScale = Vector3.one;
        EggContainer.transform.parent.eulerAngles = new Vector3(0, 0, 10);
        if (_anchorSaved)
        {
            EggAnchor.transform.position = _anchorPos;
        }
    }

    public void TapToCrack(Vector3 pos)
    {
        // Killing and resetting first means rapid taps restart the shake instead of stacking sets.
        // This also happens on the breaking tap.
        if (_eggAnim != null)
        {
            _eggAnim.Kill();
            _eggAnim = null;
            ResetEgg();
        }

        // Tap 1 only shakes. Taps 2–3 show Crack1, 4–5 show Crack2 and 6–7 show Crack3. Tap 8
        // breaks the egg, and later taps are ignored. For example, tap 4 hides Crack1 and shows
        // Crack2.
        _taps++;
        if (_taps > 8) return;
        if (_taps == 8)
        {
            BreakEgg();
        }
        else
        {
            ShakeEgg();
            if (_taps >= 6)
            {
                Crack2.gameObject.SetActive(false);
                Crack3.gameObject.SetActive(true);
            }
            else if (_taps >= 4)
            {
                Crack1.gameObject.SetActive(false);
                Crack2.gameObject.SetActive(true);
            }
            else if (_taps >= 2)
            {
                Crack0.gameObject.SetActive(false);
                Crack1.gameObject.SetActive(true);
            }
        }
    }

    void ShakeEgg()
    {
        //shake
        Shake.Shake();
        //crack particle
        GameObject crack = Instantiate(CrackFX, this.transform);
        // Each tap spawns its own crack effect, which a "crack" set destroys after 2 seconds.
        crack.SetActive(true);
        var destroySet = RedTween.CreateSet("crack");
        destroySet.Track().AddWait(2);
        destroySet.SetEndAction(() => { Destroy(crack); });
        destroySet.Play();
        //egg animation
        _eggAnim = RedTween.CreateSet("EggAnim");
        //jump
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 0.85f, 0.1f, EaseType.EaseInQuad);
        // This bounce is shallower and shorter than the color change: a 0.85 squash and 0.4 s on
        // this track.
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 1.1f, 0.15f, EaseType.EaseOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one * 0.95f, 0.1f, EaseType.EaseInOutQuad);
        _eggAnim.Track().AddScaleTo(EggContainer, Vector3.one, 0.05f, EaseType.EaseInOutQuad);
        //wiggle
        _eggAnim.Track(1).AddWait(0.2f);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 7), 0.25f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 11), 0.2f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 9.5f), 0.15f, EaseType.EaseInOutSine);
        _eggAnim.Track(1).AddRotateTo(EggContainer.transform.parent.gameObject, new Vector3(0, 0, 10), 0.1f, EaseType.EaseInOutSine);
        // Clearing the field here lets the next tap skip the kill once the shake has finished.
        _eggAnim.SetEndAction(() => { _eggAnim = null; });
        _eggAnim.Play();

		Managers.SoundManager.PlaySound( SoundId.Hatchery_EggCrack );
    }

    void BreakEgg()
    {
        Debug.Log("BREAK EGG!!!");
        Managers.OnboardingManager.Stop();

        // Hatched turns true at once, 1.5 s before HatchEgg runs at the end of the zoom.
        Hatched = true;

        // These values are set on the shared shake component for this longer final shake and stay
        // changed afterwards.
        Shake.Durration = 1.5f;
        Shake.Frequency = 2.5f;
        Shake.Shake();
        //crack+explode
		Managers.SoundManager.PlaySound( SoundId.Hatchery_Hatch );

        //camera zooms
        var camSet = RedTween.CreateSet("ZoomCam");
        // ZoomIn gets the step value as its Lerp factor over 1.5 s, the same length as the shake.
        // The hatch runs when the step completes, and nothing hatches if the current location is
        // not a HatcheryLocation.
        camSet.Track().AddStepFunction(ZoomIn, 1.5f, EaseType.Linear, () => {
            //hatch the egg
            HatcheryLocation hatchery = Managers.LocationManager.GetCurrentLocation<HatcheryLocation>();
            if (hatchery != null)
            {
                hatchery.HatchEgg();
            }
        });
        camSet.Play();
    }

    /// <summary>
    /// Maps val 0 to size 600 and val 1 to 450; for example, 0.5 gives 525. It sets the shake
    /// component's camera, so the zoom and the shake act on the same camera.
    /// </summary>
    public void ZoomIn(float val)
    {
        //zoom in from 600 to 450
        float size = Mathf.Lerp(600, 450, val);
        Shake.CameraToShake.orthographicSize = size;
    }

    public void TogglePedestal(bool on)
    {
        Platform.gameObject.SetActive(on);
    }
}
