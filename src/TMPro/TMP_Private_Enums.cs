/*
 * Plain data structs for text layout and tag parsing. They hold a page's character range and
 * vertical metrics, a sprite's character and vertex indices, and tag or attribute spans given by
 * start index, length and hash code.
 */
using UnityEngine;

namespace TMPro
{
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }


    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }

    //
    // Definitions (XML Tags, Tags)
    //

    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }

    public struct XML_TagAttribute
    {
        public int nameHashCode;
        /// <summary>
        /// Tells which kind of value the span from valueStartIndex over valueLength holds.
        /// </summary>
        public TagType valueType;

        public int valueStartIndex;
        public int valueDecimalIndex;
        public int valueLength;
        public int valueHashCode;
    }
}
