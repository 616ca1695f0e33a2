/*
 * Serializable data file holding two lists, molds and mold modifiers, both created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class MoldsData : DataFile
{
    public List<MoldData> Molds = new List<MoldData>();
    public List<MoldModifierData> MoldModifiers = new List<MoldModifierData>();
}
