using System.Collections.Generic;
using UnityEngine;
using Red;

/// <summary>
/// Script associated with the card game's Treat Machine, includes handling of different flavors and the animations associated with them.
/// </summary>
public class FlavorDispenser : MonoBehaviour
{

    #region Unity Inspector Exposed Fields
    /// <summary>
    /// The currently displayed FlavorScreen. This will animate in the <seealso cref="NextFlavor"/> that the player selects to be the current one in its place.
    /// </summary>
    public FlavorScreen CurrentFlavor;

    /// <summary>
    /// This is the flavor that the player has selected to animate to and replace the <seealso cref="CurrentFlavor"/>, once the player presses the flavor change buttons.
    /// </summary>
    public FlavorScreen NextFlavor;

    /// <summary>
    /// The (sprite) grid that animates different colors based on our selected flavor.
    /// </summary>
    public SpriteRenderer Grid;

    /// <summary>
    /// The (scrolling) swirl texture that's on the top of the treat machine vat.
    /// </summary>
    public UVScroller TopSwirl;

    /// <summary>
    /// The (scrolling) swirl texture that's on the top of the nozzle on the treat machine.
    /// </summary>
    public UVScroller NozzleSwirl;

    /// <summary>
    /// The top part of the vat full of the selected flavor accent material, that will 'drip' down over the bottom <seealso cref="TankFlavor"/>
    /// </summary>
    public MeshRenderer TankFlavorAccent;

    /// <summary>
    /// The bottom part of the vat full of the selected flavor base material, that will be visible where the top <seealso cref="TankFlavorAccent"/> has faded away from.
    /// </summary>
    public MeshRenderer TankFlavor;

    /// <summary>
    /// This is the top part of the nozzle which leaks out the flavor accent material below, that will 'drip' down over the bottom <seealso cref="NozzleFlavor"/>
    /// </summary>
    public MeshRenderer NozzleFlavorAccent;

    /// <summary>
    /// This is the bottom part of the nozzle which leaks out the flavor base material below visibly, where the top part, <seealso cref="NozzleFlavorAccent"/> fades away
    /// </summary>
    public MeshRenderer NozzleFlavor;

    /// <summary>
    /// This is the 'splat' gameobject, which is the splashing animation when you apply a flavor.
    /// </summary>
    public GameObject Splat;

    /// <summary>
    /// A list of the 'accent' particle systems used to emit particles, we iterate over these and tint the accent material based on the <seealso cref="CurrentFlavor"/>'s accent color.
    /// </summary>
    public List<ParticleSystem> AccentParticles;

    /// <summary>
    /// A list of the 'base' particle systems used to emit particles, we iterate over these and tint the base material based on the <seealso cref="CurrentFlavor"/>'s base color.
    /// </summary>
    public List<ParticleSystem> BasesParticles;

    /// <summary>
    /// A list of the 'shade' particle systems used to emit particles, we iterate over these and tint the shade material based on the <seealso cref="CurrentFlavor"/>'s shade color.
    /// </summary>
    public List<ParticleSystem> ShadeParticles;
    #endregion

    #region Member Variables
    /// <summary>
    /// An array of all of our flavors.
    /// </summary>
    private PetTreatFlavorItem[] _flavors;

    /// <summary>
    /// The index to the current flavor.
    /// </summary>
    private int _current;

    /// <summary>
    /// Whether or not the machine is ready to accept new flavor change input.
    /// </summary>
    private bool _ready = true;
    #endregion

