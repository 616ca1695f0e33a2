/*
 * A ScriptableObject asset describing one sound: its clips, how a clip is chosen, looping, volume
 * and spatial settings. Bundle, SoundId and PlayCount are auto-properties, so Unity does not
 * serialize them and they only hold runtime values.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioItem", menuName = "RED/AudioItem", order = 3)]
[System.Serializable]
public class AudioItem : ScriptableObject
{


	[Header("CLIP INFO")]
	public AudioClip[] 			Clips;
	public ClipSelectionType 	ClipType = ClipSelectionType.Random;

	public bool					Loop = false;
	public float				Volume = 1f;

	[Space(10)]
	public SpatializeInfo		SpatialData;

	//***** NON-INSPECT *****
	// note some of these will be holdovers from the AudioData.
	public string 				Bundle 		{ get; set; }
	public string 				SoundId 	{ get; set; }
	public int 					PlayCount 	{ get; set; }

}
