using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eases the alpha of the SpriteRenderer and/or UI graphic (Image, TextMeshPro...) on this object
/// toward intendedAlpha each frame, and snaps to it when close. It starts at the alpha it finds.
/// </summary>
public class LerpAlpha : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.005f;

    public float intendedAlpha = 1f;

    public float speed = 5f;

    private void Awake()
    {
        intendedAlpha = GetColor().a;
    }

    private void Update()
    {
        if (GetComponent<SpriteRenderer>() == null && GetComponent<Graphic>() == null)
        {
            return;
        }

        Color color = GetColor();
        if (color.a == intendedAlpha)
        {
            return;
        }

        color.a = Mathf.Abs(intendedAlpha - color.a) < SNAP_DISTANCE ? intendedAlpha : Mathf.Lerp(color.a, intendedAlpha, speed * Time.deltaTime);
        SetColor(color);
    }

    /// <summary>
    /// Sets the colour, alpha included, at once; the alpha then eases toward intendedAlpha.
    /// </summary>
    public void SetColor(Color color)
    {
        WriteColor(this, color);
    }

    private Color GetColor()
    {
        return ReadColor(this);
    }

    /// <summary>The colour of the SpriteRenderer, else the UI graphic, on the component's object; white when it has neither.</summary>
    public static Color ReadColor(Component owner)
    {
        SpriteRenderer sprite = owner.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            return sprite.color;
        }
        Graphic graphic = owner.GetComponent<Graphic>();
        return graphic != null ? graphic.color : Color.white;
    }

    /// <summary>Sets the colour of the SpriteRenderer and the UI graphic on the component's object.</summary>
    public static void WriteColor(Component owner, Color color)
    {
        SpriteRenderer sprite = owner.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = color;
        }
        Graphic graphic = owner.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = color;
        }
    }
}
