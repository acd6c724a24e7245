// Stand-in for UnityEngine.TextAsset: the text or bytes of a file under Resources.
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] data;
        private string decoded;

        /// <summary>A text asset made from a string, as Unity's constructor makes one.</summary>
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text), "")
        {
        }

        internal TextAsset(byte[] data, string name)
        {
            this.data = data ?? new byte[0];
            this.name = name;
        }

        /// <summary>The file's contents as UTF-8 text, without a byte order mark.</summary>
        public string text
        {
            get
            {
                if (decoded == null)
                {
                    int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                    decoded = Encoding.UTF8.GetString(data, start, data.Length - start);
                }
                return decoded;
            }
        }

        /// <summary>The file's raw contents.</summary>
        public byte[] bytes
        {
            get { return (byte[])data.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
