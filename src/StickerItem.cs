/*
 * Sticker record built from StickerData. Every constructor copies the data's id into both Id and
 * StickerId and its asset name into Name; they differ in which sprites they take.
 */
using UnityEngine;

public class StickerItem : BaseData
{
	public Sprite Thumb;
	public Sprite Sticker;
	public Sprite StickerIcon;
	public string Name;
	public bool DragOut;
	public bool Reselect;
	public StickerData Data;

    public string StickerId;
    public string Group;

    public Vector3 DragOffset;

    public bool UserGenerated;

    public StickerItem(StickerData data)
    {
        Id = data.Id;
        Name = data.Asset;
        Data = data;
        StickerId = data.Id;
        Group = "0";
    }

    public StickerItem(StickerData data, Sprite s, Sprite icon)
    {
        Id = data.Id;
        Name = data.Asset;
        Sticker = s;
        StickerIcon = icon;
        Thumb = s;
        Data = data;
        StickerId = data.Id;
        Group = "0";
    }

    /// <summary>
    /// Only this constructor sets a group; the others use "0". With no icon argument here,
    /// StickerIcon stays unset.
    /// </summary>
    public StickerItem(string grp, StickerData data, Sprite s)
    {
        Group = grp;
        StickerId = data.Id;
        Id = StickerId;
        Sticker = s;
        Thumb = s;
        Name = data.Asset;
        Data = data;
    }
}
