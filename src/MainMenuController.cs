/*
 * Routes menu button presses to the DemoGame singleton's prototype scene loaders.
 */
using UnityEngine;


public class MainMenuController : MonoBehaviour {

	public void LoadDrawDemo()
	{
		DemoGame.Inst.LoadDrawingProto();
	}
	public void LoadPhotoDemo()
	{
		DemoGame.Inst.LoadPhotoFilterProto();
	}
}
