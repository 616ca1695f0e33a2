using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains a captured snapshot of the coloring surface texture for restoration by index later
/// </summary>
public class Snapshot
{
    /// <summary>
    /// The index this snapshot was captured at
    /// </summary>
    public int StrokeIndex;

    /// <summary>
    /// The captured texture of the surface
    /// </summary>
    public Texture Texture;

    /// <summary>
    /// A standard constructor, loading the snapshot params
    /// </summary>
    /// <param name="strokeIndex">The index this snapshot represents</param>
    /// <param name="texture">The captured texture</param>
    public Snapshot(int strokeIndex, Texture texture)
    {
        StrokeIndex = strokeIndex;
        Texture = texture;
    }

    /// <summary>
    /// Clears the texture from the surface
    /// </summary>
    public void Clear()
    {
        RenderTexture rtex = Texture as RenderTexture;
        if (rtex != null)
        {
            // Only RenderTextures are released. Other texture types are left alone.
            rtex.Release();
        }
    }
}

/// <summary>
/// An array of snapshot data.  Allows for multiple backups of the surface.
/// </summary>
public class Snapshots
{
    private List<Snapshot> _snapshots = new List<Snapshot>();

    // Tweak this number for higher/lower restoration speed,
    // but higher memory usage.  Each snapshots memory footprint
    // is width * height * 32bit
    private int _maxSnapshots = 3;

    /// <summary>
    /// Captures a snapshot of the current render texture.  Also signals that
    /// a "COMMIT" has happened, so all states before should be cleared, as the
    /// stroke has been finalized onto the source texture.
    /// </summary>
    /// <param name="coloringSurfaceTexture">The image to capture</param>
    /// <param name="strokeIndex">The index the capture occured at</param>
    public void SaveSnapshot(RenderTexture coloringSurfaceTexture, int strokeIndex)
    {
        Texture ctex = CreateTexture(coloringSurfaceTexture);

        Snapshot s = new Snapshot(strokeIndex, ctex);

        // A stroke index keeps at most one snapshot. The newest capture replaces any older one for
        // the same index.
        ClearSnapshotsForIndex(strokeIndex);
        _snapshots.Add(s);

        // Purge Snapshots
        PurgeOldest();
    }

    /// <summary>
    /// Creates a temporary texture from the input render texture.
    /// Copies the old texture over via the GPU Blit Operation
    /// </summary>
    /// <param name="source">The texture to copy</param>
    /// <returns>The new render texture copy</returns>
    public Texture CreateTexture(RenderTexture source)
    {
        // The caller owns the new texture and must Clear it. Snapshots does this on eviction.
        RenderTexture target = new RenderTexture(source.width, source.height, source.depth, source.format);

        Graphics.Blit(source, target);
        return target;
    }

    /// <summary>
    /// Finds the closest snapshot that contains a nearby stroke index
    /// </summary>
    /// <param name="strokeIndex">The index to search for in the snapshots (will return the first snapshot less than this index)</param>
    /// <returns>The closest snapshot to the input index, NULL if none are found</returns>
    public Snapshot GetNearestSnapshot(int strokeIndex)
    {
        // Iterate through snaps and find closest one
        int nearStrokeIdx = -1;
        Snapshot nearSnapshot = null;

        foreach (Snapshot snap in _snapshots)
        {
            // Picks the highest index at or below the request. It returns null if every snapshot
            // is later than the request.
            if (snap.StrokeIndex <= strokeIndex && snap.StrokeIndex > nearStrokeIdx)
            {
                nearStrokeIdx = snap.StrokeIndex;
                nearSnapshot = snap;
            }
        }

        return nearSnapshot;
    }

    /// <summary>
    /// Removes all snapshot entries that contain indices larger than the input index
    /// 
    /// Used when undoing a stroke.  Any snapshot larger that represents a stroke that is not occupying
    /// the surface should be purged to prevent future re-render strokes from re-adding non-seen strokes
    /// </summary>
    /// <param name="strokeIndex">The index to remember.  B/c this index is currently active, all snapshots beyond this will be purged</param>
    public void ClearSnapshotsLaterThan(int strokeIndex)
    {
        // Remove Later Snaps
        for (int i = _snapshots.Count - 1; i >= 0; i--)
        {
            Snapshot ss = _snapshots[i];
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            if (ss.StrokeIndex > strokeIndex)
            {
                ss.Clear();
                _snapshots.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Clears all snapshot entries that have the input index
    /// </summary>
    /// <param name="strokeIndex">The index to find all snapshots at, and purge</param>
    private void ClearSnapshotsForIndex(int strokeIndex)
    {
        // Remove Matching Snaps
        for (int i = _snapshots.Count - 1; i >= 0; i--)
        {
            Snapshot ss = _snapshots[i];
            if (ss.StrokeIndex == strokeIndex)
            {
                ss.Clear();
                _snapshots.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Removes all snapshots
    /// </summary>
    public void ClearAll()
    {
        for (int i = _snapshots.Count - 1; i >= 0; i--)
        {
            _snapshots[i].Clear();
        }
        _snapshots.Clear();
    }

    /// <summary>
    /// Returns the index to insert a new snapshot at, making sure the resulting array is still sorted
    /// in linear order
    /// </summary>
    /// <param name="strokeIndex">The current stroke index we are starting at</param>
    /// <returns>The insertion index</returns>
    private int CalcInsertionIndex(int strokeIndex)
    {
        // The list is assumed sorted ascending. With indices [2,5,9] and 6, the result is 2.
        for (int i = _snapshots.Count - 1; i >= 0; i--)
        {
            if (_snapshots[i].StrokeIndex < strokeIndex)
            {
                return i + 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Removes snapshots that are past the memory threshold
    /// </summary>
    private void PurgeOldest()
    {
        // NOTE: Because we usually look for the oldest snapshot, and we only
        // add to the end of the list, the oldest snapshot should be the first
        // snapshot in the array
        if (_snapshots.Count > _maxSnapshots)
        {
            int start = 0;
            // Keeps only the last _maxSnapshots entries. With 5 stored, entries 0 and 1 are
            // released and removed.
            int size = _snapshots.Count - _maxSnapshots;

            // Remove from beginning
            for (int i = 0; i < size; i++)
            {
                _snapshots[start + i].Clear();
            }

            _snapshots.RemoveRange(start, size);
        }
    }
}