    #region Monobehavior Functions
    private void Start()
    {
        // The splat is only a template; ApplyFlavor clones it and activates the clone, so the
        // original stays hidden.
        Splat.SetActive(false);
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
        // Kills a running flavor-change set so its step and end callbacks never reach renderers on
        // a destroyed machine.
        RedTween.KillTweensWithTag("FlavorChange");
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Initialize our treat machine, loading up the first flavor in the list.
    /// </summary>
    public void Initialize()
    {
        _flavors = Managers.Inventory.GetItemList<PetTreatFlavorItem>(InvType.PetTreatFlavor);
        // An empty flavor list returns before any screen or material is touched, and _ready stays
        // true, so the change buttons would then index into an empty array.
        if (_flavors.Length <= 0)
        {
            Debug.LogError("Error: could not load flavors.");
            return;
        }

        // Always starts on index 0, which matches _current's default, so GetNext and GetPrev step
        // from the shown flavor.
        CurrentFlavor.SetFlavor(_flavors[0]);
        // Resting swirl speeds; they equal the lerp end points of SettleChange and the start
        // points of ChangeGridColor, so a change blends on without a jump.
        TopSwirl.UScrollSpeed = -0.2f;
        TopSwirl.VScrollSpeed = -0.06f;
        NozzleSwirl.UScrollSpeed = -0.1f;
        NozzleSwirl.VScrollSpeed = -0.03f;

        TankFlavor.material.SetColor("_EmisColor", CurrentFlavor.Item.BaseColor);
        TankFlavorAccent.material.SetColor("_Color", CurrentFlavor.Item.AccentColor);
        NozzleFlavor.material.SetColor("_EmisColor", CurrentFlavor.Item.BaseColor);
        NozzleFlavorAccent.material.SetColor("_Color", CurrentFlavor.Item.AccentColor);
        _ready = true;
    }

    /// <summary>
    /// Go to the next flavor in the row of our list of flavors, called by the flavor change 'plus' button.
    /// </summary>
    public void GoToNextFlavor()
    {
        // While a transition runs, further presses are dropped, so _current advances one step per
        // finished animation.
        if (!_ready) { return; }
        // A settle from the previous change may still be running; killing it keeps its fade and
        // scroll steps from fighting the new ChangeGridColor steps.
        RedTween.KillTweensWithTag("FlavorSettle");
        _ready = false;
        // GetNext moves _current now, before the animation, so _current already names the incoming
        // flavor while CurrentFlavor still shows the old one.
        NextFlavor.SetFlavor(_flavors[GetNext()]);
        // The incoming screen starts two units to the right and slides to the centre while the
        // current one leaves two units to the left, both over 0.35 s.
        NextFlavor.transform.localPosition = new Vector3(2, 0, 0);

        var set = RedTween.CreateSet("FlavorChange");
        set.Track(0, true).AddLocalMoveTo(CurrentFlavor.gameObject, new Vector3(-2, 0, 0), 0.35f, EaseType.EaseInOutQuad);
        set.Track(1, true).AddLocalMoveTo(NextFlavor.gameObject, new Vector3(0, 0, 0), 0.35f, EaseType.EaseInOutQuad);
        // The grid blend runs over the same 0.35 s as the slide, so colors finish exactly when the
        // screens settle.
        set.Track(2, true).AddStepFunction(ChangeGridColor, 0.35f, EaseType.Linear);
        set.SetEndAction(FinishTransition);
        set.Play();
        Managers.SoundManager.PlaySound(SoundId.Feeding_FlavorChange);
    }

    /// <summary>
    /// Go to the previous flavor in the row list of our flavors, called by the flavor change 'previous' button.
    /// </summary>
    public void GoToPrevFlavor()
    {
        if (!_ready) { return; }
        RedTween.KillTweensWithTag("FlavorSettle");
        _ready = false;
        NextFlavor.SetFlavor(_flavors[GetPrev()]);
        // Mirror of GoToNextFlavor: the incoming screen enters from the left and the current one
        // exits to the right.
        NextFlavor.transform.localPosition = new Vector3(-2, 0, 0);

        var set = RedTween.CreateSet("FlavorChange");
        set.Track(0, true).AddLocalMoveTo(CurrentFlavor.gameObject, new Vector3(2, 0, 0), 0.35f, EaseType.EaseInOutQuad);
        set.Track(1, true).AddLocalMoveTo(NextFlavor.gameObject, new Vector3(0, 0, 0), 0.35f, EaseType.EaseInOutQuad);
        set.Track(2, true).AddStepFunction(ChangeGridColor, 0.35f, EaseType.Linear);
        set.SetEndAction(FinishTransition);
        set.Play();
        Managers.SoundManager.PlaySound(SoundId.Feeding_FlavorChange);
    }

    /// <summary>
    /// Finish our flavor change transition, swaps the printed colors of the flavor on the machine to the new flavor that was selected.
    /// </summary>
    public void FinishTransition()
    {
        // The two screens swap roles instead of being re-created, so CurrentFlavor and NextFlavor
        // must always be two different screens.
        FlavorScreen temp = CurrentFlavor;
        CurrentFlavor = NextFlavor;
        CurrentFlavor.SetCurrent();
        NextFlavor = temp;
        NextFlavor.Clear();

        // Input reopens before the settle animation; a press during the settle kills it through
        // the FlavorSettle tag.
        _ready = true;

        // Set the final colors outright, since the last eased step of ChangeGridColor may not land
        // exactly at val = 1.
        TankFlavor.material.SetColor("_EmisColor", CurrentFlavor.Item.BaseColor);
        TankFlavorAccent.material.SetColor("_Color", CurrentFlavor.Item.AccentColor);
        NozzleFlavor.material.SetColor("_EmisColor", CurrentFlavor.Item.BaseColor);
        NozzleFlavorAccent.material.SetColor("_Color", CurrentFlavor.Item.AccentColor);

        var set = RedTween.CreateSet("FlavorSettle");
        // Over 1 s the accent fade climbs from 0.25 back to 0.72 and the swirl slows from -0.9 to
        // -0.1, undoing what ChangeGridColor did.
        set.Track(2, true).AddStepFunction(SettleChange, 1f, EaseType.EaseOutQuad);
        set.Play();
    }

    /// <summary>
    /// Settles the flavor inside the machine after we've switched flavors.
    /// </summary>
    /// <param name="val"></param>
    public void SettleChange(float val)
    {
        // Make the accent mostly consumed, which will make it seem like it has run 'down'.
        float accentAmount = Mathf.Lerp(0.25f, 0.72f, val);
        // Example: at val = 0.5 the fade amount is 0.485, halfway between 0.25 and 0.72.
        NozzleFlavorAccent.material.SetFloat("_FadeAmount", accentAmount);
        TankFlavorAccent.material.SetFloat("_FadeAmount", accentAmount);

        // Scroll the swirl so it appears the flavor is running down the machine mix and also leaking out the spout.
        float scrollX = Mathf.Lerp(-0.9f, -0.1f, val);
        float scrollY = Mathf.Lerp(-0.3f, -0.03f, val);
        TopSwirl.UScrollSpeed = scrollX;
        TopSwirl.VScrollSpeed = scrollY;
        NozzleSwirl.UScrollSpeed = scrollX;
        NozzleSwirl.VScrollSpeed = scrollY;
    }

    /// <summary>
    /// The visually printed grid behind the treat machine, it changes colors based on the flavor that's selected.
    /// </summary>
    /// <param name="val"> The value normalized between 0 and 1 where we lerp between the two gradients. </param>
    public void ChangeGridColor(float val)
    {
        // Blend the grid between the two flavors' shades
        Color shade = Color.Lerp(CurrentFlavor.Item.ShadeColor, NextFlavor.Item.ShadeColor, val);
        // Alpha is held at 0.25 whatever the shade's own alpha, so the grid stays faint behind the
        // machine.
        Grid.color = new Color(shade.r, shade.g, shade.b, 0.25f);

        // Reconsume the flavor accent of the machine
        float accentAmount = Mathf.Lerp(0.72f, 0.25f, val);
        // Runs opposite to SettleChange: 0.72 at val = 0 down to 0.25 at val = 1, so the settle
        // starts where this ends.
        NozzleFlavorAccent.material.SetFloat("_FadeAmount", accentAmount);
        TankFlavorAccent.material.SetFloat("_FadeAmount", accentAmount);

        // Needs NextFlavor.Item set, which SetFlavor did just before the set started; a cleared
        // screen has a null Item here.
        var accent = Color.Lerp(CurrentFlavor.Item.AccentColor, NextFlavor.Item.AccentColor, val);
        var flavor = Color.Lerp(CurrentFlavor.Item.BaseColor, NextFlavor.Item.BaseColor, val);
        TankFlavor.material.SetColor("_EmisColor", flavor);
        TankFlavorAccent.material.SetColor("_Color", accent);
        NozzleFlavor.material.SetColor("_EmisColor", flavor);
        NozzleFlavorAccent.material.SetColor("_Color", accent);

        // The swirl speeds up during the change, for example -0.1 to -0.9 on U, and SettleChange
        // eases it back.
        float scrollX = Mathf.Lerp(-0.1f, -0.9f, val);
        float scrollY = Mathf.Lerp(-0.03f, -0.3f, val);
        TopSwirl.UScrollSpeed = scrollX;
        TopSwirl.VScrollSpeed = scrollY;
        NozzleSwirl.UScrollSpeed = scrollX;
        NozzleSwirl.VScrollSpeed = scrollY;
    }

    /// <summary>
    /// Gets the next flavor in the flavor list.
    /// </summary>
    /// <returns></returns>
    public int GetNext()
    {
        // Wraps to 0 after the last index; with three flavors, 2 goes to 0.
        if (_current < _flavors.Length - 1)
        {
            _current++;
        }
        else
        {
            _current = 0;
        }
        return _current;
    }

    /// <summary>
    /// Gets the previous flavor in the flavor list.
    /// </summary>
    /// <returns></returns>
    public int GetPrev()
    {
        // Wraps to the last index from 0; with three flavors, 0 goes to 2.
        if (_current == 0)
        {
            _current = _flavors.Length - 1;
        }
        else
        {
            _current--;
        }
        return _current;
    }


    /// <summary>
    /// Applies the displayed flavor to the treats that have been selected.
    /// </summary>
    public void ApplyFlavor()
    {
        // Each ParticleSystem.main is a struct handle, and setting startColor on the local writes
        // through to the system.
        for (int i = 0; i < AccentParticles.Count; i++)
        {
            var main = AccentParticles[i].main;
            main.startColor = CurrentFlavor.Item.AccentColor;
        }
        for (int i = 0; i < BasesParticles.Count; i++)
        {
            var main = BasesParticles[i].main;
            main.startColor = CurrentFlavor.Item.BaseColor;
        }
        for (int i = 0; i < ShadeParticles.Count; i++)
        {
            var main = ShadeParticles[i].main;
            main.startColor = CurrentFlavor.Item.ShadeColor;
        }
        
        // Parented to the machine but placed at the template's world position, so it splashes
        // where the hidden template sits.
        GameObject splat = Instantiate(Splat, transform);
        splat.transform.position = Splat.transform.position;
        splat.SetActive(true);
        // Each clone is destroyed after 3 s, so repeated presses can overlap several splashes.
        RedTween.Wait(3, delegate { Destroy(splat); });
        Managers.SoundManager.PlaySound(SoundId.Feeding_FlavorSpray);
    }

    /// <summary>
    /// Gets a random flavor from this machine.
    /// </summary>
    /// <returns></returns>
    public PetTreatFlavorItem GetRandomFlavor()
    {
        // Random.Range with int bounds excludes the maximum, so every index from 0 to Length - 1
        // can be picked.
        int id = Random.Range(0, _flavors.Length);
        return _flavors[id];
    }
    #endregion
}
