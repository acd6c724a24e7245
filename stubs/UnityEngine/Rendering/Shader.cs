// Stand-in for UnityEngine.Shader: a named shader. Find answers one shader object per name.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        static Shader()
        {
            Player.Resetting += byName.Clear;
        }

        /// <summary>
        /// Any name gets a shader here, made on first request, whereas Unity's Find gives null for
        /// a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!byName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                byName[name] = shader;
            }
            return shader;
        }
    }
}
