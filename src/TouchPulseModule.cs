/*
 * A pulse module that removes itself: it counts unscaled time, unaffected by time scale, and asks
 * its parent to destroy it after three seconds.
 */
using UnityEngine;

using Red;

public class TouchPulseModule : DialogModule
{
    private float _timer;
    
    public override void Terminate()
    {
    }

    protected override void Initialize()
    {
        Debug.Log("Init Pulse");
        _timer = 0f;
    }

    void Start()
    {
    }

    void Update()
    {
        _timer += Time.unscaledDeltaTime;

        if (_timer >= 3f)
        {
            Parent.DestroyModule(this);
        }
    }
}
