/*
 * Pools GameObject instances by prefab name. Spawn reuses an inactive instance from that name's
 * list, or instantiates and records a new one, then activates it. Despawn only deactivates, so the
 * instance stays in its list and is free for reuse. DespawnAll deactivates every recorded
 * instance, while DestroyAll destroys them and starts an empty dictionary.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class SpawnPool
{
    /// <summary>
    /// The key is the prefab's name, so two prefabs with the same name share one list.
    /// </summary>
    private Dictionary<string, List<GameObject>> _spawns = new Dictionary<string, List<GameObject>>();
    public SpawnPool()
    {
        _spawns = new Dictionary<string, List<GameObject>>();
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made by callers affect the pool.
    /// </summary>
    public Dictionary<string, List<GameObject>> Spawns
    {
        get
        {
            return _spawns;
        }
    }

    public GameObject Spawn(GameObject Prefab)
    {
        if (Prefab == null)
        {
            Debug.LogErrorFormat("{0} : Prefab undefined!", this);
            return null;
        }

        GameObject spawn = GetSpawn(Prefab);
        if (spawn == null)
        {
            spawn = CreateSpawn(Prefab);
        }

        if(spawn != null)
        {
            spawn.SetActive(true);
        }

        return spawn;
    }

    public void Despawn(GameObject instance)
    {
        if (instance != null)
        {
            instance.SetActive(false);
        }
    }

    public void DespawnAll()
    {
        foreach (KeyValuePair<string, List<GameObject>> spawnedType in _spawns)
        {
            if (spawnedType.Value == null)
                continue;

            List<GameObject> spawns = spawnedType.Value;
            for (int i = 0; i < spawns.Count; ++i)
            {
                if (spawns[i] != null)
                {
                    Despawn(spawns[i]);
                }
            }
        }
    }

    public void DestroyAll()
    {
        foreach (KeyValuePair<string, List<GameObject>> spawnedType in _spawns)
        {
            if (spawnedType.Value == null)
                continue;

            List<GameObject> spawns = spawnedType.Value;
            for (int i = 0; i < spawns.Count; ++i)
            {
                if (spawns[i] != null)
                {
                    GameObject.Destroy(spawns[i]);
                }
            }
        }

        _spawns = new Dictionary<string, List<GameObject>>();
    }


    public GameObject[] GetAllActive(GameObject Prefab)
    {
        List<GameObject> poolObject = null;
        List<GameObject> objects = new List<GameObject>();
        // Active means activeSelf, so an instance switched on under an inactive parent still
        // counts.
        if (_spawns.TryGetValue(Prefab.name, out poolObject) && poolObject.Count > 0)
        {
            for (int i = 0; i < poolObject.Count; i++)
            {
                if (poolObject[i] != null && poolObject[i].activeSelf)
                {
                    objects.Add(poolObject[i]);
                }
            }
        }

        return objects.ToArray();
    }

    private GameObject GetSpawn(GameObject Prefab)
    {
        GameObject spawn = null;

        List<GameObject> poolObject = null;
        // The first inactive instance that has not been destroyed is free; destroyed entries
        // compare equal to null in Unity and are skipped.
        if (_spawns.TryGetValue(Prefab.name, out poolObject) && poolObject.Count > 0)
        {
            for (int i = 0; i < poolObject.Count; i++)
            {
                if (poolObject[i] != null && !poolObject[i].activeSelf)
                {
                    spawn = poolObject[i];
                    break;
                }
            }
        }

        // TryGetValue leaves poolObject null when the name is new, so an empty list is added
        // before the new instance is stored in it.
        if(poolObject == null)
        {
            _spawns.Add(Prefab.name, new List<GameObject>());
        }

        if (spawn == null)
        {
            spawn = CreateSpawn(Prefab);
            _spawns[Prefab.name].Add(spawn);
        }

        return spawn;
    }

    private GameObject CreateSpawn(GameObject Prefab)
    {
        // Instantiated without a parent, at the prefab's own position and rotation.
        GameObject spawn = GameObject.Instantiate(Prefab);
        return spawn;
    }
}
