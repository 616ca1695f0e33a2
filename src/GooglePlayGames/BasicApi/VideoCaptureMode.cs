namespace GooglePlayGames.BasicApi
{
    public enum VideoCaptureMode
    {
        /// <summary>
        /// Unknown is -1, so the zero default is File, not Unknown.
        /// </summary>
        Unknown = -1,

        // The captured file will be delivered via callback
        File = 0,

        // The captured video will be accessible via MediaProjection
        Stream = 1
    }
}
