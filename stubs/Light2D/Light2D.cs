// Stand-in for Light2D (a 2D lighting asset, global namespace): keeps its color and range.
using UnityEngine;

/// <summary>
/// A 2D light; keeps the color and range set on it (nothing is lit).
/// </summary>
public class Light2D : MonoBehaviour
{
    [SerializeField] private Color lightColor = Color.white;
    [SerializeField] private float range = 1f;

    public Color LightColor
    {
        get { return lightColor; }
        set { lightColor = value; }
    }

    public float Range
    {
        get { return range; }
        set { range = value; }
    }
}
