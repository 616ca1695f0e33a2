/*
 * Serializable data file holding the list of rough-pattern records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class RoughPatternsData : DataFile
{
    public List<RoughPatternData> Patterns = new List<RoughPatternData>();
}
