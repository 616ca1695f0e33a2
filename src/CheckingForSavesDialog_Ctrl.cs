/*
 * Starts 1200 units above its place, slides down into view over half a second on enter and back up
 * on exit, and calls Entered or Exited when each slide ends.
 */
using UnityEngine;
using Red;

public class CheckingForSavesDialog_Ctrl : DialogController 
{
    #region DialogController implementation
    protected override bool OnInitialize() 
    { 
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));
        return true; 
    }
    protected override void OnTerminate() 
    {
    }

    protected override void OnEnter() 
    { 
        SlideDown(gameObject, 1200f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuad);
    }
    protected override void OnExit() 
    {
        SlideUp(gameObject, 1200f, 0.5f, Exited, 0f, Red.EaseType.EaseOutQuart);
    }
    #endregion

    #region General
    // Use this for initialization
    void Start () 
    {
		
	}
	
	// Update is called once per frame
	void Update () 
    {
		
	}
    #endregion
}
