/*
 * Serializable data file holding line-art entries, which reuse the sticker record, and their
 * groups.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class LineArtData : DataFile
{
    public List<StickerData> LineArt = new List<StickerData>();
    public List<StickerGroupData> Groups = new List<StickerGroupData>();
}
