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
        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = color;
        }
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = color;
        }
    }

    private Color GetColor()
    {
        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            return sprite.color;
        }
        Graphic graphic = GetComponent<Graphic>();
        return graphic != null ? graphic.color : Color.white;
    }
}
