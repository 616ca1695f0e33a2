/*
 * Sets the camera's field of view once at start from the screen aspect type reported by
 * Managers.Game: tablet, phone, or XFOV for any other type.
 */
using UnityEngine;

public class CameraFOVAdjust : MonoBehaviour
{

    public Camera Cam;

    public float TabletFOV;
    public float PhoneFOV;
    public float XFOV;

    private Vector3 _origin;


    void Start()
    {

        _origin = Cam.transform.position;
        SetUpFOV();
    }



    void Update()
    {

    }



    /// <summary>
    /// Leaves the field of view untouched when no game manager exists.
    /// </summary>
    void SetUpFOV()
    {
        if (Managers.Game == null)
            return;

        
        if (Managers.Game.ScreenType == ScreenAspectType.Tablet)
        {
            Cam.fieldOfView = TabletFOV;
        }
        else if (Managers.Game.ScreenType == ScreenAspectType.Phone)
        {
            Cam.fieldOfView = PhoneFOV;
        }
        else
        {
            Cam.fieldOfView = XFOV;
        }
    }
}
