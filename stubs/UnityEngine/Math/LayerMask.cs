// Stand-in for the Unity engine (UnityEngine): LayerMask, layer names to numbers and bit masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        // The engine's built-in layers. The project's own layer names live in editor settings that
        // are not here, so each new name takes the next free user layer (8..31) on first use and
        // keeps it for the rest of the run.
        private static readonly string[] layerNames = CreateLayerTable();
        private static readonly object layerLock = new object();

        private static string[] CreateLayerTable()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layerLock)
            {
                for (int i = 0; i < 32; i++)
                    if (layerNames[i] == layerName) return i;
                for (int i = 8; i < 32; i++)
                {
                    if (layerNames[i] == null)
                    {
                        layerNames[i] = layerName;
                        return i;
                    }
                }
                return -1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return mask;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
