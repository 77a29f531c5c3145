// Stands in for the Unity engine: UnityEngine.LayerMask, with a fixed table of the layers the game names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers (0-5) and the game's own layers from 8 on.
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Ground", "Clickable", "Damageable", "Enemy", "Ally", "Obstacle", "Clouds", "skipHoverable",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_Names, layerName);
        }

    }
}
