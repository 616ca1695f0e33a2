/*
 * Serializable stamp record whose constructor sets only the Asset string, leaving Id null.
 */
using System;

[Serializable]
public class StampData : BaseData
{
    public string Asset;

    public StampData(string asset)
    {
        Asset = asset;
    }
}
