/*
 * Serializable sticker group record whose constructor sets only the Asset string, leaving Id null.
 */
using System;

[Serializable]
public class StickerGroupData : BaseData
{
    public string Asset;

    public StickerGroupData(string asset)
    {
        Asset = asset;
    }
}
