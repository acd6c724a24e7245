/*
 * Moves a shape vertically between tier heights and scales and tints a fill object to match.
 * SetTier chooses a target tier. Each unpaused Update then moves the shape toward it at
 * changeSpeed units per second, publishes fillProgress from 1 at the old height to 0 at the
 * target, and disables the component on arrival.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShapeRiser : MonoBehaviour
{
    [SerializeField]
    private Transform shape;
    [SerializeField]
    private Transform fill;

    [HideInInspector]
    public float fillProgress;

    [System.Serializable]
    public class Tier
    {
        public float shapeHeight;
        public float fillScale;
        public Color color = Color.white;
    }

    [SerializeField]
    private List<Tier> tiers;

    private int previousTier;
    private int currentTier;

    private Color intendedColor;

    private float changeSpeed;

    void Start()
    {
        fillProgress = 1;
    }

    public void SetTier(int tier, float speed, bool immediate = false)
    {
        // Asking for the current tier again changes nothing.
        if (currentTier != tier)
        {
            shape.GetComponent<SpriteRenderer>().enabled = true;

            previousTier = currentTier;
            // Requests past either end are clamped to the first or last tier.
            currentTier = Mathf.Clamp(tier, 0, tiers.Count - 1);

            changeSpeed = speed;
            fillProgress = 1;

            if (immediate)
            {
                fillProgress = 0;
                // Placing the shape on the target makes the first UpdateShape finish at once.
                changeSpeed = float.MaxValue;
                shape.localPosition = new Vector2(shape.localPosition.x, tiers[currentTier].shapeHeight);
                UpdateShape();
            }
        }
    }

    private void UpdateShape()
    {
        Tier previous = tiers[previousTier];
        Tier current = tiers[currentTier];

        // Moves only while the shape is still short of the target in the direction of travel;
        // equal tier heights fall to the else branch, so the division below never divides by zero.
        if ((shape.localPosition.y < current.shapeHeight && previous.shapeHeight < current.shapeHeight) || (shape.localPosition.y > current.shapeHeight && previous.shapeHeight > current.shapeHeight))
        {
            float yPos = shape.localPosition.y + Mathf.Sign(current.shapeHeight - previous.shapeHeight) * Time.deltaTime * changeSpeed;

            // Measured before this frame's step: heights 0 to 2 with the shape at 0.5 give |0.5-2|
            // / |0-2| = 0.75.
            fillProgress = Mathf.Abs(shape.localPosition.y - current.shapeHeight) / Mathf.Abs(previous.shapeHeight - current.shapeHeight);
            shape.localPosition = new Vector2(shape.localPosition.x, yPos);
        }
        else
        {
            fillProgress = 0;
            shape.localPosition = new Vector2(shape.localPosition.x, current.shapeHeight);
            enabled = false;
        }

        // Fill scale and colors blend from the previous tier's values at progress 1 to the current
        // tier's at 0.
        float fillScale = Mathf.Lerp(current.fillScale, previous.fillScale, fillProgress);
        fill.localScale = new Vector2(fill.localScale.x, fillScale);

        Color darkenColor = new Color(0.1f, 0.1f, 0.1f);
        // The shape's tint is 0.1 higher than the fill's in each RGB channel.
        shape.GetComponent<SpriteRenderer>().color = Color.Lerp(current.color + darkenColor, previous.color + darkenColor, fillProgress);
        fill.GetComponent<SpriteRenderer>().color = Color.Lerp(current.color, previous.color, fillProgress);
    }

    void Update()
    {
        if (InGameOptions.Paused)
            return;

        UpdateShape();
    }
}
