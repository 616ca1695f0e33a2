/*
 * A water ripple that fires when a 2D trigger is entered and more than _cooldown seconds have
 * passed since the last ripple started. After a 0.1 to 0.25 second delay, it gives the ring a
 * random rotation and a scale between 0.75 and 1.05, then restarts the "water ring" animation.
 * _timer starts at 1000 so the first contact passes any smaller cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class WaterRing : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation _animation;
    [SerializeField] private float _cooldown = 2;
    
    private float _timer = 1000;

    // Start is called before the first frame update
    void Start()
    {
        _animation.gameObject.SetActive(false);
    }

    void Update()
    {
        _timer += Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_timer > _cooldown)
            StartCoroutine(BeginRipple());
    }

    private IEnumerator BeginRipple()
    {
        yield return new WaitForSeconds(0.1f + 0.15f * Random.value);
        transform.localEulerAngles = new Vector3(0, 0, Random.value * 360);
        float scale = 0.75f + Random.value * 0.3f;
        transform.localScale = new Vector3(scale, scale, scale);
        // The timer resets only once the delay has passed, so triggers arriving during the delay
        // also pass the cooldown check.
        _timer = 0;
        _animation.gameObject.SetActive(true);
        // Clearing the name first makes the next assignment a change even when "water ring" was
        // already set, so the animation plays again from the start.
        _animation.AnimationName = string.Empty;
        _animation.AnimationName = "water ring";
        _animation.timeScale = 1f;
    }
}
