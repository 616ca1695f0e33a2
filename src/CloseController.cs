using UnityEngine;


public class CloseController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ClosePhotoFilter()
	{
		// Goes through DemoGame.Inst, so it will create a bare DemoGame if no instance exists yet.
		DemoGame.Inst.ReturnToMain();
	}
}
