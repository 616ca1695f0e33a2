/*
 * Runs the pets lobby map, which lists the tappable habitat and hatchery zones. Initialize sinks
 * the zones and the pet platform below their resting places and reads the saved ChooseHome and
 * PetId values. When both are set, it switches into pet-home mode, which shows the pet on the
 * platform and hides the hatchery. Enter raises everything back with staggered tweens, then shows
 * the egg badge and an opening sound. Taps are hit-tested against the zone colliders, and
 * SelectZone travels to the chosen zone's location, optionally assigning the pet to that habitat.
 * Exit undoes Enter's tween tag and tap listener.
 */
using GameTools;
using System.Collections.Generic;
using UnityEngine;
using Red;

public class PetsMapLocation : LocationController
{
    public Camera Cam;
    public GameObject ZonesContainer;
    public GameObject PetPlatform;
    public Transform PetTarget;
    public List<PetZone> Zones = new List<PetZone>();
    public GameObject PetHomeMessage;
    
    /// <summary>
    /// Set from saved state, and set back to false by InitForPet when the pet id has no definition.
    /// </summary>
    private bool _petHome;
    private string _activePetId;
    
    protected override void Initialize()
    {
        for(int index = 0; index < this.Zones.Count; index++)
        {
            // This -20 offset is undone by the +20 local move in Enter, so the two values must
            // stay equal.
            Zones[index].gameObject.transform.position += new Vector3(0, -20, 0);
        }
        // Matches the +12 move applied to the platform in Enter.
        PetPlatform.gameObject.transform.position += new Vector3(0, -12, 0);
        PetHomeMessage.SetActive(false);
        
        _saveState.GetBool(DEST, "ChooseHome", ref _petHome);
        _saveState.GetString(DEST, "PetId", ref _activePetId);

        // Pet-home mode needs both the saved flag and a non-empty pet id.
        if(_petHome && string.IsNullOrEmpty(_activePetId) == false)
        {
            this.InitForPet();
        }
        
        // The bundle loads in a coroutine, and InitComplete below does not wait for it. Exit
        // unloads the bundle only when leaving backward.
        StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/pets"));
        
        InitComplete();
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    public void InitForPet()
    {
        PetDefinition definition = Managers.PetBuilder.GetUserPet(_activePetId);
        // An unknown pet id clears the flag and aborts, so the map falls back to the normal
        // lobby.
        if(definition == null)
        {
            Debug.LogErrorFormat("No pet definition found for petId = {0}!", _activePetId);
            _petHome = false;
            return;
        }
        _petHome = true;
        PetPlatform.SetActive(true);
        DisableNavigation = true;
        
        GameObject pet = Managers.PetBuilder.InstantiatePet(definition, this.PetTarget, null);
        if(pet != null)
        {
            var character = pet.GetComponent<Character>();
            
            // The pet is reset to the origin of PetTarget and scaled four times on each axis.
            pet.transform.localScale = Vector3.one * 4;
            pet.transform.localPosition = Vector3.zero;
            pet.transform.localEulerAngles = Vector3.zero;
            
            if(character != null)
            {
                character.SetBehaviorEnabled(false);
                character.DragEnvObject.ShadowManager.Sprite.sortingOrder = 110;
                character.DragEnvObject.ShadowManager.Sprite.color = new Color(0.04f, 0.14f, 0.03f, 0.3f);
            }
        }
        
        ZonesContainer.transform.position = new Vector3(2.80F, 0, 0);
        for(int index = 0; index < this.Zones.Count; index++)
        {
            // In pet-home mode the hatchery is hidden whatever the egg count.
            if(this.Zones[index].Id == "Hatchery")
            {
                this.Zones[index].gameObject.SetActive(false);
            }
        }
        PetHomeMessage.SetActive(true);
    }
    
    protected override void Enter()
    {
        ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(this.OnTap);
        // The "PetMap" tag is what Exit uses to kill these tweens.
        RedTween.Set tweenset = RedTween.CreateSet("PetMap");
        
        for(int tileIndex = this.Zones.Count - 1; tileIndex >= 0; tileIndex--)
        {
            // A hidden hatchery gets no tween and stays 20 units down.
            if(Zones[tileIndex].Id == "Hatchery" && Managers.RewardManager.NewEggs == 0)
            {
                Zones[tileIndex].gameObject.SetActive(false);
                continue;
            }
            // Each zone gets its own track, so the zones move in parallel but start at different
            // times. With 4 zones, index 3 waits 0.3+0.5=0.8s and index 0 waits 4*0.3+0.5=1.7s, so
            // the zones rise from the end of the list back to the start.
            tweenset.Track(tileIndex).AddWait((this.Zones.Count - tileIndex) * 0.3f + 0.5f);
            tweenset.Track(tileIndex).AddLocalMoveBy(this.Zones[tileIndex].gameObject, new Vector3(0, 20, 0), 0.8f,
                EaseType.EaseOutBack);
        }

        if(_petHome)
        {
            // Uses track index Count, one past the zone tracks, with the same delay as zone 0, so
            // the platform rises alongside the last zone to move.
            tweenset.Track(this.Zones.Count).AddWait(this.Zones.Count * 0.3f + 0.5f);
            tweenset.Track(this.Zones.Count).AddMoveBy(this.PetPlatform.gameObject, 
                                                        new Vector3(0, 12, 0), 
                                                        1f,
                                                        EaseType.EaseOutCubic);
        }
        else
        {
            // The reward and quick-nav dialogs appear only outside pet-home mode.
            StartCoroutine(Managers.DialogManager.ShowAsync<RewardFill_Ctrl>("RewardFillDialog", "Perspective"));
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog", "Standard"));
        }

        // Runs after every track finishes, so the badge and sound come after the zones land.
        tweenset.SetEndAction(() =>
        {
            var shownBadge = ShowBadges();
            OpeningSFX(shownBadge);
        });
        tweenset.Play();

        Entered();
    }

    private bool ShowBadges()
    {
        var showingBadge = false;
        // Only a Hatchery zone with NewEggs above zero gets a count badge. The return value tells
        // OpeningSFX whether eggs are waiting.
        for(int index = this.Zones.Count - 1; index >= 0; index--)
        {
            if(Zones[index].Id == "Hatchery")
            {
                int newEggCount = Managers.RewardManager.NewEggs;
                if(newEggCount > 0)
                {
                    showingBadge = true;
                    Zones[index].ShowBadge(BadgeType.Count, newEggCount.ToString());
                }
            }
        }

        return showingBadge;
    }

    private void OpeningSFX(bool hasEggs)
    {
        // Pet-home mode takes priority over the egg state.
        if (_petHome)
        {
            Managers.SoundManager.PlaySound(SoundId.PetsLobby_ChooseHome);
        }
        else
        {
            if (hasEggs)
            {
                Managers.SoundManager.PlaySound(SoundId.PetsLobby_HaveEgg);
            }
            else
            {
                Managers.SoundManager.PlaySound(SoundId.PetsLobby_Intro);
            }
        }
    }

    private void StopSounds()
    {
        // Clears any opening sound so it does not overlap the zone's tap sound.
        Managers.SoundManager.StopSounds(SoundId.PetsLobby_ChooseHome);
        Managers.SoundManager.StopSounds(SoundId.PetsLobby_HaveEgg);
        Managers.SoundManager.StopSounds(SoundId.PetsLobby_Intro);
    }

    protected override void Exit(bool back)
    {
        RedTween.KillTweensWithTag("PetMap");
        ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(this.OnTap);
        if (back)
        {
            // Leaving forward keeps the bundle loaded.
            Managers.SoundManager.UnloadAudioBundle("audio/pets");    
        } 
        
        Exited();
    }

    public override string Parent
    {
        get
        {
            return "ActivityMap";
        }
    }
    

    private void Start()
    {
        
    }

    private void Update()
    {

    }

    public void OnTap(Vector3 position)
    {
        var worldPosition = Cam.ScreenToWorldPoint(position);
        var worldPosition2d = new Vector2(worldPosition.x, worldPosition.y);
        
        for (int zoneIndex = 0; zoneIndex < this.Zones.Count; zoneIndex++)
        {
            Debug.Log("Checking Zone: " + this.Zones[zoneIndex].Id);
            // The point is the same on every pass, and the single collider found there is compared
            // with each zone's collider. The first zone that matches is selected.
            var raycastHit = Physics2D.OverlapPoint(worldPosition2d);

            if (this.Zones[zoneIndex].Collider == raycastHit)
            {
                this.SelectZone(this.Zones[zoneIndex]);
                break;
            }
        }
    }
    public void SelectZone(PetZone petZone)
    {
        Debug.Log("Selected Zone: " + petZone.Id);
        TouchPulse.Pulse(Managers.InputManager.LastTouch);

        // Taps on any other zone end after the pulse, without sound or navigation.
        if (!petZone.Id.Equals("HabitatBeach") &&
            !petZone.Id.Equals("Hatchery") &&
            !petZone.Id.Equals("HabitatJungle"))
        {
            return;
        }

        StopSounds();
        Managers.SoundManager.PlaySound(petZone.TapSound);
        petZone.ButtonAnim.PressRelease();
        
        LocationChangeCallback assignPetCallback = null;
       // Check if we're at home fora pet
        if (_petHome && !string.IsNullOrEmpty(_activePetId))
        {
            // The assignment is recorded before travelling. The callback then notifies the habitat
            // environment once the location change reports success.
            Managers.PetBuilder.SetHabitatAssignment(_activePetId, petZone.Id);
            assignPetCallback = (success) =>
            {
                if(success)
                {
                    var habitatLocation = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
                    if(habitatLocation)
                    {
                        habitatLocation.Env.NewPetAssignment(_activePetId);
                    }
                }
            };
        }
        
        // This is set even outside pet-home mode, where the id may be null or empty.
        Managers.LocationManager.SetDestinationData("FocusPet", _activePetId);
        Managers.LocationManager.SetDestinationData("FromOverworld", true);
        // The zone id doubles as the destination location name. The callback is null unless a pet
        // is being homed.
        Managers.LocationManager.GoTo(petZone.Id, assignPetCallback);
    }
}
