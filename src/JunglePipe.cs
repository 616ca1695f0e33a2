/*
 * Tapping a pipe plays a bamboo-tube sound and animation chosen by Id and spawns a music-note
 * effect that is destroyed 2 seconds later.
 */
using UnityEngine;
using Red;

public class JunglePipe : Touchable 
{
    public SpineUtil SpinePipe;

    public GameObject NoteFX;

    #region Unity Methods

	private void Start () 
    {
		
	}
	
	private void Update () 
    {
		
	}

    private void OnDestroy()
    {
        // Stops the 2-second waits tagged "musicNote" that Activate schedules.
        RedTween.KillTweensWithTag("musicNote");
    }

    #endregion

    #region Protected Methods

    protected override void Activate(Vector3 position, Vector3 hitPoint, ActivateType type)
    {
        // With Id 3 this plays clip index 2 and the animation "instrument3".
        Managers.SoundManager.PlaySound(SoundId.Jungle_BambooTubes, Id - 1);
        SpinePipe.PlayAnimation("instrument"+Id.ToString());
        GameObject note = GameObject.Instantiate(NoteFX, transform);
        note.SetActive(true);
        RedTween.Wait(2f, delegate () 
        {
            Destroy(note);
        }, "musicNote");
    }

    #endregion

}
