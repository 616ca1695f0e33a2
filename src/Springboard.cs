/*
 * Exposes a springboard's launch velocity and keeps its Spine animation frozen at time scale 0
 * from Awake until Activate lets it play at normal speed.
 */
using UnityEngine;

public class Springboard : MonoBehaviour
{
    [SerializeField]
	Spine.Unity.SkeletonAnimation _animation;
    [SerializeField]
	public float _velocity = 40f;

    public float Velocity
    {
        get {return _velocity;}
    }

    public void Awake ()
    {
        _animation.timeScale = 0f;
    }

    public void Activate()
    {
        _animation.timeScale = 1f;
    }
}
