/*
 * Serializable record for a video: Name, Thumb and Video strings plus the inherited Id.
 */
using System;

[Serializable]
public class VideoData : BaseData
{
    public string Name;
    public string Thumb;
    public string Video;
}
