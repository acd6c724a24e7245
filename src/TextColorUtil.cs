using UnityEngine;

/// <summary>
/// The game's named text and highlight colours, and rich-text colour tags of the form
/// &lt;color=#RRGGBBAA&gt;text&lt;/color&gt; with upper-case hex digits.
/// </summary>
public static class TextColorUtil
{
    public static readonly Color RED_COLOR = new Color(0.86f, 0.2f, 0.2f);
    public static readonly Color LIGHT_RED_COLOR = new Color(1f, 0.55f, 0.55f);
    public static readonly Color GREEN_COLOR = new Color(0.2f, 0.7f, 0.3f);
    public static readonly Color LIGHTGREEN_COLOR = new Color(0.55f, 1f, 0.55f);
    public static readonly Color BLUE_COLOR = new Color(0.25f, 0.5f, 1f);
    public static readonly Color LIGHT_BLUE_COLOR = new Color(0.55f, 0.8f, 1f);
    public static readonly Color PURPLE_COLOR = new Color(0.65f, 0.3f, 0.9f);
    public static readonly Color GOLD_COLOR = new Color(1f, 0.78f, 0.2f);
    public static readonly Color GRAY_COLOR = new Color(0.5f, 0.5f, 0.5f);
    public static readonly Color FADED_COLOR = new Color(0.6f, 0.6f, 0.6f);
    public static readonly Color FADED_DARK_COLOR = new Color(0.35f, 0.35f, 0.35f);

    /// <summary>
    /// The text wrapped in a colour tag.
    /// </summary>
    public static string ColorString(string text, Color color)
    {
        return "<color=#" + HexRGBA(color) + ">" + text + "</color>";
    }

    /// <summary>
    /// One character wrapped in a colour tag: 26 characters in all.
    /// </summary>
    public static string ColorCharacter(char character, Color color)
    {
        return ColorString(character.ToString(), color);
    }

    private static string HexRGBA(Color color)
    {
        Color32 color32 = color;
        return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2") + color32.a.ToString("X2");
    }
}
