using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves the alpha of the SpriteRenderer and/or UI graphic on this object toward a target at a
/// steady rate, in alpha per second. It starts at rest at the alpha it finds.
/// </summary>
public class LinearLerpAlpha : MonoBehaviour
{
    private float intendedAlpha;
    private float speed;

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

        color.a = Mathf.MoveTowards(color.a, intendedAlpha, speed * Time.deltaTime);
        SetColor(color);
    }

    /// <summary>
    /// Fades to alpha at speed per second; float.MaxValue sets it at once.
    /// </summary>
    public void LerpTo(float alpha, float speed)
    {
        intendedAlpha = alpha;
        this.speed = speed;
        if (speed == float.MaxValue)
        {
            Color color = GetColor();
            color.a = alpha;
            SetColor(color);
        }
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
