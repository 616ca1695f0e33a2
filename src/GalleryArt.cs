/*
 * Fills one gallery slot from saved artwork data fetched through its segment's location. It shows
 * a framed thumbnail or a mold cast, or hands a new-art button to the location and hides itself,
 * and otherwise writes the artwork's month and day on the plaque. SetData must run before
 * SelectArt, which reads the data and segment it stores. A missing entry hides the slot.
 */
using System.Collections.Generic;
using UnityEngine;

using Red;

public class GalleryArt : MonoBehaviour
{
    public SpriteRenderer Frame;
    public SpriteRenderer Art;
    public Transform MoldPos;
    public List<Sprite> Frames;

    public TextMesh PlaqueLabel;

    private ArtWorkSaveInfo _artData;
    private GallerySegment _segment;

    /// <summary>
    /// Index into Frames taken from the segment's seed, wrapped with modulo.
    /// </summary>
    private int _frame;

    public int FrameOptions
    {
        get { return Frames.Count; }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetData(GallerySegment seg, int artIndex, int frame)
    {
        _segment = seg;
        // Segments with any mold slots ask for MoldArt entries; others pass ArtType.Undefined.
        _artData = _segment.Location.GetArtInfo(artIndex, _segment.MoldArtCount > 0 ? ArtType.MoldArt : ArtType.Undefined);

        if (_artData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // The location draws the new-art frame at this slot's Art transform and sorting order; the
        // slot is hidden and the plaque is left unset.
        if (_artData.Type == ArtType.NewArtButton)
        {
            _segment.Location.ShowNewArtFrame(Art.transform, Art.sortingOrder);

            gameObject.SetActive(false);
            return;
        }
        else if (_artData.Type != ArtType.MoldArt)
        {
            float height = _artData.Thumb.textureRect.size.y; // There are textures that are 496x496 sprites in region
            Art.sprite = _artData.Thumb;

            // Thumbnails are scaled to a 480 height: a 496-high region gives the parent a scale of
            // 480/496, about 0.968.
            if (!Mathf.Approximately(height, 480))
            {
                Art.gameObject.transform.parent.localScale = Vector3.one * (480 / height);
            }

            // One seed serves slots with different frame counts; e.g. seed 4 with 3 frames picks
            // frame 1.
            _frame = frame % Frames.Count;
            Frame.sprite = Frames[_frame];
        }
        else
        {
            // Mold casts sit 5 sorting orders above the art, at MoldPos or 3 units below the art,
            // at 0.2 scale.
            ArtWorkMoldSaveInfo mold = _artData as ArtWorkMoldSaveInfo;

            MoldMakerMoldCast moldCast = _segment.Location.CreateMold(mold.MoldData, Art.sortingOrder + 5);
            moldCast.transform.SetParent(transform, false);
            moldCast.transform.position = MoldPos != null ? MoldPos.position : Art.transform.position + (Vector3.down * 3);
            moldCast.transform.localScale = (Vector3.one * 0.2f);
        }
        
        // LastUpdated is read as a tick count in UTC.
        System.DateTime date = new System.DateTime(_artData.LastUpdated, System.DateTimeKind.Utc);

        string month = string.Empty;

        if (date.Month == 1)
            month = "Jan";
        else if (date.Month == 2)
            month = "Feb";
        else if (date.Month == 3)
            month = "Mar";
        else if (date.Month == 4)
            month = "Apr";
        else if (date.Month == 5)
            month = "May";
        else if (date.Month == 6)
            month = "Jun";
        else if (date.Month == 7)
            month = "Jul";
        else if (date.Month == 8)
            month = "Aug";
        else if (date.Month == 9)
            month = "Sep";
        else if (date.Month == 10)
            month = "Oct";
        else if (date.Month == 11)
            month = "Nov";
        else if (date.Month == 12)
            month = "Dec";

        // Gives text such as "Mar 7", with no year and no zero padding.
        string time = month + " " + date.Day;

        PlaqueLabel.text = time;
    }

    public void SelectArt()
    {
        Debug.Log("Select Art Work: " + _artData.PageId);
        // The page id and type go to the segment, which forwards them to the location.
        _segment.ViewArtWork(_artData.PageId, _artData.Type);
    }
}
