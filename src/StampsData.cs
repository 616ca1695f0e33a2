/*
 * Serializable data file holding the list of stamp records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class StampsData : DataFile
{
    public List<StampData> Stamps = new List<StampData>();
}
