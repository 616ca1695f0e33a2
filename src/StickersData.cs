using System;

using System.Collections.Generic;

/// <summary>
/// JSON file that holds the sticker records.
/// </summary>
[Serializable]
public class StickersData : DataFile
{
    public List<StickerData> Stickers = new List<StickerData>();
}
