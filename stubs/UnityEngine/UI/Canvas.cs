// Stand-in for the Unity engine (UnityEngine): Canvas, RenderMode — holds its settings, draws nothing
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : 1f; }
        }

        /// <summary>
        /// The pixel area the canvas covers: the whole screen for an overlay canvas (or one without a
        /// camera), otherwise the camera's pixel area.
        /// </summary>
        public Rect pixelRect
        {
            get
            {
                if (renderMode != RenderMode.ScreenSpaceOverlay && worldCamera != null)
                    return worldCamera.pixelRect;
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
