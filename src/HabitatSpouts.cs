/*
 * Groups HabitatSpout objects, links each one back to this controller at start, and keeps at most
 * one spout running by turning the others off whenever one turns on. Engage seats a character on a
 * spout, and Disengage asks every spout to release it and finishes only when all have answered.
 * The group stops accepting engagement once every spout is occupied.
 */
using System.Collections.Generic;
using UnityEngine;

public class HabitatSpouts : EnvObject {
    public List<HabitatSpout> Spouts = new List<HabitatSpout>();

    public override bool Engageable {
        get {
            if (IsFull) {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// True when no spout is free, and also when the list is empty.
    /// </summary>
    public bool IsFull {
        get {
            for (int i = 0; i < Spouts.Count; i++) {
                if (!Spouts[i].IsOccupied) {
                    return false;
                }
            }

            return true;
        }
    }

    protected override void Start() {
        base.Start();

        for (int i = 0; i < Spouts.Count; i++) {
            Spouts[i].SetControl(this);
        }
    }

    void Update() {
    }

    public void TurnOnSpout(HabitatSpout spout) {
        for (int i = 0; i < Spouts.Count; i++) {
            if (Spouts[i] != spout && Spouts[i].IsOn) {
                Spouts[i].TurnOff(false);
            }
        }
    }


    public override void Engage(Character character, bool immediate) {
        base.Engage(character, immediate);

        // A spout already holding this character wins at once; otherwise the nearest free spout
        // within 100 units is chosen, so free spouts at 3 and 7 units give the one at 3, and if
        // none is free or near enough no spout is set.
        float minDistance = 100f;

        int dragSpoutIndex = -1;

        for (int i = 0; i < Spouts.Count; i++) {
            if (Spouts[i].OccupyingPet == character) {
                minDistance = 0f;
                dragSpoutIndex = i;
                break;
            }

            if (!Spouts[i].IsOccupied) {
                float dist = Vector3.Distance(character.transform.position, Spouts[i].transform.position);
                if (dist < minDistance) {
                    minDistance = dist;
                    dragSpoutIndex = i;
                }
            }
        }

        if (dragSpoutIndex < 0) {
            return;
        }

        Spouts[dragSpoutIndex].SetCharacter(character, immediate);
    }


    public override void Disengage(Character character, bool immediate, System.Action endAction) {
        // Every spout calls back, a free one at once and the occupied one after its hop-off, so
        // with three spouts the third callback brings the count to zero and runs FinishDisengage
        // once.
        int handledCount = Spouts.Count;
        for (int i = 0; i < Spouts.Count; i++) {
            Spouts[i].RemoveCharacter(character, immediate, () => {
                handledCount--;
                if (handledCount <= 0) {
                    FinishDisengage(character, immediate, endAction);
                    UnityEngine.Debug.Log("All Done!");
                }
            });
        }
    }

    public Vector3 GetJumpOffTarget(EnvObject obj) {
        if (obj == null) {
            // Without an object to place, the controller's own position is the landing point.
            return gameObject.transform.position;
        }

        return _map.PickDropTarget(obj, gameObject.transform.position, 2f);
    }
}
