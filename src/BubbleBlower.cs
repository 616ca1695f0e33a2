/*
 * Makes a tappable bubble blower: a tap plays a one-shot release that falls back to the looping
 * idle, spawns bubbles and briefly locks out taps.
 */
using UnityEngine;

using Red;

public class BubbleBlower : Touchable {
    public SpineUtil SpineBlower;
    public GameObject BubblesFX;
    private bool _ready;

    // Use this for initialization
    protected override void Start () {
        base.Start ();
        _ready = true;
        Reset ();
    }

    // Update is called once per frame
    void Update () {

    }

    void OnDestroy () {
        RedTween.KillTweensWithTag( "blowBubbles" );
        RedTween.KillTweensWithTag( "react" );
    }

    protected override void Activate (Vector3 position, Vector3 hitpoint, ActivateType type) {
        if (!_ready) {
            return;
        }
        // Cleared only by the 0.4 s timer below, so taps inside that window are dropped however
        // long the release animation runs.
        _ready = false;

        SpineBlower.PlayAnimation ("release", false, Reset, 0.8f);
        // Bubbles appear 0.1 s into the release and are destroyed 5 s later; both timers carry the
        // blowBubbles tag that OnDestroy kills.
        RedTween.Wait( 0.1f, () => {
            GameObject bubbs = Instantiate (BubblesFX, transform);
            bubbs.SetActive (true);
            RedTween.Wait (5f, () => {
                Destroy (bubbs);
            }, "blowBubbles");
        }, "blowBubbles");

        RedTween.Wait (0.4f, () => {
            _ready = true;
        }, "react");
    }

    private void Reset () {
        SpineBlower.PlayAnimation ("idle", true, null, 0.6f);
    }
}
