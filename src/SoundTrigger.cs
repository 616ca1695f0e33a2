using UnityEngine;

public class SoundTrigger : MonoBehaviour 
{
	public SoundId SoundFX;
	/// <summary>
	/// A negative index lets the sound choose its clip through its selection type.
	/// </summary>
	public int SoundIndex = -1;
	public bool AutoPlay = true;

	void OnEnable()
	{
		if(AutoPlay)
		{
			PlaySound();
		}
	}

	public void PlaySound()
	{
		if(Managers.SoundManager != null)
		{
			//if sound index is valid then play that clip, otherwise let the sound pick its clip
			if(SoundIndex >= 0)
			{
				Managers.SoundManager.PlaySound(SoundFX, SoundIndex);
			}
			else
			{
				Managers.SoundManager.PlaySound(SoundFX);
			}
		}
	}
}
