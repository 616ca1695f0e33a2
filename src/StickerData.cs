/*
 * Serializable sticker record; the constructor sets only Asset, so Groups and Id stay null.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class StickerData : BaseData
{
    public string Asset;
    public List<string> Groups;

    public StickerData(string asset)
    {
        Asset = asset;
    }
}
