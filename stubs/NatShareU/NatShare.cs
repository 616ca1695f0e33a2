// Stand-in for the NatShare plug-in (NatShareU): there is no device camera roll here, so saving to it fails.
using UnityEngine;

namespace NatShareU
{
    public static class NatShare
    {
        /// <summary>Returns whether the image was saved: never, as there is no camera roll.</summary>
        public static bool SaveToCameraRoll(Texture2D image)
        {
            return false;
        }
    }
}
