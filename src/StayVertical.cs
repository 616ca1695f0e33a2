/*
 * Zeroes the object's world rotation every frame, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StayVertical : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        gameObject.transform.eulerAngles = Vector3.zero;
    }
}
