/*
 * Runs the pet dress-up scene: it loads pet parts, accessory UI and sticker inventories, spawns
 * the chosen pet, and lets the player put accessories on by dropping or selecting costume UI
 * items. Worn pieces come off when dragged away. _wearing maps each accessory type slot to the id
 * worn there (empty when free) and _accessories maps ids to their UI modules; WearAccessory and
 * RemoveAccessory keep both in step with the PetBase and play effects. Enter subscribes to costume
 * signals and the input drag listener, Exit saves accessories and removes them, and Terminate
 * first captures a portrait PNG. A two-step onboarding, add then remove, is chained through
 * StartOnboardingDelayPrompt and StopOnboardingPrompt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Red;
using UnityEngine;

public class PetDressUpLocation : LocationController, InputInterfaces.IDragListener
{
    /// <summary>
    /// Steps are passed by name (ToString) to OnboardingManager, so renaming a member changes the
    /// step key it checks and completes.
    /// </summary>
    private enum PetDressUpOnboardingStep
    {
        AddAccessory,
        RemoveAccessory
    }

    /// <summary>
    /// When running in the editor, this forces both onboarding prompts to start even if
    /// OnboardingManager.CheckStep says the step isn't due.
    /// </summary>
    [Header("Editor:")]
    public bool EditorTestOnboarding;

    [Header("Settings:")]
    public Camera Cam;

    public Sprite BeachExterior;
    public Sprite JungleExterior;
    public Sprite CaveExterior;
    public Transform PetTarget;
    public GameObject WearEffect;
    public GameObject RemoveEffect;
    public SpriteRenderer FakeDragIcon;
    public SpriteRenderer HabitatWindow;
    public SpriteRenderer HabitatBackground;

    private string _petId;
    private string _returnScene;
    /// <summary>
    /// Set in InstantiatePet and left null when no pet could be made, which SnapScreenshot and
    /// PlayWearAnimation check.
    /// </summary>
    private Character _pet;
    private PetBase _petBase;
    /// <summary>
    /// Costume UI modules keyed by accessory id; unregistering leaves the key with a null value, so
    /// every lookup checks both ContainsKey and non-null.
    /// </summary>
    private Dictionary<string, CostumeModule> _accessories = new Dictionary<string, CostumeModule>();
    /// <summary>
    /// Accessory id filling each type slot; an empty string means the slot is free, and
    /// IsWearingAccessory adds such empty entries for types it hasn't seen.
    /// </summary>
    private Dictionary<AccessoryType, string> _wearing = new Dictionary<AccessoryType, string>();

    private int _accessoryDragLayer;
    /// <summary>
    /// OnDragUpdate and OnDragEnd only act on a drag-off while this holds something other than
    /// NONE; OnDragEnd resets it to NONE.
    /// </summary>
    private AccessoryType _dragOffAccessoryType;
    private string _dragOffAccessoryId;
    private float _dragOffDist = 40f; // fallback drag distance, of which gets overwritten in InitializeAsync
    private Vector3 _dragOffStart;

    /// <summary>
    /// Running delayed prompt coroutines, kept so StopOnboardingPrompt can stop them; the _played
    /// flags mark a step completed in this session.
    /// </summary>
    private IEnumerator _promptAddAccessory;
    private bool _playedAddAccessory;
    private IEnumerator _promptRemoveAccessory;
    private bool _playedRemoveAccessory;
    /// <summary>
    /// Set once a costume goes on by drop, select or drag back; the add onboarding step can only
    /// complete after that.
    /// </summary>
    private bool _addedCostume;

    protected override void Initialize()
    {
        // The pet id and return scene come from the save state's DEST data; _returnScene falls
        // back to HabitatBeach and also decides Parent and the background sprite.
        _saveState.GetString(DEST, "PetId", ref _petId);
        _saveState.GetString(DEST, "ReturnLocation", ref _returnScene);

        // Kept hidden during play; only SnapScreenshot turns it on for the portrait.
        HabitatBackground.gameObject.SetActive(false);

        if (string.IsNullOrEmpty(_returnScene))
        {
            _returnScene = "HabitatBeach";
        }

        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        Debug.Log("Selected Pet is: " + _petId);

        float preTime = Time.time;
        Debug.Log("==>* PetDressUpLocation: START  " + Time.time);
        // The four loads run side by side and WaitForAll resumes only when all have finished, so
        // the pet is built after its parts and accessories are loaded.
        CoroutineJoin join = new CoroutineJoin(this);
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.AccessoryUI));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.Sticker));
        join.StartSubtask(Managers.PetBuilder.PreLoadAccessoriesCoroutine(null));
        yield return join.WaitForAll();

        Debug.Log("==>* PetDressUpLocation: END  Time: " + Time.time + "  Delta: " + (Time.time - preTime));

        //drag and drop stuff
        _accessoryDragLayer = LayerMask.NameToLayer("AccessoryDrag");
        // Drag-off threshold is 10% of the screen width in pixels, e.g. a 1080 px wide screen
        // gives 108 px, compared against screen-space drag positions in OnDragUpdate.
        _dragOffDist = Screen.width * 0.1f;

        InstantiatePet(_petId);

        if (Application.isEditor == true)
        {
            yield return Managers.SoundManager.LoadAudioBundle("audio/pets");
        }

        // show done
        InitComplete(true);
    }

    private void InstantiatePet(string petId)
    {
        // Falls back to a random user pet when the id isn't found; with neither, no pet is made
        // and _pet and _petBase stay null.
        PetDefinition pet = Managers.PetBuilder.GetUserPet(petId);

        if (pet == null)
            pet = Managers.PetBuilder.GetRandomUserPet();

        if (pet == null)
        {
            Managers.PetBuilder.GetRandomUserPet();
            return;
        }

        //pet stuff
        GameObject petGO = Managers.PetBuilder.InstantiatePet(pet, PetTarget, null);
        if (petGO != null)
        {
            _pet = petGO.GetComponent<Character>();
            if (_pet == null)
                Debug.LogErrorFormat("No Character found for petId = {0}!", petId);

            _petBase = petGO.GetComponent<PetBase>();
            if (_petBase != null)
            {
                // Seeds _wearing from the accessories the pet already has, and marks any UI module
                // already registered for that id as worn so the menu matches the pet.
                List<PetAccessory> outList = new List<PetAccessory>();
                _petBase.GetAccessories(outList);
                foreach (var pa in outList)
                {
                    _wearing[pa.AccessoryType] = pa.AccessoryId;

                    if (_accessories.ContainsKey(pa.AccessoryId) == true && _accessories[pa.AccessoryId] != null)
                    {
                        _accessories[pa.AccessoryId].Wear(true);
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("No PetBase found for petId = {0}!", petId);
            }
        }
    }




    protected override void Enter()
    {
        // The dialog is shown by this name; Terminate removes the same name.
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("PetCostumeDialog", "Standard", null, null, null));

        // These subscriptions are undone in Exit with the same method groups, so the removals find
        // them.
        Signal.AddListener<Vector2, CostumeModule>(SignalType.CostumeDrop, HandleAccessoryUIDrop, true);
        Signal.AddListener<CostumeModule>(SignalType.CostumeSelect, HandleAccesssoryUISelect, true);
        Signal.AddListener<CostumeModule>(SignalType.CostumeDragStart, OnDragCostume, true);

        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);


        // trigger onboarding if not done already
        StartOnboardingDelayPrompt(10, PetDressUpOnboardingStep.AddAccessory);
        // The intro sound plays after 1 second, well before the 10 second onboarding delay
        // elapses.
        StartCoroutine(DelayPlaySound(1, SoundId.DressUp_Intro));


        HabitatWindow.sprite = GetBackground();

        Entered(true);
    }

    private IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);

        Managers.SoundManager.PlaySound(sfx);
    }

    protected override void Exit(bool back)
    {
        // Accessories are saved from the PetBase before leaving, and the pet id is passed on as
        // FocusPet destination data.
        SaveAccessories();
        Managers.LocationManager.SetDestinationData("FocusPet", _petId);
        
        Signal.RemoveListener<Vector2, CostumeModule>(SignalType.CostumeDrop, HandleAccessoryUIDrop);
        Signal.RemoveListener<CostumeModule>(SignalType.CostumeSelect, HandleAccesssoryUISelect);
        Signal.RemoveListener<CostumeModule>(SignalType.CostumeDragStart, OnDragCostume);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);

        Exited(true);
    }

    public override void Terminate()
    {
        // The portrait is captured first; the dialog is removed and base termination runs only in
        // its completion callback, so the scene stays alive while SnapScreenshot runs.
        StartCoroutine(SnapScreenshot(() => {
            Managers.DialogManager.Remove("PetCostumeDialog", null);
            base.Terminate();
       
        }));
    }

    public override string Parent
    {
        get
        {
            return _returnScene;
        }
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Only HabitatJungle maps to the jungle sprite; any other return scene, including the
    /// HabitatBeach default, gets the beach sprite.
    /// </summary>
    private Sprite GetBackground()
    {
        if (_returnScene == "HabitatBeach")
        {
            return BeachExterior;
        }
        else if (_returnScene == "HabitatJungle")
        {
            return JungleExterior;
        }

        return BeachExterior;
    }

    public IEnumerator SnapScreenshot(System.Action onComplete)
    {
        // Skips straight to onComplete when no pet is loaded. Otherwise it shows the habitat
        // background, reframes the camera, snaps the pet to the Happy state with a zero-length
        // crossfade and waits 0.01 seconds so the pose applies before rendering.
        if (string.IsNullOrEmpty(_petId) == true || _pet == null)
        {
            onComplete?.Invoke();
            yield break;
        }

        HabitatBackground.gameObject.SetActive(true);
        HabitatBackground.sprite = GetBackground();

        Cam.fieldOfView = 32;
        Cam.transform.localPosition = new Vector3(0, -0.25f, -14);

        _pet.AnimationController.GetAnimator().CrossFade("Base Layer.Actions.Happy", 0, 0);
        
        yield return new WaitForSeconds(0.01f);
        
        // The PNG is named after the pet id under the PetPortraits folder of Data.PDP_PATH,
        // captured at 960x720.
        string outputPath = Path.Combine(Data.PDP_PATH, "PetPortraits/" + _petId + ".png");

        Cam.Render();
        ImageCapturer.CapturePNG(Cam, 960, 720, outputPath);

        Debug.Log("Captured  Pet Image: " + _petId);
        // One frame passes after the capture before onComplete runs.
        yield return null;

        onComplete?.Invoke();
    }

    public void HandleAccessoryUIDrop(Vector2 pos, CostumeModule accessory)
    {
        Debug.Log("Dropped Costume: " + accessory.Data.Id + " at " +pos.ToString());

        // Raycasts from the drop point up to 50 units against layer 16; a hit puts the costume on
        // and tells the UI module to return instantly, a miss leaves InstantReturnOnRelease false.
        Ray ray = Cam.ScreenPointToRay(pos);
        int mask = (1 << 16); //just use the Interaction layer for this

        if (Physics.Raycast(ray, out RaycastHit hit, 50, mask))
        {
            accessory.InstantReturnOnRelease = true;
            WearAccessory(accessory.Data.Id, accessory.Data.Type);
            _addedCostume = true;
        }
        else
        {
            accessory.InstantReturnOnRelease = false;
        }

        // The add step only completes here if a costume has been added, because
        // StopOnboardingPrompt checks _addedCostume.
        StopOnboardingPrompt(PetDressUpOnboardingStep.AddAccessory);
    }

    public void HandleAccesssoryUISelect(CostumeModule accessory)
    {
        Debug.Log("Selected Costume: " + accessory.Data.Id);

        // Selecting toggles: if this id already fills its type slot it is taken off with effects,
        // otherwise it is put on.
        if (IsWearingAccessory(accessory.Data.Id, accessory.Data.Type) == true)
        {
            RemoveAccessory(accessory.Data.Type, true);
        }
        else
        {
            WearAccessory(accessory.Data.Id, accessory.Data.Type);
            _addedCostume = true;
        }

        StopOnboardingPrompt(PetDressUpOnboardingStep.AddAccessory);
    }

    public void OnDragCostume(CostumeModule accessory)
    {
        // Starting a drag from the menu only affects onboarding: it completes the add step if a
        // costume was already added, and always calls OnboardingManager.Stop.
        StopOnboardingPrompt(PetDressUpOnboardingStep.AddAccessory);
    }


    public void HandleSelectPetAccessory(AccessoryItem item)
    {
        // Only an accessory whose id fills its type slot is removed, after which the remove
        // onboarding step completes.
        if (IsWearingAccessory(item.Id, item.Type) == false)
            return;

        RemoveAccessory(item.Id, true);
        
        StopOnboardingPrompt(PetDressUpOnboardingStep.RemoveAccessory);
    }

    public void RegisterAccessoryUI(CostumeModule mod)
    {
        // A second registration for the same id replaces the earlier module.
        if (_accessories.ContainsKey(mod.Data.Id) == true)
        {
            _accessories[mod.Data.Id] = mod;
        }
        else
        {
            _accessories.Add(mod.Data.Id, mod);
        }
    }

    public void UnregisterAccessoryUI(AccessoryUIItem data)
    {
        // The key is kept but the module nulled, so later wear and remove updates skip it.
        if (_accessories.ContainsKey(data.Id) == true)
        {
            _accessories[data.Id] = null;
        }
    }

    private void SaveAccessories()
    {
        Managers.PetBuilder.SaveAccessoryDefintion(_petBase);
    }

    private void RemoveAccessory(string id, bool poof)
    {
        // Finds the slot holding this id and removes by type; returning right after the first
        // match also ends the enumeration of _wearing, which that call has just modified.
        foreach (var kv in _wearing)
        {
            if(kv.Value == id)
            {
                RemoveAccessory(kv.Key, poof);
                return;
            }
        }

        Debug.LogWarning("Count not remove. Pet is not wearing " + id);
    }


    private void RemoveAccessory(AccessoryType type, bool poof)
    {
        // Does nothing when the slot is missing or already empty.
        if (_wearing.ContainsKey(type) == false || string.IsNullOrEmpty(_wearing[type]))
        {
            return;
        }

        string accessoryId = _wearing[type];
        Debug.Log("Removing " + accessoryId + " from " + type);

        if (_petBase != null)
        {
            // With poof, every part object the PetBase reports for the id gets the removal effect
            // before PetBuilder removes the accessory; the slot is then emptied and the UI module,
            // if registered, is told it came off.
            List<PetAccessory> removedParts = new List<PetAccessory>();
            _petBase.GetAccessoryPartsForId(accessoryId, removedParts);
            foreach (var rp in removedParts)
            {
                if (poof)
                {
                    PlayRemovalAnimation(rp.gameObject, type);
                }
            }

            Managers.PetBuilder.RemoveAccessory(_petBase, accessoryId);
        }

        _wearing[type] = string.Empty;

        if (_accessories.ContainsKey(accessoryId) == true && _accessories[accessoryId] != null)
        {
            _accessories[accessoryId].Remove(true);
        }
    }

    private void WearAccessory(string accessoryId, AccessoryType type)
    {
        // Returns early when this id already fills the slot.
        if (IsWearingAccessory(accessoryId, type) == true)
            return;

        if (CanBeWorn(accessoryId, type) == false)
            return;

        Debug.Log("Removing " + accessoryId + " from " + type);

        List<AccessoryType> removeList = new List<AccessoryType>();
        // Slots that PetBuilder reports as clashing with the new type are emptied first, without
        // effects.
        Managers.PetBuilder.GetAccessoryTypesToRemoveForNewType(type, removeList);

        foreach (AccessoryType rt in removeList)
        {
            RemoveAccessory(rt, false);
        }


        if (_petBase != null)
        {
            // Each part object reported to the callback gets the wear effect; _wearing and the UI
            // module are updated after this call whether or not a PetBase exists.
            Managers.PetBuilder.ApplyAccessory(_petBase, accessoryId, (accessoryParts) =>
            {
                foreach (var pa in accessoryParts)
                {
                    PlayWearAnimation(pa.gameObject, type);
                }

            });
        }

        _wearing[type] = accessoryId;

        if (_accessories.ContainsKey(accessoryId) == true && _accessories[accessoryId] != null)
        {
            _accessories[accessoryId].Wear(true);
        }
    }

    public bool IsWearingAccessory(string id, AccessoryType type)
    {
        // Also inserts an empty entry for an unseen type, so the first check for a type returns
        // false and records the slot as free.
        if (_wearing.ContainsKey(type) == false)
        {
            _wearing.Add(type, string.Empty);
            return false;
        }

        return _wearing[type] == id;
    }

    // valid check
    private bool CanBeWorn(string accessoryId, AccessoryType type)
    {
        return true;
    }

    public void PrintAccessories()
    {
        // Debug dump that skips free slots and nulled UI modules.
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("-----  PET ACCESSORIES  -----");
        foreach (var kv in _wearing)
        {
            if (!String.IsNullOrEmpty(kv.Value))
            {
                sb.AppendLine("    " + kv.Key + " - " + kv.Value);
            }
        }

        sb.AppendLine("-----  ACCESSORY UIs  -----");
        foreach (var kv in _accessories)
        {
            if (kv.Value != null)
            {
                sb.AppendLine("    " + kv.Value.Data.Id);
            }
        }

        Debug.Log(sb.ToString());
    }

    private void PlayRemovalAnimation(GameObject accessoryObj, AccessoryType type)
    {
        // The effect is parented to PetTarget and placed a quarter of the way from the accessory
        // toward the camera, e.g. accessory at z 0 and camera at z -14 gives z -3.5, so it draws
        // in front; it is destroyed through RedTween.Wait with a delay of 2.
        var fx = Instantiate<GameObject>(RemoveEffect, PetTarget);
        fx.SetActive(true);
        fx.transform.position = Vector3.Lerp(accessoryObj.transform.position, Cam.transform.position, 0.25f);

        RedTween.Wait(2, () =>
        {
            Destroy(fx);
        });

        // play sound
        Managers.SoundManager.PlaySound(SoundId.Dressup_TakeOff);
    }

    private void PlayWearAnimation(GameObject accessoryObj, AccessoryType type)
    {
        // Same placement and cleanup as the removal effect, plus a reaction animation on the pet.
        var fx = Instantiate<GameObject>(WearEffect, PetTarget);
        fx.SetActive(true);
        fx.transform.position = Vector3.Lerp(accessoryObj.transform.position, Cam.transform.position, 0.25f);

        RedTween.Wait(2, () =>
        {
            Destroy(fx);
        });

        // play sound
        Managers.SoundManager.PlaySound(SoundId.Dressup_PutOn); // put on costume

       if (_pet != null)
        {
            // Picks a reaction from one random value in [0,1]: below 0.2 look up, 0.2 to 0.4 the
            // first dance, 0.4 to 0.8 the second dance; from 0.8 upward anim stays empty and that
            // empty name goes to GoToState.
            float rand = UnityEngine.Random.value;
            string anim = String.Empty;
            if (rand < 0.2f)
            {
                anim = AnimNames.PET_LookUp;
            }
            else if (rand < 0.4f)
            {
                anim = AnimNames.PET_DanceReact1;
            }
            else if (rand < 0.8f)
            {
                anim = AnimNames.PET_DanceReact2;
            }

            _pet.AnimationController.GoToState(anim);
        }

    }

    public void OnDragStart(Vector3 position)
    {
        // Raycasts against the AccessoryDrag layer; on a hit with a PetAccessory it records the
        // piece's type, id and start screen position, which arms OnDragUpdate.
        Ray ray = Cam.ScreenPointToRay(position);
        int mask = (1 << _accessoryDragLayer);

        float maxDist = 50;
        if (Physics.Raycast(ray, out RaycastHit hit, maxDist, mask))
        {
            PetAccessory pa = hit.collider.GetComponent<PetAccessory>();
            if (pa != null)
            {
                _dragOffAccessoryType = pa.AccessoryType;
                _dragOffAccessoryId = pa.AccessoryId;
                _dragOffStart = position;

                // Touching a worn piece counts as the remove onboarding step and completes it.
                if (!_playedRemoveAccessory)
                    StopOnboardingPrompt(PetDressUpOnboardingStep.RemoveAccessory);
            }
        }
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (_dragOffAccessoryType != AccessoryType.NONE)
        {
            // Once the pointer is farther than _dragOffDist from the start, the piece is taken off
            // and the fake icon shows its inventory icon; the check keeps running on later updates
            // until OnDragEnd resets the type.
            if (Vector3.Distance(_dragOffStart, position) > _dragOffDist)
            {
                RemoveAccessory(_dragOffAccessoryId, true);

                AccessoryUIItem item = Managers.Inventory.GetItem<AccessoryUIItem>(InvType.AccessoryUI, _dragOffAccessoryId, false);
                if (item != null && FakeDragIcon != null)
                {
                    FakeDragIcon.gameObject.SetActive(true);
                    FakeDragIcon.sprite = item.Icon;
                }
            }
        }

        // While active, the fake icon follows the pointer at a depth of 7 units in front of the
        // camera.
        if (FakeDragIcon.gameObject.activeInHierarchy == true)
        {
            Vector3 p = position;
            p.z = 7;
            Vector3 pos = Cam.ScreenToWorldPoint(p);
            FakeDragIcon.transform.position = pos;
        }
    }

    public void OnDragEnd(Vector3 position)
    {
        // Releasing over layer 16 puts the dragged accessory back on; WearAccessory returns early
        // if it never came off, and anywhere else it stays removed.
        if (_dragOffAccessoryType != AccessoryType.NONE)
        {
            Ray ray = Cam.ScreenPointToRay(position);
            int mask = (1 << 16); //just use the Interaction layer for this

            if (Physics.Raycast(ray, out RaycastHit hit, 50, mask))
            {
                WearAccessory(_dragOffAccessoryId, _dragOffAccessoryType);
                _addedCostume = true;
            }
        }
        
        // Drag state and the fake icon are reset in every case.
        _dragOffAccessoryId = null;
        _dragOffAccessoryType = AccessoryType.NONE;

        FakeDragIcon.sprite = null;
        FakeDragIcon.gameObject.SetActive(false);

        StopOnboardingPrompt(PetDressUpOnboardingStep.AddAccessory);
    }


    private void StartOnboardingDelayPrompt(float time, PetDressUpOnboardingStep step)
    {
        // Any running prompt for the step is stopped first with forceStop, which doesn't complete
        // it, so restarting never leaves two coroutines running.
        StopOnboardingPrompt(step, true);

        switch (step)
        {
            case PetDressUpOnboardingStep.AddAccessory:
                // The prompt starts only if CheckStep allows the step by name or editor testing is
                // on.
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptAddAccessory = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptAddAccessory);
                }
                break;
            case PetDressUpOnboardingStep.RemoveAccessory:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptRemoveAccessory = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptRemoveAccessory);
                }
                break;
        }
    }

    private void StopOnboardingPrompt(PetDressUpOnboardingStep step, bool forceStop = false)
    {
        // Without forceStop, stopping completes the step. AddAccessory completes only after a
        // costume was added and not before, then schedules the remove prompt 10 seconds later.
        // RemoveAccessory completes on its first such stop. With forceStop, only the coroutine is
        // stopped.
        switch (step)
        {
            case PetDressUpOnboardingStep.AddAccessory:
                if (_playedAddAccessory == false && _addedCostume == true)
                {
                    if (_promptAddAccessory != null)
                    {
                        StopCoroutine(_promptAddAccessory);
                        _promptAddAccessory = null;
                    }

                    if (forceStop == false)
                    {
                        _playedAddAccessory = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);

                        StartOnboardingDelayPrompt(10, PetDressUpOnboardingStep.RemoveAccessory);
                    }
                }
                break;
            case PetDressUpOnboardingStep.RemoveAccessory:
                if (_playedRemoveAccessory == false)
                {
                    if (_promptRemoveAccessory != null)
                    {
                        StopCoroutine(_promptRemoveAccessory);
                        _promptRemoveAccessory = null;
                    }

                    if (forceStop == false)
                    {
                        _playedRemoveAccessory = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                    }
                }
                break;
        }

        // Runs on every call, whichever branch ran.
        Managers.OnboardingManager.Stop();
    }

    private IEnumerator ShowOnboardingStep(PetDressUpOnboardingStep step, float delay = 0)
    {
        // After the delay, the step's sound plays and a drag gesture runs between two viewport
        // points, using the camera's own z position as the depth argument.
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case PetDressUpOnboardingStep.AddAccessory:
                Managers.SoundManager.PlaySound(SoundId.DressUp_Add);
                // The add hint drags from bottom centre (viewport y 0.15) up to the screen centre.
                var firstPoint = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.15f, Cam.transform.position.z));
                var secondPoint = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Cam.transform.position.z));
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, 0.75f, 0.5f));
                break;

            case PetDressUpOnboardingStep.RemoveAccessory:
                Managers.SoundManager.PlaySound(SoundId.DressUp_Remove);
                // The remove hint shows a drag from the centre toward the left.
                firstPoint = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Cam.transform.position.z));
                secondPoint = Cam.ViewportToWorldPoint(new Vector3(0.25f, 0.5f, Cam.transform.position.z));
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, 0.75f, 0.5f));
                break;
        }
    }
}
