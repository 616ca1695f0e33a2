/*
 * Shows one of a list of objects at a time and moves to the next on each tap, keeping the shown
 * index for saving and restoring. When AllowNone is set, the cycle includes a state at index -1 in
 * which nothing is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class HabitatTapToCycle : Touchable {
    public List<GameObject> Objects;
    public int StartItem;
    public bool AllowNone;

    private int _currentItem;

    protected override void Start() {
        // If StartItem is outside the list, everything stays hidden and the index stays at -1.
        _currentItem = -1;

        for (int i = 0; i < Objects.Count; i++) {
            if (i == StartItem) {
                Objects[i].SetActive(true);
                _currentItem = i;
            } else {
                Objects[i].SetActive(false);
            }
        }

        base.Start();
    }

    protected override void Activate(Vector3 position, Vector3 hitPoint, ActivateType type) {
        int lastItem = _currentItem;
        // With three objects the order is 0, 1, 2, then -1 (nothing shown) when AllowNone is set,
        // otherwise back to 0; from -1 the increment gives 0.
        if (_currentItem == Objects.Count - 1) {
            if (AllowNone) {
                lastItem = -1;
            } else {
                lastItem = 0;
            }
        } else {
            lastItem++;
        }

        if (_currentItem >= 0) {
            Objects[_currentItem].SetActive(false);
        }

        if (lastItem >= 0) {
            Objects[lastItem].SetActive(true);
        }

        _currentItem = lastItem;
    }

    public override void ApplySaveSettings(string settings) {
        int newSetting = Utils.StringToInt(settings);
        // Only indexes 0 to Count-1 are applied, so a saved -1 is ignored and whatever Start chose
        // stays shown.
        if (newSetting < 0 || newSetting >= Objects.Count) {
            return;
        }

        if (_currentItem >= 0) {
            Objects[_currentItem].SetActive(false);
        }

        Objects[newSetting].SetActive(true);
        _currentItem = newSetting;
    }

    public override HabitatTouchableData GetTouchableData() {
        // The index is saved as text, -1 when nothing is shown.
        var o = new HabitatTouchableData(Tag, _currentItem.ToString());

        return o;
    }
}
