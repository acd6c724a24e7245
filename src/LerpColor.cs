using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eases the colour of the SpriteRenderer and/or UI graphic on this object toward intendedColor,
/// snapping when close; c1 is the default colour and c2 the alternate one. It starts at the
/// colour it finds.
/// </summary>
public class LerpColor : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.005f;

    public Color c1 = Color.white;

    public Color c2 = Color.gray;

    public Color intendedColor;

    public float speed = 5f;

    private void Awake()
    {
        intendedColor = GetColor();
    }

    private void Update()
    {
        if (GetComponent<SpriteRenderer>() == null && GetComponent<Graphic>() == null)
        {
            return;
        }

        Color color = GetColor();
        if (color == intendedColor)
        {
            return;
        }

        bool close = ((Vector4)(intendedColor - color)).magnitude < SNAP_DISTANCE;
        SetColor(close ? intendedColor : Color.Lerp(color, intendedColor, speed * Time.deltaTime));
    }

    public void LerpToAltColor()
    {
        intendedColor = c2;
    }

    public void LerpToDefaultColor()
    {
        intendedColor = c1;
    }

    private Color GetColor()
    {
        return LerpAlpha.ReadColor(this);
    }

    private void SetColor(Color color)
    {
        LerpAlpha.WriteColor(this, color);
    }
}
