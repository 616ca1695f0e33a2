/*
 * Serializable record for a pet treat with icon, prefab and thumbnail strings.
 */
using System;

[Serializable]
public class PetTreatData : BaseData
{
    public string Icon;
    public string TreatPrefab;
    public string Thumbnail;        
}
