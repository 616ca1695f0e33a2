/*
 * Serializable data file holding the list of pattern records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class PatternsData : DataFile
{
    public List<PatternData> Patterns = new List<PatternData>();
}
