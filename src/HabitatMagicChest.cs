/*
 * Runs a clam chest that swaps the pearl it shows each time it is selected or fed an object.
 * Select and EatObject both close the clam, and they share the _ready flag, which stays false
 * until the "closed" then "change" animations finish, so taps during that run are dropped.
 * CloseChest removes the pearl on show, if any, and then calls OpenChest, which spawns a new pearl
 * through the map spawner and bounces it into place. An eaten object that was not spawned is
 * hidden and later spat out to a random side by RejectObject. RemoveTreasure listens for treasures
 * moved out of the chest and trims the spawner back toward TreasureMax.
 */
using System.Collections.Generic;
using Red;
using UnityEngine;

public class HabitatMagicChest : EnvObject {
    /// <summary>
    /// Hidden at start; only its position is used, as the point where each new pearl is placed.
    /// </summary>
    public GameObject TreasureContainer;
    public GameObject Treasure;
    public SpineUtil Clam;
    /// <summary>
    /// RemoveTreasure removes the oldest spawned object once the spawner's count exceeds this
    /// value.
    /// </summary>
    public int TreasureMax;
    public string Spawner;
    public SoundId Sound;

    /// <summary>
    /// Set by OpenChest and cleared when a treasure is taken out or an object is rejected;
    /// CloseChest reads it to decide whether there is a pearl to hide first.
    /// </summary>
    private bool _hasTreasure;
    private bool _ready = true;
    /// <summary>
    /// Pearls spawned by this chest, newest last; HideCurrentTreasure takes from the end, and
    /// RemoveTreasure ignores treasures that are not in this list.
    /// </summary>
    private List<EnvObject> _instantiatedTreasures = new List<EnvObject>();


    protected override void Start() {
        base.Start();

        TreasureContainer.SetActive(false);

        // The listener is removed again in OnDestroy.
        Signal.AddListener<HabitatTreasure>(SignalType.HabitatTreasureMoved, RemoveTreasure, true);
    }

    void OnDestroy() {
        Signal.RemoveListener<HabitatTreasure>(SignalType.HabitatTreasureMoved, RemoveTreasure);
    }


    void Update() {
    }

    public void Select() {
        Debug.LogWarning("Selected!");
        if (!_ready) {
            return;
        }

        _ready = false;

        CloseChest();
    }

    void CloseChest() {
        Clam.Reset();
        // _ready only returns to true at the end of the nested "change" callback, so Select stays
        // blocked for the whole close-and-change animation.
        Clam.PlayAnimation("closed", false, () => {
            Clam.PlayAnimation("change", false, () => {
                _ready = true;
            });
        });

        if (_hasTreasure) {
            // Both waits are on one track, so the old pearl goes at 0.15 s and the new one appears
            // 1 s later; the empty case below uses a single 1.15 s wait, their sum, so the chest
            // opens at the same moment either way.
            RedTween.Set set = RedTween.CreateSet("magicSwap");
            set.Track().AddWait(0.15f, HideCurrentTreasure);
            set.Track().AddWait(1f, OpenChest);
            set.Play();
        } else {
            RedTween.Wait(1.15f, OpenChest);
        }

        // Unkknown is treated as "no sound configured".
        if (Sound != SoundId.Unkknown) {
            Managers.SoundManager.PlaySound(Sound);
        }
    }

    void HideCurrentTreasure() {
        // Takes the most recently spawned pearl, the one the last OpenChest added.
        int index = _instantiatedTreasures.Count - 1;
        _instantiatedTreasures[index].RemoveFromScene();
        _instantiatedTreasures.RemoveAt(index);
    }

    void OpenChest() {
        // The flag is set before the spawn, so it is true even when the spawn returns null and the
        // method exits early.
        _hasTreasure = true;

        EnvObject treasure;
        // Spawned at the origin and moved into the container below.
        treasure = _map.SpawnObject(Spawner, "Pearl_Prefab", Vector3.zero, null);
        if (treasure == null) {
            return;
        }

        treasure.MoveTarget.transform.position = TreasureContainer.transform.position;
        _instantiatedTreasures.Add(treasure);


        treasure.Movable = true;
        // Needs _myIntercepts to hold at least one entry.
        treasure.Setintercepted(_myIntercepts[0]);
        treasure.UpdateSpriteOrder();

        // Track 0 moves up 0.3, down 0.4 and up 0.1, which nets to zero, so the pearl ends where
        // it was placed after 0.33 s; track 1 stretches it to 1.3 height and back over 0.2 s at
        // the same time.
        RedTween.Set set = RedTween.CreateSet("bounce");
        set.AddTrack(0).AddMoveBy(treasure.MoveTarget, new Vector3(0f, 0.3f, 0f), 0.08f, EaseType.EaseOutQuart);
        set.AddTrack(0).AddMoveBy(treasure.MoveTarget, new Vector3(0f, -0.4f, 0f), 0.15f, EaseType.EaseInOutQuart);
        set.AddTrack(0).AddMoveBy(treasure.MoveTarget, new Vector3(0f, 0.1f, 0f), 0.1f, EaseType.EaseInOutQuad);

        set.AddTrack(1).AddScaleTo(treasure.MoveTarget, new Vector3(1f, 1.3f, 1f), 0.1f, EaseType.EaseOutQuad);
        set.AddTrack(1).AddScaleTo(treasure.MoveTarget, new Vector3(1f, 1f, 1f), 0.1f, EaseType.EaseInOutQuad);

        set.Play();
    }


