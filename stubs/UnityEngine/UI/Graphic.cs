// Stand-in for the Unity engine (UnityEngine.UI): Graphic and MaskableGraphic — hold colour and material, draw nothing
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Values live in serialized fields, so Instantiate copies them as it copies a prefab's.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        private static readonly List<Graphic> s_Enabled = new List<Graphic>();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>The graphics that are enabled now (the event system's hit test walks these).</summary>
        internal static List<Graphic> EnabledGraphics { get { return s_Enabled; } }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>The material set on this graphic (null until one is set: the stand-in has no default UI material).</summary>
        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest canvas above this graphic (itself included).</summary>
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        protected virtual void OnEnable()
        {
            if (!s_Enabled.Contains(this))
                s_Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
