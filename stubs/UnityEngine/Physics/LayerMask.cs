// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask, and the project's layer names.
namespace UnityEngine
{
    /// <summary>A mask of layers, one bit a layer; converts to and from int.</summary>
    public struct LayerMask
    {
        // Unity's built-in layers, then the game's own layers (the names its scripts ask for) from 8 up.
        private static readonly string[] Names = BuildNames();

        private int m_Mask;

        /// <summary>The mask's bits.</summary>
        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer's name, or an empty string when the layer has none.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= Names.Length)
            {
                return "";
            }
            return Names[layer] ?? "";
        }

        /// <summary>The layer with this name, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < Names.Length; i++)
            {
                if (Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The mask of the named layers; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new System.ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Ally";
            names[9] = "Player";
            names[10] = "Enemy";
            names[11] = "Barrier";
            names[12] = "TurretBarrier";
            names[13] = "PlayerPushable";
            names[14] = "OneWayPlatform";
            return names;
        }
    }
}
