using System;
using System.Collections.Generic;


//************************************
// Top level list of all available Instrument Options
//************************************
[Serializable]
public class InstrumentsData : DataFile
{
	/// <summary>
	/// Each entry names a prefab and an audio asset by id.
	/// </summary>
	public List<InstrumentData> Instruments;
}

//************************************
// Data for a single instruments
//************************************
[Serializable]
public class InstrumentData : BaseData
{
	public string InstrumentId;
	public string Audio;
}
