// Stand-in for the Unity engine (UnityEngine): Material and Shader, which keep property values in dictionaries and shade nothing
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private Dictionary<int, Vector2> m_TextureOffsets = new Dictionary<int, Vector2>();
        private Dictionary<int, Vector2> m_TextureScales = new Dictionary<int, Vector2>();

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int MainColor = Shader.PropertyToID("_Color");

        // A blank material (Resources' placeholder for material art).
        internal Material()
        {
        }

        // A renderer's own copy of a shared material.
        internal Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyValuesFrom(source);
        }

        internal void CopyValuesFrom(Material source)
        {
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Textures = new Dictionary<int, Texture>(source.m_Textures);
            m_TextureOffsets = new Dictionary<int, Vector2>(source.m_TextureOffsets);
            m_TextureScales = new Dictionary<int, Vector2>(source.m_TextureScales);
        }

        public Color color
        {
            get { return GetColor(MainColor); }
            set { SetColor(MainColor, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTex); }
            set { SetTexture(MainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { Vector2 v; return m_TextureOffsets.TryGetValue(MainTex, out v) ? v : Vector2.zero; }
            set { SetTextureOffset(MainTex, value); }
        }

        // No shader source is here, so a property exists once the material holds a value for it.
        public bool HasProperty(string name)
        {
            int id = Shader.PropertyToID(name);
            return m_Colors.ContainsKey(id) || m_Floats.ContainsKey(id) || m_Textures.ContainsKey(id)
                || m_TextureOffsets.ContainsKey(id) || m_TextureScales.ContainsKey(id);
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        private void SetColor(int nameID, Color value) { m_Colors[nameID] = value; }

        private Color GetColor(int nameID)
        {
            Color c;
            return m_Colors.TryGetValue(nameID, out c) ? c : Color.white;
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        private void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        private void SetTexture(int nameID, Texture value) { m_Textures[nameID] = value; }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        private Texture GetTexture(int nameID)
        {
            Texture t;
            return m_Textures.TryGetValue(nameID, out t) ? t : null;
        }

        public void SetTextureOffset(int nameID, Vector2 value) { m_TextureOffsets[nameID] = value; }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        private void SetTextureScale(int nameID, Vector2 value) { m_TextureScales[nameID] = value; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, Matrix4x4> s_GlobalMatrices = new Dictionary<string, Matrix4x4>();
        private static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();

        // Each property name gets one number for the life of the program.
        public static int PropertyToID(string name)
        {
            if (name == null) name = "";
            lock (s_PropertyIds)
            {
                int id;
                if (!s_PropertyIds.TryGetValue(name, out id))
                {
                    id = s_PropertyIds.Count + 1;
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// These three setters only store values in the dictionaries, and no code in this class
        /// reads them back, so no material ever sees them. In Unity a global value reaches every
        /// shader that declares the property.
        /// </summary>
        public static void SetGlobalVector(string name, Vector4 value) { s_GlobalVectors[name] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_GlobalMatrices[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_GlobalTextures[name] = value; }
    }
}
