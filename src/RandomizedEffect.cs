using System.Collections.Generic;
using UnityEngine;

public class RandomizedEffect : BaseSpawnEffect
{
    // The list of prefab effects this effect will spawn
    public List<GameObject> EffectPrefabs;
    public List<GameObject> SubEffectPrefabs;

    // An offset to apply during generation of the sub effects based on a hash algorithm
    public Vector2 SubEffectOffsetRange;

    // The spawned effect object
    private GameObject _spawnedEffectObj;
    private GameObject _spawnedSubEffectObj;

    // The draw order of the effect
    private int _drawOrder;

    //--------------------------------------------------
    private void Start()
    {
        DoSpawn();
    }

    public override void Init(Vector3 screenPos, int drawOrder)
    {
        _drawOrder = drawOrder;
    }

    /// <summary>
    /// Generates a random spawn effect
    /// </summary>
    private void DoSpawn()
    {
        // This fallback is used only when no surface exists.
        int assignedRandom = Random.Range(0, int.MaxValue);

        // Check for surface grid... We'll pull a random value from the surface seed
        SurfaceManager surface = Managers.Game.Surface;
        if (surface != null)
        {
            // Get Grid-based Value from position
            int gridIndex = surface.Effects.GetGridIndex(transform.localPosition);
            // The seed comes from the grid cell, so the same cell always picks the same prefab and
            // offset, including after reload. Abs(int.MinValue) stays negative.
            assignedRandom = Mathf.Abs(Hash(gridIndex));
        }

        _spawnedEffectObj = SpawnRandomEffect(assignedRandom, EffectPrefabs);

        int _drawOrderOffset = 1;
        // Sub-effects draw one order above the main effect, so they appear in front of it.
        _spawnedSubEffectObj = SpawnRandomEffect(assignedRandom, SubEffectPrefabs, SubEffectOffsetRange, _drawOrderOffset);
    }

    /// <summary>
    /// Spawns a random effect, choosing it from the input list
    /// </summary>
    /// <param name="hashValue">The randomized seed to use for generation</param>
    /// <param name="prefabs">The list of prefabs to draw from</param>
    /// <param name="drawOrderOffset">To inject another effect into renderer front/backing</param>
    /// <returns>The spawned effect game object, NULL if failed</returns>
    private GameObject SpawnRandomEffect(int hashValue, List<GameObject> prefabs, Vector2 offsetRange = new Vector2(), int drawOrderOffset = 0)
    {
        GameObject result = null;
        if (prefabs.Count > 0)
        {
            // A negative hashValue would give a negative index here.
            int randIndex = hashValue % prefabs.Count;
            GameObject prefab = prefabs[randIndex];

            // No Prefab?
            if (prefab == null)
            {
                return null;
            }

            result = Instantiate(prefab, transform);

            // Apply sub-offset value (if present)
            if (offsetRange != Vector2.zero)
            {
                // hash into a 5x5 grid... our offset range realistically won't be larger than this.  If it is, 
                // we need to adjust the code to get the total number of offset granularity for the hash
                int numHashes = 5;
                // Both axes come from one value. For example, 17 → column 2, row 3 → fractions 0.4
                // and 0.6 of the range between -range and +range. The value +range itself is never
                // reached.
                int subHash = hashValue % (numHashes * numHashes);
                float remX = (subHash % numHashes) / (float)numHashes;
                float remY = (subHash / numHashes) / (float)numHashes;

                float randX = Mathf.Lerp(-offsetRange.x, offsetRange.x, remX);
                float randY = Mathf.Lerp(-offsetRange.y, offsetRange.y, remY);

                Vector3 subOffset = new Vector3(randX, randY, 0);
                result.transform.position += subOffset;
            }

            // Init our object
            BaseSpawnEffect spawnEffect = result.GetComponent<BaseSpawnEffect>();
            if (spawnEffect != null)
            {
                spawnEffect.Init(transform.localPosition, _drawOrder + drawOrderOffset);
            }
        }

        return result;
    }

    /// <summary>
    /// Generates a 32 bit hash from the input 32 bit seed
    /// </summary>
    /// <param name="x">The input seed</param>
    /// <returns>The generated hash value</returns>
    private int Hash(int x)
    {
        // Integer-mixing hash. Multiplying wraps silently in unchecked C#, and >> is an arithmetic
        // shift for int.
        x = ((x >> 16) ^ x) * 0x45d9f3b;
        x = ((x >> 16) ^ x) * 0x45d9f3b;
        x = (x >> 16) ^ x;
        return x;
    }
}
