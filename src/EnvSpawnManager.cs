/*
 * Creates EnvObject instances from prefabs and, for named spawners, groups them in SpawnSet lists
 * so they can be counted, removed by reference or removed oldest first. Both spawn paths
 * instantiate the prefab under the given parent and zero the root position. They then find the
 * EnvObject anywhere in the new hierarchy, place its MoveTarget at the requested position and
 * initialize it with the shared map. The named path also registers the object with its SpawnSet
 * and hands that set back through SetSpawner. Each named spawn or removal that reaches its set
 * logs the full grouped list.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Red;

public class EnvSpawnManager
{
    private EnvironmentMap _map;
    /// <summary>
    /// Keyed by spawner name; a set is created the first time SpawnObject is called with that name
    /// and is never removed here.
    /// </summary>
    private Dictionary<string, SpawnSet> _spawners = new Dictionary<string, SpawnSet>();

    public EnvSpawnManager(EnvironmentMap map)
    {
        _map = map;
    }

    public EnvObject SpawnObject(GameObject prefab, Vector3 position, Transform parent)
    {
        GameObject go = GameObject.Instantiate(prefab, parent);

        if (go == null)
            return null;

        // The root sits at the world origin; the requested position goes to MoveTarget instead,
        // once the EnvObject is found.
        go.transform.position = Vector3.zero;

        go.name = prefab.name;
        go.SetActive(true);

        // Searches the whole new hierarchy, so the EnvObject may sit on a child of the prefab
        // root.
        EnvObject env = go.GetComponentInChildren<EnvObject>();

        // A prefab without an EnvObject is destroyed again so no stray instance remains, and the
        // caller gets null.
        if (env == null)
        {
            Debug.LogError("The object: " + prefab.name + " is not an EnvObject");
            GameObject.Destroy(go);
            return null;
        }

        env.MoveTarget.transform.position = position;
        env.Initialize(_map);

        return env;
    }

    public EnvObject SpawnObject(string spawner, GameObject prefab, Vector3 position, Transform parent)
    {
        if (!_spawners.ContainsKey(spawner))
        {
            _spawners.Add(spawner, new SpawnSet(spawner));
        }

        GameObject go = GameObject.Instantiate(prefab, parent);

        if (go == null)
            return null;

        go.transform.position = Vector3.zero;
        go.SetActive(true);

        EnvObject env = go.GetComponentInChildren<EnvObject>();

        if (env == null)
        {
            Debug.LogError("The object: " + prefab.name + " is not an EnvObject");
            GameObject.Destroy(go);
            return null;
        }

        env.MoveTarget.transform.position = position;
        // Registration comes before Initialize and SetSpawner; AddObject also renames the object's
        // Container with the set name, prefab name and a running count.
        _spawners[spawner].AddObject(env, prefab.name);
        env.Initialize(_map);
        env.SetSpawner(_spawners[spawner]);

        PrintSpawnedObjects();
        return env;
    }

    public void RemoveObject(string spawner, EnvObject obj, bool destroy, System.Action endAction = null)
    {
        if (!_spawners.ContainsKey(spawner))
        {
            Debug.LogError("Cannot remove Object: " + obj.name + " it's spawner: " + spawner + " does not exist");
            return;
        }

        _spawners[spawner].RemoveObject(obj, destroy, endAction);

        PrintSpawnedObjects();
    }

    public void RemoveOldestObject(string spawner, bool destroy, System.Action endAction = null)
    {
        if (!_spawners.ContainsKey(spawner))
        {
            Debug.LogError("Cannot remove Object: it's spawner: " + spawner + " does not exist");
            return;
        }

        _spawners[spawner].RemoveOldestObject(destroy, endAction);

        PrintSpawnedObjects();
    }

    /// <summary>
    /// An unknown spawner name gives 0 without creating a set.
    /// </summary>
    public int GetCount(string spawner)
    {
        if (!_spawners.ContainsKey(spawner))
        {
            return 0;
        }

        return _spawners[spawner].Count;
    }

    public void PrintSpawnedObjects()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("--- SPAWNED OBJECT LIST ---");

        foreach (KeyValuePair<string, SpawnSet> pair in _spawners)
        {
            sb.AppendLine("Spawner " + pair.Key + ":");

            for (int i = 0; i < pair.Value.Objects.Count; ++i)
            {
                // Each object is listed by its Container name, as numbered by AddObject.
                sb.AppendLine("    " + pair.Value.Objects[i].Container.gameObject.name);
            }
        }

        Debug.Log(sb.ToString());
    }
}
