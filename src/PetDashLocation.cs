using UnityEngine;

// DESCRIPTION: A Dash game for a single playable pet.
// For now, gameplay is abstracted as a simple state machine in a separate API class.
//
public class PetDashLocation : LocationController
{
    [SerializeField] DashPlayer _dashPlayer;
    public DashGame DashGameRef;
    string _petId;

    // On first Initialize, subscribe to events and do other new-object chores here.
    // This calls InitializeAsync, which calls InitComplete once everything is ready.
    //
    protected override void Initialize()
    {
        _saveState.GetString(DEST, "PetId", ref _petId);

        StartCoroutine(InitializeAsync());
    }

    // This is called by Initialize, as a Coroutine.
    //
    protected override System.Collections.IEnumerator InitializeAsync()
    {
        // This queues up background asset-loading, and completes immediately.
        CoroutineJoin join = new CoroutineJoin(this);
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        yield return join.WaitForAll();

        // Early out/"Fail Fast" model is: if we DirectBooted to this scene, auto get us one main pet.
        if (string.IsNullOrEmpty(_petId))
        {
            try {
                PetDefinition petDef = Managers.PetBuilder.GetRandomUserPet();
                if (petDef != null)
                    _petId = petDef.Id;
            }
            catch {
                Debug.LogWarning("Error trying to get random user pet.");
            }
        }

        InstantiatePet(_petId);

        // In the Editor ONLY, so Randomize can have any pet, download and unpack pet sounds;
        if (Application.isEditor)
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/arcade"));
        
        // Once everything is ready, raise this event.
        InitComplete(true);
        yield return null;
    }

    // Load the user's set of equipped pet part iconViews.
    private void InstantiatePet(string petId)
    {
        PetDefinition definition = Managers.PetBuilder.GetUserPet(petId);
        if (definition == null || _dashPlayer == null)
            return;

        // We swap the Animator for the dash controller for the pet's normal behavior graph.
        Animator dashAnimator = _dashPlayer.GetComponentInChildren<Animator>(true);

        // Now build new pet, sans-animations.
        GameObject newPetInstance = Managers.PetBuilder.InstantiatePet(definition, this.transform);
        // Built under this transform, then reparented without keeping world position, so it takes
        // the player's local placement.
        if (newPetInstance != null)
            newPetInstance.transform.SetParent(_dashPlayer.transform, false);

        // If success, swap animator for game animator within the Normal Pet.
        if (newPetInstance != null && dashAnimator != null)
        {
            // Modify Character component.
            Character character = newPetInstance.GetComponent<Character>();
            // The Character is disabled so its normal behaviour does not drive the swapped
            // animator.
            if (character != null)
                character.enabled = false;

            // Modify Animator component.
            Animator petAnimator = newPetInstance.GetComponentInChildren<Animator>(true);
            // The pet's animator takes the dash controller and becomes the player's animator. The
            // original dash model is hidden.
            petAnimator.runtimeAnimatorController = dashAnimator.runtimeAnimatorController;
            _dashPlayer.SetAnimator(petAnimator);
            dashAnimator.gameObject.SetActive(false);
        }
    }

    // On Enter, usually simple sets "active = true" on some top-level gameObject.
    //
    protected override void Enter()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<PetDash_Ctrl>("PetDashDialog", "Standard", onComplete: OnDialogLoaded));

        StartCoroutine(DelayPlaySound(0.5f, SoundId.PetDash_Intro));

        Entered(true);
    }

    // On Exit, hide your game objects here. Create a coroutine to block leaving your location,
    // until you've called Managers.AssetPoolManager.Clear() and anything else you need to do.:
    //
    protected override void Exit(bool back)
    {
        Managers.DialogManager.Remove("PetDashDialog", null);
        // Stops every sound, including the delayed intro, when leaving.
        Managers.SoundManager.StopAllSounds();

        Exited(true);
    }

    // The application must leave this scene before you set this value.
    // This controls the "Back Button" button.
    //
    public override string Parent { get { return "ArcadeMap"; } }

    System.Collections.IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    private void OnDialogLoaded(PetDash_Ctrl dialog)
    {
        DashGameRef.OnLocationReady(dialog);
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
