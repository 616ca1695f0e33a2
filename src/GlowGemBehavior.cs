using UnityEngine;

/// <summary>
/// Brightens a glow sprite on each tap and fades it out over time. Activate adds IntensityPerTap
/// and spawns a hit animation. Update subtracts 35 per second and maps intensity to alpha, then
/// hides the glow once intensity reaches zero.
/// </summary>
public class GlowGemBehavior : Touchable {
    public SpriteRenderer Glow;
    public GameObject HitSpine;
    public float IntensityPerTap;
    public float MaxIntensity;

    private float _intensisty;
    private bool _active;
    /// <summary>
    /// With IntensityPerTap 20, a single tap fades out in about 20 / 35 ≈ 0.57 s.
    /// </summary>
    private float _fadeRate = 3.5f * 10;
    // Use this for initialization
    protected override void Start () {
        base.Start ();
        _intensisty = 0;
    }

    // Update is called once per frame
    void Update () {
        if (!_active) {
            return;
        }
        _intensisty -= Time.deltaTime * _fadeRate;
        if (_intensisty <= 0) {
            _active = false;
            Glow.gameObject.SetActive (false);
            _intensisty = 0f;
            Glow.color = new Color (1, 1, 1, 0);
            return;
        }
        SetIntensity ();
    }

    private void SetIntensity () {
        // Example: intensity 50 with MaxIntensity 100 gives alpha 0.5; Activate adds without
        // capping at MaxIntensity.
        var alpha = (_intensisty / MaxIntensity);
        Glow.color = new Color (1, 1, 1, alpha);
    }

    protected override void Activate (Vector3 position, Vector3 hitPoint, ActivateType type) {
        base.Activate (position, hitPoint, type);
        Glow.gameObject.SetActive (true);
        _active = true;
        _intensisty += IntensityPerTap;
        PlayHitAnim (hitPoint);
    }

    private void PlayHitAnim (Vector3 hitPoint) {
        GameObject hit = Instantiate (HitSpine, transform);
        if (hit == null) {
            return;
        }
        hit.SetActive (true);
        // Same as the crystal: a child copy 0.2 above the hit point, destroyed when its hit
        // animation ends.
        hit.transform.position = hitPoint + new Vector3 (0, 0.2f, 0);
        SpineUtil hitSpine = hit.GetComponent<SpineUtil> ();
        hitSpine.PlayAnimation ("hit", false, () => {
            Destroy (hit);
        });
    }
}
