/*
 * Spawns a one-shot hit animation at the touched point each time the crystal is activated.
 */
using UnityEngine;

using Red;

public class CrystalHit : Touchable {
    public GameObject HitSpine;

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {

    }

    protected override void Activate (Vector3 position, Vector3 hitPoint, ActivateType type) {
        GameObject hit = Instantiate (HitSpine, transform);
        if (hit == null) {
            return;
        }
        hit.SetActive (true);
        // The copy is a child of the crystal, lifted 0.2 above the hit point, and is destroyed
        // when its non-looping hit animation ends.
        hit.transform.position = hitPoint + new Vector3 (0, 0.2f, 0);
        SpineUtil hitSpine = hit.GetComponent<SpineUtil> ();
        hitSpine.PlayAnimation ("hit", false, () => {
            Destroy (hit);
        });;
    }
}
