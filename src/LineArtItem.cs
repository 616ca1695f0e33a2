/*
 * Line art data whose Id is book and page joined by an underscore.
 */
using UnityEngine;

public class LineArtItem : BaseData
{
    public Sprite Asset;
    public string Name;

    public LineArtItem(string book, string page)
    {
        Id = book + "_" + page;
    }
}
