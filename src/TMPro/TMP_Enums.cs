/*
 * Option enumerations for the text system: caret side, masking, tag units and value types,
 * overflow, texture mapping, and element kind.
 */
namespace TMPro
{
    public enum CaretPosition { None, Left, Right }
    public enum MaskingOffsetMode { Percentage, Pixel }
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }
    public enum TagUnits { Pixels, FontUnits, Percentage }
    /// <summary>
    /// The values 1, 2 and 4 occupy separate bits, so they can be combined and tested as flags.
    /// </summary>
    public enum TagType { None = 0, NumericalValue = 1, StringValue = 2, ColorValue = 4 }
    /// <summary>
    /// Render sets all eight low bits, while DontRender sets none.
    /// </summary>
    public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page }
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect }
    public enum TMP_TextElementType { Character, Sprite }
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }
}
