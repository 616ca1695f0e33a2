/*
 * Serializable data file holding the list of shape object records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ShapesData : DataFile
{
    public List<ShapeObjectsData> ShapeObjects = new List<ShapeObjectsData>();
}