    void RejectObject(EnvObject obj) {
        _hasTreasure = false;

        // Shows the object again after EatObject hid it at 0.18 s, and fades its shadow back in.
        obj.Container.gameObject.SetActive(true);
        obj.ShadowManager.FadeShadow(true, 0.5f, false);

        // Two independent rolls: left sets the depth (z -4, otherwise -2) and the second roll sets
        // the sign of x, with magnitude 1.5 when left and 2.5 otherwise; for example left with a
        // second roll above 0.5 gives an offset of (1.5, 0, -4).
        bool left = Random.value > 0.5f;
        float xValue = Random.value > 0.5f ? left ? 1.5f : 2.5f : left ? -1.5f : -2.5f;
        float yValue = left ? -4f : -2f;

        Vector3 pos = MoveTarget.transform.position + new Vector3(xValue, 0, yValue);
        // The map may adjust the random landing point before the object is sent there.
        pos = _map.VerifyDestination(obj, pos, true);

        // Track 0 slides the object there in 0.4 s, while track 1 lifts it 2 and drops it 2 over
        // the same 0.4 s to make an arc; track 2 squashes and stretches for 0.7 s in all, and
        // track 3 refreshes the shadow on each step of the flight.
        RedTween.Set set = RedTween.CreateSet("spitOut");
        set.Track().AddMoveTo(obj.MoveTarget, pos, 0.4f, EaseType.Linear);

        set.AddTrack(1).AddMoveToModifier(obj.MoveTarget, new Vector3(0f, 2f, 0f), 0.2f, EaseType.EaseOutCubic);
        set.AddTrack(1).AddMoveToModifier(obj.MoveTarget, new Vector3(0f, -2f, 0f), 0.2f, EaseType.EaseInQuart);

        set.AddTrack(2).AddScaleTo(obj.MoveTarget, new Vector3(1f, 0.8f, 1f), 0.25f, EaseType.EaseOutQuad);
        set.AddTrack(2).AddScaleTo(obj.MoveTarget, new Vector3(1f, 1.2f, 1f), 0.15f, EaseType.EaseInOutQuad);
        set.AddTrack(2).AddScaleTo(obj.MoveTarget, new Vector3(1f, 0.7f, 1f), 0.15f, EaseType.EaseInOutQuad);
        set.AddTrack(2).AddScaleTo(obj.MoveTarget, new Vector3(1f, 1.1f, 1f), 0.1f, EaseType.EaseInOutQuad);
        set.AddTrack(2).AddScaleTo(obj.MoveTarget, new Vector3(1f, 1f, 1f), 0.05f, EaseType.EaseInOutQuad);

        set.AddTrack(3).AddStepFunction((value) => {
            obj.ShadowManager.UpdateShadow(false);
        }, 0.4f, EaseType.Linear);

        set.SetEndAction(() => {
            obj.UpdateSpriteOrder();
            obj.ShadowManager.UpdateShadow(false);

            // Releases the object from whatever intercept holds it, which must be non-null at this
            // point.
            obj.InterceptedBy.ReleaseObject();
        });

        set.Play();
    }

    /// <summary>
    /// Acts only on treasures that report IsInChest and that this chest spawned itself.
    /// </summary>
    public void RemoveTreasure(HabitatTreasure addedTreasure) {
        Debug.Log("TreasureRemoved");
        if (!addedTreasure.IsInChest) {
            return;
        }

        if (!_instantiatedTreasures.Contains(addedTreasure)) {
            return;
        }

        _hasTreasure = false;

        // Only one object is removed per call; for example with TreasureMax 3 and a count of 4,
        // the oldest is removed and the count drops back to 3.
        if (_map.GetSpawnCount(Spawner) > TreasureMax) {
            _map.RemoveOldestSpawnObject(Spawner, true, null);
        }
    }

    public void EatObject(EnvObject obj) {
        // Blocks Select until the clam animation finishes, whichever branch runs.
        _ready = false;
        //if it belongs to a spawnset it WAS a magic chest treasure and we don't want to bounce it.
        if (obj.BelongsToSpawnSet) {
            // Spawned treasures get the normal swap, and the eaten one is removed 0.2 s into it.
            CloseChest();
            RedTween.Wait(0.2f, () => { obj.RemoveFromScene(); });

            return;
        }

        // Other objects get the same clam animation without a swap: they are hidden at 0.18 s and
        // spat back out at 1.15 s, the moment CloseChest would open.
        Clam.Reset();
        Clam.PlayAnimation("closed", false, () => {
            Clam.PlayAnimation("change", false, () => {
                _ready = true;
            });
        });

        RedTween.Wait(0.18f, () => { obj.Container.gameObject.SetActive(false); });

        RedTween.Wait(1.15f, () => { RejectObject(obj); });

        if (Sound != SoundId.Unkknown) {
            Managers.SoundManager.PlaySound(Sound);
        }
    }
}
