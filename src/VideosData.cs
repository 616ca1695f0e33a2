/*
 * Serializable data file holding a video URL string alongside the list of video records.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class VideosData : DataFile
{
    public string VideoUrl;
    public List<VideoData> Videos = new List<VideoData>();
}
