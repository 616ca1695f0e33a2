/*
 * Serializable pair linking an asset name to a bundle name, both set by its only constructor.
 */
using System;

[Serializable]
public class BundleData
{
    public string AssetName;
    public string Bundle;

    public BundleData(string name, string bundle)
    {
        AssetName = name;
        Bundle = bundle;
    }
}
