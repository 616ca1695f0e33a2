using UnityEngine;

/// <summary>
/// Carries the ID of a scene object's container. EnvObject saves the container's GameObject name
/// and destroys the container on removal.
/// </summary>
public class EnvObjectContainer : MonoBehaviour
{
    public string ID;

    // Use this for initialization
    void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}

[System.Serializable]
public class ParentCreationData
{
    public Vector3 position;
}
