/*
 * A tap on the ocean casts a ray from the environment camera and, on a hit, spawns a fish at the
 * hit point. Each spawned fish hides itself and shows its landing splash 1 second in, then
 * destroys its own object at 3 seconds.
 */
using UnityEngine;

public class OceanFishController : MonoBehaviour 
{
    public GameObject JumpSplash;

    public GameObject Fish;

    public GameObject LandSplash;

    private float _timer;

    private bool _landed;

    private bool _jumped;

    private float _landTime = 1f;

    private float _destructTime = 3f;

    void Start()
    {
        LandSplash.SetActive(false);
    }

    void Update()
    {
        _timer += Time.fixedUnscaledDeltaTime;
        if (!_landed && _timer >= _landTime)
        {
            Land();
        }
        else if (_timer >= _destructTime)
        {
            Destruct();
        }
    }

    private void Land()
    {
        LandSplash.SetActive(true);
        Fish.SetActive(false);
        _landed = true;
    }

    private void Destruct()
    {
        Destroy(gameObject);
    }
}

public class OcenFishSpawner : Touchable 
{
    public GameObject FishPrefab;

    #region Protected Methods

    protected override void Activate(Vector3 position, Vector3 hitPoint, ActivateType type)
    {
        base.Activate(position, hitPoint, type);
        
        Debug.Log("Tap in ocean.");
        Ray ray = _map.EnvCam.ScreenPointToRay(position);
        // Layer mask for the raycast: only colliders on the layers it selects are hit, up to 80
        // units away.
        int mask = 131072;
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 80f, mask))
        {
            // Parented to the spawner; SetActive(true) makes the copy active even if FishPrefab is
            // inactive.
            GameObject go = Instantiate(FishPrefab, transform);
            go.transform.position = hitInfo.point;
            go.SetActive(true);
        }
    }

    #endregion
}
