/*
 * Bobs the Hover transform by queuing a move up by Amount and a move down by Amount, each lasting
 * 1/Speed seconds. The set restarts itself from its end action, so the bobbing repeats until the
 * component is destroyed, when the running set is killed.
 */
using UnityEngine;
using Red;

public class HoverIcon : MonoBehaviour {

	public Transform Hover;
	public float Amount;
	public float Speed;

    private RedTween.Set _anim;

	// Use this for initialization
	void Start () {
		
		StartAnim();	
	}

    void OnDestroy()
    {
        _anim.Kill();
    }

    private void StartAnim()
    {
        float time = 1.0f / Speed;

        // The set is stored so OnDestroy can kill whichever instance is running then; each restart
        // replaces it.
        _anim = RedTween.CreateSet("hover");

        _anim.Track().AddMoveBy(Hover.gameObject, new Vector3(0, Amount, 0), time, EaseType.EaseInOutSine);
        _anim.Track().AddMoveBy(Hover.gameObject, new Vector3(0, -Amount, 0), time, EaseType.EaseInOutSine);
        _anim.SetEndAction(StartAnim);
        _anim.Play();
    }

	// Update is called once per frame
	void Update () {
	
	}
}
