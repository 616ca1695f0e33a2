/*
 * Serializable record of one cast: the mold and modifier it used, its color, an index, a date and
 * a string id, either generated or passed in. ToString formats these fields into one line of text,
 * converting the color to an RGBA hex string on the first call and reusing that string on later
 * calls.
 */
using UnityEngine;

/// <summary>
/// MoldMakerCastData
/// </summary>
[System.Serializable]
public class MoldMakerCastData
{
	/// <summary>
	/// Shared key string under which cast records are saved.
	/// </summary>
	public static string MOLD_CASTS_SAVE_ID = "MoldCasts";

    public long Date;
    public string Id = string.Empty;
    public int Index = -1;
    public Color CastColor = Color.white;
    public string MoldId = string.Empty;
    public string ModifierId = string.Empty;

    private string _colorString = string.Empty;

    /// <summary>
    /// Default constructor
    /// </summary>
    public MoldMakerCastData()
    {
        // A new GUID string replaces the field initializer's empty Id, so every
        // default-constructed cast gets a distinct id.
        Id = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="id"></param>
    /// <param name="index"></param>
    /// <param name="c"></param>
    /// <param name="mold"></param>
    /// <param name="mod"></param>
    public MoldMakerCastData(string id, int index, Color c, string mold, string mod, long date)
    {
        Id = id;
        Index = index;
        CastColor = c;
        MoldId = mold;
        ModifierId = mod;
        Date = date;
    }

    public override string ToString()
    {
        if (_colorString == string.Empty)
        {
            _colorString = ColorUtility.ToHtmlStringRGBA(CastColor);
        }

        return string.Format("Mold Cast Index: {0} - Mold Id: {1} -  Modifier Id: {2} - Cast Color: {3}", Index, MoldId, ModifierId, _colorString);
    }
}
