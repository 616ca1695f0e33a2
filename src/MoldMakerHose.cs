/*
 * Drives one dye hose. Start builds a spawn pool and paints the hose, nozzle and chamber sprites.
 * Each OnTap fires the animator's "Fire" trigger and spawns a spray effect from that pool at
 * SprayFXPos. OnDestroy tears down everything the pool created, and tapping relies on Start having
 * created the pool first.
 */
using Red;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// MoldMakerHose
/// </summary>
public class MoldMakerHose : MonoBehaviour
{
    [Header("Settings:")]
    public MoldMakerColorKind ColorKind;

    [Header("References:")]
    public Animator AnimatorRef;
    public Transform SprayFXPos;
    public SimpleEffect SprayFXPrefab;
    public SpriteRenderer HoseFill;
    public SpriteRenderer NosselFill;
    public SpriteRenderer ChamberFill;

    //
    // Internal
    //
    SpawnPool _spraySpawnPool;

    //
    // Public
    //
    public Color HoseColor = Color.white;

    public Color ChamberColor = Color.white;

    /// <summary>
    /// Setup
    /// </summary>
    private void Start()
    {
        // The pool must exist before any OnTap. The fills are painted once here, and the hose and
        // nozzle share HoseColor while the chamber takes ChamberColor.
        _spraySpawnPool = new SpawnPool();

        //
        HoseFill.color = NosselFill.color = HoseColor;
        ChamberFill.color = ChamberColor;
    }

    /// <summary>
    /// OnDestroy is called when the MonoBehaviour will be destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Kill our pool!
        if (_spraySpawnPool != null)
        {
            _spraySpawnPool.DestroyAll();
        }
    }

    /// <summary>
    /// Tap event
    /// </summary>
    public void OnTap()
    {
        AnimatorRef.SetTrigger("Fire");
        SpawnSprayFX();
    }

    /// <summary>
    /// Spawn the spray fx.
    /// </summary>
    private void SpawnSprayFX()
    {
        var obj = _spraySpawnPool.Spawn(SprayFXPrefab.gameObject);

        if (obj)
        {
            var effect = obj.GetComponent<SimpleEffect>();
            if (effect)
            {
                // A pooled effect may be reused from any pose. Parenting with worldPositionStays
                // false and then zeroing the local position and rotation puts it exactly on the
                // nozzle.
                effect.transform.SetParent(SprayFXPos, false);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
                effect.Setup(_spraySpawnPool);
            }
        }

    }
}
