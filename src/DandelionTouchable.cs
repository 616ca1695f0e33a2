/*
 * Plays a dandelion burst on tap, spawns a puff effect destroyed after 4.9 s and replays the idle
 * animation after 3 s.
 */
using UnityEngine;

using Red;

public class DandelionTouchable : Touchable {
    public SpineUtil DandeSpine;
    public GameObject PuffTemplate;
    private bool _ready;

    // Use this for initialization
    protected override void Start () {
        _ready = true;
    }

    // Update is called once per frame
    void Update () {

    }

    protected override void Activate (Vector3 position, Vector3 hitPoint, ActivateType type) {
        if (!_ready) {
            return;
        }
        // Taps are ignored until the explode animation ends; the end of the idle animation sets
        // the flag again too.
        _ready = false;
        DandeSpine.PlayAnimation ("dandelion_explode", false, () => {
            _ready = true;
        });

        GameObject puff = Instantiate (PuffTemplate, transform);
        puff.SetActive (true);
        RedTween.Wait (4.9f, () => {
            Destroy (puff);
        });

        RedTween.Wait (3f, () => {
            DandeSpine.PlayAnimation ("dandelion_idle", false, () => {
                _ready = true;
            });
        });

    }

}
