// Stand-in for UnityEngine.Material: a shader and named properties (colours, floats, textures,
// texture offset and scale) kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        /// <summary>A blank placeholder material on the default shader, white.</summary>
        public Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            colors["_Color"] = Color.white;
        }

        /// <summary>A copy of another material: its shader and all its property values.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyProperties(source);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// Always the _Color property in this stub, whereas Unity uses the colour property the
        /// shader marks as main (the [MainColor] attribute) and falls back to _Color only when none
        /// is marked.
        /// </summary>
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// Always the _MainTex property in this stub, whereas Unity uses the texture property the
        /// shader marks as main (the [MainTexture] attribute) and falls back to _MainTex only when
        /// none is marked.
        /// </summary>
        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        /// <summary>The colour property, or clear (0, 0, 0, 0) when it was never set.</summary>
        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return offsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            scales[name] = value;
        }

        /// <summary>The texture's tiling, (1, 1) when never set.</summary>
        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return scales.TryGetValue(name, out value) ? value : Vector2.one;
        }

        private void CopyProperties(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }
    }
}
