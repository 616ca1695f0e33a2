/*
 * Runs a pet habitat. It spawns the pets assigned to the current location, creating a default pet
 * when none are assigned, and places them on the nav mesh. On Enter it plays an intro animation
 * for a newly assigned pet. It also posts activity requests as bubbles over randomly chosen pets.
 * After LoadCharacters fills Characters, it loads the bubble prefab asynchronously, and the load
 * callback builds the activity map, makes the first requests and starts a repeating coroutine.
 * Each request sits in _requests with a timeout coroutine; touching its bubble launches the
 * activity, and EndRequest removes the request and unhooks the drag sound handlers.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using Red;
using System;

public class Habitat_Environment : EnvironmentMap
{
    public GameObject NewPetEffectPrefab;

    /// <summary>
    /// Null until the asynchronous load delivers it; while it is null, StartRequest records no
    /// request.
    /// </summary>
    private GameObject _requestBubblePrefab;
    private List<ActivityRequestInfo> _requests = new List<ActivityRequestInfo>();
    private int _maxRequests = 4;
    private List<PetActivityType> _potentialActivities = new List<PetActivityType>();
    /// <summary>
    /// Maps each activity type to the first activity id found for it in the data.
    /// </summary>
    private Dictionary<PetActivityType, string> _activityMap = new Dictionary<PetActivityType, string>();
    /// <summary>
    /// Minimum and maximum lifetime of a request, in seconds.
    /// </summary>
    private Vector2 _requestDurationRange = new Vector2(300, 420);
    private float _requestUpdateInterval = 60;
    private Coroutine _requestUpdateCoroutine;
    /// <summary>
    /// Pets not yet asked in the current round. The list is refilled and reshuffled once it runs
    /// empty.
    /// </summary>
    private List<Character> _shuffledCharacters = new List<Character>();

    /// <summary>
    /// The sound plays only when a different pet is selected, so repeated touches on the same pet
    /// stay silent.
    /// </summary>
    private Character _lastSelectedPet;

    public override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// Stops the new-pet animation, the request loop and every request timeout.
    /// </summary>
    public override void Terminate()
    {
        base.Terminate();

        if(_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }

        _newPet = null;

        if (_requestUpdateCoroutine != null)
        {
            StopCoroutine(_requestUpdateCoroutine);
        }

        foreach(ActivityRequestInfo info in _requests)
        {
            StopCoroutine(info.EndCoroutine);
        }
    }

    /// <summary>
    /// Points the intro camera at the first pet whose definition id matches; with no match the
    /// camera is left alone.
    /// </summary>
    public void SetFocusPet(string focusPet)
    {
        Character focusCharacter = null;
        foreach(Character chr in Characters)
        {
            PetBase pet = chr.GetComponent<PetBase>();
            if(pet != null && pet.PetDef.Id == focusPet)
            {
                focusCharacter = chr;
                break;
            }
        }

        if(focusCharacter != null)
        {
            this.SetIntroCameraTarget(focusCharacter.transform.position, focusCharacter);
        }
    }

    /// <summary>
    /// Wraps endAction so that the new-pet animation starts once the base entry finishes, before
    /// the caller's action runs.
    /// </summary>
    public override void Enter(Action endAction)
    {
        base.Enter(delegate ()
        {
            if (_newPet != null)
            {
                NewPetAnimation();
            }

            if (endAction != null)
            {
                endAction();
            }
        });
    }

    protected override void LoadCharacters()
    {
        if (CharactersContainer == null)
        {
            return;
        }

        // Get our ruleset again to see what petIds we should spawn.
        string currentHabitatId = string.Empty;
        // The habitat id is the current location controller's name. An empty id skips spawning,
        // but the bubble load and base.LoadCharacters still run.
        LocationController locationController = Managers.LocationManager.GetCurrentLocationController();
        if(locationController != null)
        {
            currentHabitatId = locationController.Name;
        }

        if(!string.IsNullOrEmpty(currentHabitatId))
        { 
            // Find any petIds designated for this habitat.
            List<string> spawnPetIds = new List<string>();
            Managers.PetBuilder.FindPetIdsForHabitat(currentHabitatId, spawnPetIds);

            // If none were found, it's likely we've entered a new habitat. Let's create a new pet, so we don't come up empty handed.
            if(spawnPetIds.Count == 0)
            {
                // The new pet is stored and assigned first, then the lookup is repeated so that
                // spawnPetIds contains it.
                PetDefinition newPet = Managers.PetBuilder.GenerateDefaultPet();
                Managers.PetBuilder.AddUserPet(newPet);
                Managers.PetBuilder.SetHabitatAssignment(newPet.Id, currentHabitatId);
                Managers.PetBuilder.FindPetIdsForHabitat(currentHabitatId, spawnPetIds);
            }

            // Create pets
            foreach (string petId in spawnPetIds)
            {
                PetDefinition petDef = Managers.PetBuilder.GetUserPet(petId);

                if (petDef != null)
                {
                    GameObject petGO = Managers.PetBuilder.InstantiatePet(petDef, CharactersContainer.transform);

                    if (petGO != null)
                    {
                        // Set pet position
                        Character petChr = petGO.GetComponent<Character>();
                        // Pets without a Character component are instantiated but are not
                        // positioned or added to Characters.
                        if (petChr != null)
                        {
                            Vector3 potentialPos = GetPotentialPetPosition();
                            petGO.transform.position = potentialPos;

                            // Enable behavior
                            petChr.SetBehaviorEnabled(true);

                            // Add to Characters list
                            Characters.Add(petChr);
                        }
                    }
                }
            }
        }

        // InitializeRequests runs even when the prefab failed to load; in that case no bubble
        // request is made.
        StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>("RequestBubble", false, 
        (bubblePrefab) => 
        {
            if(bubblePrefab != null)
            {
                _requestBubblePrefab = bubblePrefab;
            }

            InitializeRequests();
        }));

        base.LoadCharacters();
    }

    /// <summary>
    /// Picks a random point inside the navigable bounds, or uses the container position when there
    /// are none, then snaps it to the nav mesh.
    /// </summary>
    private Vector3 GetPotentialPetPosition()
    {
        Vector3 pos = CharactersContainer.transform.position;

        if (NavigableBounds != null)
        {
            Vector3 max = NavigableBounds.bounds.max;
            Vector3 min = NavigableBounds.bounds.min;

            pos.x = UnityEngine.Random.Range(min.x, max.x);
            pos.y = UnityEngine.Random.Range(min.y, max.y);
            pos.z = UnityEngine.Random.Range(min.z, max.z);
        }

        pos = NearestNavPosition(pos);

        return pos;
    }

    /// <summary>
    /// The search radius is the bounds size with x dropped: a size of (20, 4, 3) becomes (0, 4, 3),
    /// giving a radius of 5. When no nav mesh point lies in range, the input is returned unchanged.
    /// A mask of -1 searches all areas.
    /// </summary>
    private Vector3 NearestNavPosition(Vector3 position)
    {
        float maxDistance = 10f;

        if (NavigableBounds != null)
        {
            Vector3 size = NavigableBounds.bounds.size;
            size.x = 0;
            maxDistance = size.magnitude;
        }

        NavMeshHit hit = new NavMeshHit();
        if (NavMesh.SamplePosition(position, out hit, maxDistance, -1))
        {
            position = hit.position;
        }

        return position;

    }


    Character _newPet;
    Red.RedTween.Set _anim;
    /// <summary>
    /// Hides the matching pet until the intro animation and moves it toward the low-z side, at 80%
    /// of the half-depth from the center, with x kept within 80% of the half-width. For center 0
    /// and extents (10, _, 5), a pet at x 12 goes to (8, _, -4).
    /// </summary>
    public void NewPetAssignment(string petId)
    {
        Character petChr = null;
        foreach(Character chr in Characters)
        {
            PetBase pet = chr.GetComponent<PetBase>();
            if(pet != null && pet.PetDef.Id == petId)
            {
                petChr = chr;
                break;
            }
        }

        if (petChr)
        {
            _newPet = petChr;
            _newPet.gameObject.SetActive(false);

            Vector3 newPos = petChr.transform.position;

            if (NavigableBounds != null)
            {
                Vector3 extents = NavigableBounds.bounds.extents;
                Vector3 center = NavigableBounds.bounds.center;
                
                newPos.z = center.z - (extents.z * 0.8f);

                float x = (extents.x * 0.8f);
                if(newPos.x > center.x + x)
                {
                    newPos.x = center.x + x;
                }
                else if(newPos.x < center.x - x)
                {
                    newPos.x = center.x - x;
                }

                newPos = NearestNavPosition(newPos);

                petChr.SetBehaviorEnabled(false);
                petChr.transform.position = newPos;
                // Warping keeps the nav agent in step with the teleported transform.
                petChr.NavMeshAgent.Warp(newPos);
            }

            this.SetIntroCameraTarget(petChr.transform.position, petChr);
        }
    }

    /// <summary>
    /// Adds steps to track 0 in order: the pop effect (wait 0), show and happy spin (wait 1.5),
    /// pick-me (wait 1.5), then behavior re-enabled (wait 2.4) unless the pet is the focused one.
    /// </summary>
    private void NewPetAnimation()
    {
        if (_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }

        GameObject newPetEffect = null;

        _anim = RedTween.CreateSet("NewPetAnim");
        _anim.Track(0).AddWait(0, () =>
        {
            //Pop Effect
            if(NewPetEffectPrefab!= null)
            {
                newPetEffect = GameObject.Instantiate(NewPetEffectPrefab, _newPet.transform.position, Quaternion.identity, CharactersContainer.transform);
            }
        });

        // Show Pet
        _anim.Track(0).AddWait(1.5f, () =>
        {
            if (_newPet != null)
            {
                _newPet.gameObject.SetActive(true);

                if (_newPet.IsBehaviorEnabled())
                {
                    _newPet.SetBehaviorEnabled(false);
                }

                _newPet.AnimationController.GoToState(AnimNames.PET_HappySpin);
            }
        });

        // Pet Reaction
        _anim.Track(0).AddWait(1.5f, () =>
        {
            // Plays pick-me only while behavior is still off, so that it does not override a pet
            // already running its behavior.
            if (_newPet != null && !_newPet.IsBehaviorEnabled())
            {
                _newPet.AnimationController.GoToState(AnimNames.PET_PickMe);
            }
        });

        // Enable Pet
        _anim.Track(0).AddWait(2.4f, () =>
        {
            if (_newPet != null && _newPet != GetFocusedPet())
            {
                _newPet.SetBehaviorEnabled(true);
            }
        });

        // Clears the animation state and destroys the pop effect when the sequence ends.
        _anim.SetEndAction(() => 
        {
            _anim = null;
            _newPet = null;

            if (newPetEffect != null)
            {
                GameObject.Destroy(newPetEffect);
            }
        });

        _anim.Play();
    }

    /// <summary>
    /// Fills the activity map, sets the four request types, and makes the initial requests.
    /// </summary>
    private void InitializeRequests()
    {
        PetActivitiesData activitiesData = Managers.DataHub.GetData<PetActivitiesData>();

        if (activitiesData != null)
        {
            foreach (PetActivityData data in activitiesData.Activities)
            {
                if (!_activityMap.ContainsKey((PetActivityType)data.PetActivityType))
                {
                    _activityMap[(PetActivityType)data.PetActivityType] = data.Id;
                }
            }
        }

        _potentialActivities.Add(PetActivityType.Feed);
        _potentialActivities.Add(PetActivityType.Dress);
        _potentialActivities.Add(PetActivityType.Dance);
        _potentialActivities.Add(PetActivityType.Wash);

        // Make some requests
        // Spawn some requests
        int numRequests = Mathf.Max(1, UnityEngine.Random.Range((int)(RequestLimit() * 0.75f), RequestLimit() + 1));

        for (int i = 0; i < numRequests; i++)
        {
            this.DoNewRequest();
        }

        _requestUpdateCoroutine = StartCoroutine(RequestUpdate());
    }

    /// <summary>
    /// For example, 10 pets gives 10/4 = 2 and min(4, 2) = 2; 3 pets gives 0, raised to 1; 20 pets
    /// gives 5, capped at 4.
    /// </summary>
    private int RequestLimit()
    {
        // Requests
        int petCountLimit = Mathf.Max(1, Characters.Count / 4);                                          // No more than a quarter of the current pets
        return Mathf.Min(_maxRequests, petCountLimit);                                                  // No more than the max requests limit
    }

    /// <summary>
    /// Never leaves its loop; Terminate ends it with StopCoroutine.
    /// </summary>
    private IEnumerator RequestUpdate()
    {
        bool done = false;

        while (!done)
        {
            yield return new WaitForSeconds(_requestUpdateInterval);

            // Fire off a new request if we are below the limit
            if (_requests.Count < RequestLimit())
            {
                this.DoNewRequest();
            }
        }
    }

    /// <summary>
    /// Takes the last pet from the shuffled round, refilling the round when it is empty and leaving
    /// out pets that already have a request. It then picks one of the potential activities at
    /// random.
    /// </summary>
    private void DoNewRequest()
    {
        if(_shuffledCharacters.Count == 0)
        {
            _shuffledCharacters.AddRange(Characters);
            ListUtils.Shuffle(_shuffledCharacters);

            foreach (ActivityRequestInfo info in _requests)
            {
                _shuffledCharacters.Remove(info.Character);
            }
        }

        if (_shuffledCharacters.Count == 0)
        {
            // no one to ask!
            return;
        }

        int shuffledIndex = _shuffledCharacters.Count - 1;
        Character targetCharacter = _shuffledCharacters[shuffledIndex];
        _shuffledCharacters.RemoveAt(shuffledIndex);

       // Pets destroyed since the shuffle compare equal to null and are skipped without making a
       // request.
       if(targetCharacter == null)
        {
            return;
        }

        PetActivityType activityType = PetActivityType.None;
        if(_potentialActivities.Count > 0)
        {
            activityType = _potentialActivities[UnityEngine.Random.Range(0, _potentialActivities.Count)];
        }

        StartRequest(targetCharacter, activityType);
    }

    /// <summary>
    /// A request is only shown and recorded when the activity id, inventory item, bubble prefab,
    /// bubble component and PetBase are all found.
    /// </summary>
    private void StartRequest(Character character, PetActivityType activityType)
    {
        string activivityId;
        if (_activityMap.TryGetValue(activityType, out activivityId))
        {
            PetActivityItem activityItem = Managers.Inventory.GetItem<PetActivityItem>(InvType.PetActivity, activivityId, false);

            if (activityItem != null && _requestBubblePrefab != null)
            {
                GameObject requestObj = GameObject.Instantiate(_requestBubblePrefab, character.transform);
                RequestBubble bubble = requestObj.GetComponent<RequestBubble>();
                PetBase pet = character.GetComponent<PetBase>();

                if (bubble != null && pet != null)
                {
                    bubble.SmoothFactor = 0.5f;
                    bubble.Init(pet.GetSocketTransform(PetSocket.HAT), 1.5f);
                    float duration = 1.5f;
                    
                    bubble.SetIcon(activityItem.Icon, activityItem.Color, duration);
                    bubble.SetTouchable(true);

                    bubble.TouchCallback = this.OnRequestTouched;

                    float show_delay = 0f;
                    bubble.ShowBubble(show_delay);
                    
                    ActivityRequestInfo info = new ActivityRequestInfo(character, bubble, activityItem.PetActivityType);
                    // Each request gets its own timeout, between 300 and 420 seconds.
                    info.EndCoroutine = StartCoroutine(WaitAndEndRequest(info, UnityEngine.Random.Range(_requestDurationRange.x, _requestDurationRange.y)));

                    // Makes the pet turn toward the camera and play pick-me as it raises the
                    // request.
                    ReactInfo reactInfo = new ReactInfo();
                    reactInfo.Source = this.EnvCam.transform;
                    reactInfo.Target = character;
                    reactInfo.FaceSource = true;
                    reactInfo.Range = 100f;
                    reactInfo.ReactAnimOverride = AnimNames.PET_PickMe;
                    reactInfo.WaitOverride = 2.33f;

                    Signal.Send<ReactInfo>(SignalType.TriggerReaction, reactInfo);

                    // Hookup drag events
                    if (character.DragEnvObject != null)
                    {
                        PetDrag drag = character.DragEnvObject as PetDrag;
                        if (drag)
                        {
                            drag.OnSelect += OnSelectOrDragPet;
                            drag.OnDrag += OnSelectOrDragPet;
                        }
                    }

                    // Adding the request last means RequestLimit only counts fully set-up
                    // requests.
                    _requests.Add(info);
                }
            }
        }
    }

    private void OnSelectOrDragPet(Character Pet)
    {
        if(Pet != _lastSelectedPet)
        {
            _lastSelectedPet = Pet;
            Managers.SoundManager.PlaySound(SoundId.PetHabitat_Request);
        }
    }

    public IEnumerator WaitAndEndRequest(ActivityRequestInfo info, float wait)
    {
        yield return new WaitForSeconds(wait);
        this.EndRequest(info);
    }

    /// <summary>
    /// Hides the bubble, stops the timeout, detaches the same drag handlers that StartRequest
    /// attached, and drops the request.
    /// </summary>
    private void EndRequest(ActivityRequestInfo requestInfo)
    {
        float hide_delay = 0f;
        requestInfo.Bubble.HideBubble(hide_delay);

        if (requestInfo.EndCoroutine != null)
        {
            StopCoroutine(requestInfo.EndCoroutine);
        }

        // Unhook drag events
        if (requestInfo.Character.DragEnvObject != null)
        {
            PetDrag drag = requestInfo.Character.DragEnvObject as PetDrag;
            if (drag)
            {
                drag.OnSelect -= OnSelectOrDragPet;
                drag.OnDrag -= OnSelectOrDragPet;
            }
        }

        _requests.Remove(requestInfo);
    }

    /// <summary>
    /// Finds the request that owns the touched bubble, launches its activity for that pet and then
    /// ends it.
    /// </summary>
    private void OnRequestTouched(RequestBubble bubble)
    {
        ActivityRequestInfo requestInfo = null;
        foreach(ActivityRequestInfo ari in _requests)
        {
            if(ari.Bubble == bubble)
            {
                requestInfo = ari;
                break;
            }
        }

        if(requestInfo != null)
        {
            LaunchActivity(requestInfo.ActivityType, requestInfo.Character);
            EndRequest(requestInfo);
        }
    }
}

/// <summary>
/// Links a pet, its bubble and the requested activity; StartRequest fills EndCoroutine after
/// construction.
/// </summary>
public class ActivityRequestInfo
{
    public Character Character;
    public RequestBubble Bubble;
    public PetActivityType ActivityType;
    public Coroutine EndCoroutine;

    public ActivityRequestInfo(Character character, RequestBubble bubble, PetActivityType activityType)
    {
        this.Character = character;
        this.Bubble = bubble;
        this.ActivityType = activityType;
    }
}
