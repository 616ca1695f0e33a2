/*
 * Knocks an object away at most once when hit nearly head-on along negative x. It shows a destroy
 * effect, fires an optional trigger on every child Animator, spins and launches the first child
 * rigidbody, and plays one random sound.
 */
using UnityEngine;


public class DashDestructable : DashInteractable
{
    private Rigidbody _rigidBody;

    [SerializeField]
    private string _animationTrigger;

    [SerializeField]
    private GameObject _destroyEffect;

    [SerializeField]
    private float _force = 1500;

    [SerializeField]
    private float _torque = 200;

    [SerializeField]
    private AudioClip[] _soundOptions = { };

    private bool _hasBeenHit;

    private void Awake()
    {
        _rigidBody = GetComponentInChildren<Rigidbody>();
    }

    public override void Collide(Vector3 normal)
    {
        // _hasBeenHit makes every contact after the first a no-op.
        if (normal.x < -0.9f && !_hasBeenHit)
        {
            _destroyEffect.SetActive(true);

            if (!string.IsNullOrEmpty(_animationTrigger))
            {
                Animator[] anims = GetComponentsInChildren<Animator>();
                for (int i = 0; i < anims.Length; ++i)
                {
                    anims[i].SetTrigger(_animationTrigger);
                }
            }

            _rigidBody.AddTorque(new Vector3(0, _torque, 0));
            // The impulse direction is about (0.5, 0.25, -0.5), with up to 0.05 extra on x and z,
            // times _force. At 1500 that is roughly 750 along x, 375 up and 750 along -z.
            _rigidBody.AddForce(new Vector3(0.5f + Random.value * 0.05f, 0.25f, -0.5f - Random.value * 0.05f) * _force, ForceMode.Impulse);

            _hasBeenHit = true;

            if (_soundOptions != null && _soundOptions.Length > 0)
            {
                Managers.SoundManager.PlaySoundOld(_soundOptions[Random.Range(0, _soundOptions.Length)], 1.0f);
            }
        }
    }
}
