/*
 * Breaks a crate when it is hit nearly head-on along negative x. It pushes nearby rigidbodies that
 * sit above it with an explosion force, swaps the crate mesh for a destroy effect, plays one
 * random sound and removes its own rigidbody and box collider.
 */
using UnityEngine;


public class DashCrate : DashInteractable
{
    private Rigidbody _rigidBody;

    [SerializeField]
    private GameObject _crateGeometry;

    [SerializeField]
    private GameObject _destroyEffect;

    [SerializeField]
    private float _force = 1000;

    [SerializeField]
    private AudioClip[] _soundOptions = {};

    private void Awake()
    {
        _rigidBody = GetComponent<Rigidbody>();
    }

    public override void Collide(Vector3 normal)
    {
        // Only contacts whose normal has x below -0.9 count; glancing or other-direction hits
        // leave the crate intact.
        if (normal.x < -0.9f)
        {
            // The search centre is jittered by up to half a unit on each axis, while the force
            // itself is applied from the crate's own position.
            Vector3 explosionPos = transform.position + new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f);
            float dist = 5;

            Collider[] colliders = Physics.OverlapSphere(explosionPos, dist);
            foreach (Collider hit in colliders)
            {
                Rigidbody rb = hit.GetComponent<Rigidbody>();
                if (rb != null && rb != _rigidBody)
                {
                    // Only bodies higher than this crate are pushed, with an upwards modifier of
                    // 3, so crates stacked on top are thrown up.
                    if (rb.position.y > _rigidBody.position.y)
                    {
                        rb.AddExplosionForce(_force, transform.position, dist, 3.0f);
                    }
                }
            }

            _destroyEffect.SetActive(true);
            _crateGeometry.SetActive(false);

            if (_soundOptions != null && _soundOptions.Length > 0)
            {
                Managers.SoundManager.PlaySoundOld(_soundOptions[Random.Range(0, _soundOptions.Length)], 1.0f);
            }

            Destroy(_rigidBody);
            Destroy(GetComponent<BoxCollider>());
        }
    }
}
