/*
 * Shows each eye spine in list order on activation, staggered by Interval, and hides each again
 * when its animation ends.
 */
using System.Collections.Generic;
using UnityEngine;

using Red;

public class JungleEyes : Touchable {
    public List<SpineUtil> Eyes;
    public float Interval;
    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update () {

    }

    protected override void Activate (Vector3 position, Vector3 hitPoint, ActivateType type) {
        for (int i = 0; i < Eyes.Count; i++) {
            // Copies i so each delayed callback plays its own eye; eye i starts after Interval * i
            // seconds.
            int index = i;
            RedTween.Wait (Interval * index, () => {
                PlayEyes (Eyes [index]);
            });
        }
    }

    private void PlayEyes (SpineUtil spine) {
        spine.gameObject.SetActive (true);
        spine.PlayAnimation ("animation", false, () => {
            spine.gameObject.SetActive (false);
        });
    }
}
