/*
 * Serializable data file holding the list of tool records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ToolsData : DataFile
{
    public List<ToolData> Tools = new List<ToolData>();
}
