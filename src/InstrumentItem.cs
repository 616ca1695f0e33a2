using UnityEngine;

//************************************
// Logic component for a single loaded instrument
// Used to match up a Global Data prefab (in Asset Bundles) with the UI associated
// with the Instrument (prefab or sprite icon).
//************************************
public class InstrumentItem : BaseData
{
	/// <summary>
	/// May be null when the instrument has only an icon.
	/// </summary>
	public GameObject InstrumentPrefab;	// prefab if one is provided
	public AudioItem InstrumentAudio;		// sound associated with instrument

	public Sprite Icon;					// proper icon showing correct colors for the Instrument

	public InstrumentItem(string id)
	{
		Id = id;
	}
	/// <summary>
	/// The accessoryPrefab argument is stored as InstrumentPrefab.
	/// </summary>
	public InstrumentItem(string id, Sprite icon, GameObject accessoryPrefab, AudioItem audio)
	{
		Id = id;
		InstrumentPrefab = accessoryPrefab;
		InstrumentAudio = audio;
		Icon = icon;
	}
}
