/*
 * Serializable data file holding separate lists of treats and treat flavors, both created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class PetTreatsData : DataFile
{
    public List<PetTreatData> Treats = new List<PetTreatData>();
    public List<PetTreatFlavorData> Flavors = new List<PetTreatFlavorData>();
}
