// Stand-in for the Unity engine (UnityEngine): Renderer and its kinds (mesh, skinned mesh, sprite, line, particle), SpriteMask, MeshFilter, TextMesh, Light; they hold their values and draw nothing
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_SharedMaterials = new Material[0];
        private bool[] m_Instanced = new bool[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                if (m_SharedMaterials.Length == 0) sharedMaterials = new Material[] { value };
                else { m_SharedMaterials[0] = value; m_Instanced[0] = false; }
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set
            {
                m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_SharedMaterials.Length];
            }
        }

        // The first read gives this renderer its own copy of the shared material, so changes stay on it.
        public Material material
        {
            get
            {
                if (m_SharedMaterials.Length == 0) return null;
                return InstanceAt(0);
            }
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[m_SharedMaterials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = InstanceAt(i);
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
            }
        }

        private Material InstanceAt(int index)
        {
            Material shared = m_SharedMaterials[index];
            if (shared != null && !m_Instanced[index])
            {
                Material copy = new Material(shared);
                copy.name = shared.name + " (Instance)";
                m_SharedMaterials[index] = copy;
                m_Instanced[index] = true;
            }
            return m_SharedMaterials[index];
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteMaskInteraction maskInteraction { get; set; }
        public Vector2 size { get; set; }
    }

    public enum LineTextureMode
    {
        /// <summary>
        /// Unity's enum also has Stretch as 0, the value textureMode starts at, and further modes;
        /// here 0 has no name.
        /// </summary>
        Tile = 1
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int count = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, count);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public bool isCustomRangeActive { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingOrder { get; set; }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        /// <summary>
        /// Reads give the same mesh as sharedMesh, where Unity's mesh getter first swaps in a copy
        /// of a shared mesh for this filter.
        /// </summary>
        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class Light : Behaviour
    {
    }
}
