/*
 * Shakes a camera by tweening its position through random offsets and back, triggered by any tap,
 * any touch-down, or direct calls to Shake. Start resolves the camera, registers the matching
 * input listener, and sets a scale factor from the camera's projection so offsets look alike
 * across cameras. OnDestroy unregisters both listeners and kills tweens tagged "Shake". The
 * _active flag gates everything: it becomes true only once an input manager exists and a camera is
 * found.
 */
using System;
using UnityEngine;
using InputInterfaces;
using Red;


[RequireComponent(typeof(Camera))]
public class CameraShakeUtil : MonoBehaviour, ITapListener, IDownListener
{
    public enum ShakeActivateType
    {
        /// <summary>
        /// Custom registers no listener, so shakes happen only through calls to Shake.
        /// </summary>
        Custom,
        AnyTouch,
        AnyTap
    };


    public Camera CameraToShake;

    public ShakeActivateType ActivateOn;

    public bool Vibrate;

    [Range(0, 10)]
    public float Intensity;

    [Range(0,10)]
    public float Frequency;

    [Range(0, 10)]
    public float Durration;


    private bool _active;

    /// <summary>
    /// Multiplies every offset; Start sets it from the camera projection.
    /// </summary>
    private float _scaleFactor = 1;

    /// <summary>
    /// Position the current shake started from, restored if a new shake interrupts it.
    /// </summary>
    private Vector3 _shakeHome;

    private RedTween.Set _shakeSet;



    private void Start()
    {
        // Returning here leaves _active false, so the tap and down handlers do nothing and
        // OnDestroy skips listener removal.
        if (Managers.InputManager == null)
            return;


        _active = true;

        if(CameraToShake == null)
        {
            FindCamera();
        }

        if (!_active)
            return;


        if (ActivateOn == ShakeActivateType.AnyTap)
        {
            Managers.InputManager.AddTapListener(OnTap);
        }
        else if (ActivateOn == ShakeActivateType.AnyTouch)
        {
            Managers.InputManager.AddDownListener(OnDown);
        }


        // An orthographic size of 5 gives 0.25, and a perspective field of view of 60 gives 10 /
        // 60, about 0.17.
        if (CameraToShake.orthographic)
        {
            _scaleFactor = CameraToShake.orthographicSize / 20f;
        }
        else
        {
            _scaleFactor = 10f / CameraToShake.fieldOfView;
        }

    }


    private void OnDestroy()
    {
        if (!_active)
            return;

        // Both listeners are removed, whichever one Start added.
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(OnTap);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);

        RedTween.KillTweensWithTag("Shake");
    }




    private void FindCamera()
    {
        // With several cameras the first one returned is used; with none the component stays
        // inactive and Start registers nothing.
        Camera[] cameras = FindObjectsOfType<Camera>();
        if (cameras.Length == 0)
        {
            _active = false;
            return;
        }
        else if (cameras.Length == 1)
        {
            CameraToShake = cameras[0];
        }
        else
        {
            CameraToShake = cameras[0];
            return;
        }
    }



    private void Update()
    {

    }


    public void OnTap(Vector3 pos)
    {
        if (!_active)
            return;

        Shake();
        
    }


    public void OnDown(Vector3 pos)
    {
        if (!_active)
            return;

        Shake();
    }


    /// <summary>
    /// Builds a "Shake" tween set from the camera's position at call time; a shake of this one still
    /// running is stopped and its start position used instead. Each step lasts 0.1 /
    /// Frequency seconds, and the step count is Duration / step, rounded up. For example, Frequency
    /// 2 gives 0.05 s steps and Duration 1 gives 20 steps. Every branch ends back at the start
    /// position.
    /// </summary>
    public void Shake()
    {
        Debug.Log("Shake it");

        if (_shakeSet != null && _shakeSet.IsPlaying)
        {
            _shakeSet.Kill();
            CameraToShake.transform.position = _shakeHome;
        }

        RedTween.Set set = RedTween.CreateSet("Shake");
        _shakeSet = set;

        float seg = 0.1f / Frequency;
        int shakes = Mathf.CeilToInt(Durration / seg);

        Vector3 pos = CameraToShake.transform.position;
        _shakeHome = pos;
        // offsetA lies between 0.5 and 1 on x and y, and offsetB between -1 and -0.5, both scaled
        // by _scaleFactor and Intensity.
        Vector3 offsetA = new Vector3(UnityEngine.Random.Range(0.5f, 1), UnityEngine.Random.Range(0.5f, 1), 0) * _scaleFactor * Intensity;
        Vector3 offsetB = new Vector3(UnityEngine.Random.Range(-0.5f, -1), UnityEngine.Random.Range(-0.5f, -1), 0) * _scaleFactor * Intensity;

        // Short shakes use fixed patterns; a single step goes half of offsetA out and back in two
        // half-steps, so it still lasts one step in total.
        if (shakes == 1)
        {
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + (offsetA * 0.5f), seg * 0.5f, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos, seg * 0.5f, EaseType.Linear);
        }
        else if (shakes == 2)
        {
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + (offsetA * 0.5f), seg, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos, seg, EaseType.Linear);
        }
        else if (shakes == 3)
        {
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + offsetA, seg, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + (offsetB * 0.5f), seg, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos, seg, EaseType.Linear);
        }
        else
        {
            int remainingShakes = shakes - 3;
            // Even steps lean positive and odd steps negative; when rand is -1 the range widens to
            // cross zero, for example -0.5 to 1 on even steps.
            for (int i = 0; i < remainingShakes; i++)
            {
                Vector3 offset = Vector3.zero;
                int rand = (UnityEngine.Random.value > 0.5f) ? 1 : -1;
                if (i % 2 == 0)
                {
                    offset = new Vector3(UnityEngine.Random.Range(0.5f * rand, 1), UnityEngine.Random.Range(0.5f * rand, 1), 0) * _scaleFactor * Intensity;
                }
                else
                {
                    offset = new Vector3(UnityEngine.Random.Range(-0.5f * rand, -1), UnityEngine.Random.Range(-0.5f * rand, -1), 0) * _scaleFactor * Intensity;
                }

                set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + offset, seg, EaseType.Linear);
            }

            // The last three steps taper to half-size offsets, ordered by the parity of
            // remainingShakes so the sign keeps alternating. With 5 shakes, the loop goes positive
            // then negative, followed by half offsetA, half offsetB, and home.
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + ((remainingShakes % 2 == 0) ? offsetA : offsetB) * 0.5f, seg, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos + ((remainingShakes % 2 == 0) ? offsetB : offsetA) * 0.5f, seg, EaseType.Linear);
            set.Track(0).AddMoveTo(CameraToShake.gameObject, pos, seg, EaseType.Linear);
        }


        set.Play();

        if (Vibrate)
            Handheld.Vibrate();

    }
}
