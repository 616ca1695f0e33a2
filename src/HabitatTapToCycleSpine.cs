/*
 * Cycles one Spine object through a list of animation names, moving on at each tap and keeping the
 * index for saving and restoring; unlike the object cycler it has no empty state, and StartItem
 * must be a valid index into Anims.
 */
using System.Collections.Generic;
using UnityEngine;

public class HabitatTapToCycleSpine : Touchable {
    public SpineUtil Anim;
    public List<string> Anims;
    public int StartItem;
    public bool LoopAnims;

    private int _currentItem;

    protected override void Start() {
        _currentItem = StartItem;
        Anim.PlayAnimation(Anims[_currentItem], LoopAnims);

        base.Start();
    }

    protected override void Activate(Vector3 position, Vector3 hitPoint, ActivateType type) {
        int lastItem = _currentItem;
        // With three animations the order is 0, 1, 2, then back to 0.
        if (_currentItem == Anims.Count - 1) {
            lastItem = 0;
        } else {
            lastItem++;
        }

        _currentItem = lastItem;
        Anim.PlayAnimation(Anims[_currentItem], LoopAnims);
    }

    public override void ApplySaveSettings(string settings) {
        int newSetting = Utils.StringToInt(settings);
        // An out-of-range saved index is ignored, and the current animation keeps playing.
        if (newSetting < 0 || newSetting >= Anims.Count) {
            return;
        }

        _currentItem = newSetting;
        Anim.PlayAnimation(Anims[_currentItem], LoopAnims);
    }

    public override HabitatTouchableData GetTouchableData() {
        var o = new HabitatTouchableData(Tag, _currentItem.ToString());

        return o;
    }
}
