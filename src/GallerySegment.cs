/*
 * Fills a row of gallery slots from a shared art pointer, giving each slot the entry at pointer
 * plus its position in the list. Wall art uses one random frame seed for the whole segment, while
 * mold-only segments fill the mold slots instead. Selecting art in any slot is routed to the
 * current gallery location.
 */
using System.Collections.Generic;
using UnityEngine;

public class GallerySegment : MonoBehaviour
{
    public List<GalleryArt> MyWallArt;
    public List<GalleryArt> MyMoldArt;

    private GalleryLocation _loc;
    /// <summary>
    /// Index of the first entry this segment shows; slot a shows entry pointer + a.
    /// </summary>
    private int _wallArtPointer;    

    public int WallArtCount
    {
        get { return MyWallArt.Count; }
    }

    public int MoldArtCount
    {
        get { return MyMoldArt.Count; }
    }

    public GalleryLocation Location
    {
        get { return _loc; }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void InitializeSegment(int artPointer, bool moldsOnly = false)
    {
        // The current location must already be a GalleryLocation; slots read it back through
        // Location.
        _loc = Managers.LocationManager.GetCurrentLocation<GalleryLocation>();
        _wallArtPointer = artPointer;

        if (!moldsOnly)
        {
            // The seed ranges over the largest frame count among the slots, and each slot wraps it
            // with modulo.
            int frames = 0;
            for (int a = 0; a < MyWallArt.Count; ++a)
            {
                if (MyWallArt[a].FrameOptions > frames)
                {
                    frames = MyWallArt[a].FrameOptions;
                }
            }

            int seed = Random.Range(0, frames);

            for (int a = 0; a < MyWallArt.Count; ++a)
            {
                int index = _wallArtPointer + a;
                MyWallArt[a].SetData(this, index, seed);
            }
        }
        else
        {
            for (int a = 0; a < MyMoldArt.Count; ++a)
            {
                int index = _wallArtPointer + a;
                // Mold slots pass 0 because the frame value is not read for mold art entries.
                MyMoldArt[a].SetData(this, index, 0);
            }
        }
    }

    public void ViewArtWork(string artId, ArtType type)
    {
        _loc.ViewArtWork(artId, type);
    }
}
