/*
 * Gives a treasure a random tint before the base start. Every drag sends a moved signal and marks
 * it out of the chest; nothing shown sets it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class HabitatTreasure : EnvObject {
    public List<Color> Tints;
    public SpriteRenderer TreasureSprite;
    private bool _inChest = true;
    public bool IsInChest { get { return _inChest; } }


	protected override void Start () {
        if (Tints.Count > 0) {
            int index = Random.Range (0, Tints.Count);
            TreasureSprite.color = Tints[index];
        }

        base.Start ();
    }

    public override void StartDrag (Vector3 position) {
        base.StartDrag (position);
        Signal.Send<HabitatTreasure> (SignalType.HabitatTreasureMoved, this);
        _inChest = false;
    }
}
