using UnityEngine;

public class CogBehavior : MonoBehaviour
{
    public float RPM;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // RPM * 360 degrees / 60 seconds = RPM * 6 degrees per second. For example, 10 RPM turns
        // 60 degrees a second.
        float fResults = Time.deltaTime * RPM * 6;
		transform.Rotate(new Vector3(0, 0, fResults));
    }
}
