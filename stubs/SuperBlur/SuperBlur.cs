// Stand-in for the SuperBlur plug-in (SuperBlur): nothing is drawn here, so a blur leaves the target texture as it is.
using UnityEngine;

namespace SuperBlur
{
    public class SuperBlurBase : MonoBehaviour
    {
        /// <summary>Would draw a blurred copy of source into destination; nothing is drawn here.</summary>
        public void Blur(RenderTexture source, RenderTexture destination)
        {
        }
    }
}
