/*
 * Serializable record holding a list of asset-to-bundle pairs, created empty so it starts
 * non-null.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class BundlePathData : BaseData
{
    public List<BundleData> Paths = new List<BundleData>();
}
