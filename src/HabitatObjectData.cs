using UnityEngine;

/// <summary>
/// Plain serializable record for one placed habitat object; FromSpawner and Spawner decide whether
/// it is saved with the spawner manager.
/// </summary>
[System.Serializable]
public class HabitatObjectData
{
    // The key to get the prefab from the resource manager
    public string Prefab;

    public string Spawner;      // The name of the spawner holding it, if it is from a spawner

    public Vector3 Position;    // The position
    public Vector3 Orientation; // Tilt of the item from UP

    // Additional data stored by the object
    public string StateData;

    // Indicates if this object data is from & to be saved with the spawner manager
    public bool FromSpawner;    

    /// <summary>
    /// Constructor.
    /// </summary>
    public HabitatObjectData(string prefab, Vector3 pos, Vector3 angles, string other, bool spawned = false, string spawner = "")
    {
        // Spawner defaults to an empty string, so an object with no spawner still has a non-null
        // name.
        Prefab = prefab;
        Position = pos;
        Orientation = angles;
        StateData = other;
        FromSpawner = spawned;
        Spawner = spawner;
    }

    /// <summary>
    /// Used for logging only; shows the prefab key and world position.
    /// </summary>
    public override string ToString()
    {
        return Prefab + " - at: " + Position;
    }
}
