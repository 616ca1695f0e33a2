using UnityEngine;

/// <summary>
/// Empty base component for habitats.
/// </summary>
public class HabitatBase : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        
    }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update ()
    {
        
    }
}
