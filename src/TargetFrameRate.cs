/*
 * Requests 60 frames per second, with vsync on every blank, at wake.
 */
using UnityEngine;

public class TargetFrameRate : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 1;
    }

}
