using UnityEngine;

/// <summary>
/// Cycles the SpriteRenderer beside it through its sprites, one frame every animSpeed seconds (at
/// most one a game frame), while enabled. StopAnimating lets the cycle run back to the first frame
/// before stopping; StopImmediate stops on the first frame at once.
/// </summary>
public class AnimatingSprite : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;

    /// <summary>
    /// Seconds each frame is shown.
    /// </summary>
    public float animSpeed = 0.1f;

    private int frame;
    private float timer;
    private bool stopAtFirstFrame;

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= animSpeed)
        {
            timer = 0f;
            IterateFrame();
            if (stopAtFirstFrame && frame == 0)
            {
                enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows the next sprite, wrapping from the last to the first.
    /// </summary>
    public void IterateFrame()
    {
        if (sprites.Length == 0)
        {
            return;
        }
        frame = (frame + 1) % sprites.Length;
        GetComponent<SpriteRenderer>().sprite = sprites[frame];
    }

    public void StartAnimating()
    {
        stopAtFirstFrame = false;
        enabled = true;
    }

    public void StartFromBeginning()
    {
        SetFirstFrame();
        StartAnimating();
    }

    public void StopAnimating()
    {
        stopAtFirstFrame = true;
    }

    public void StopImmediate()
    {
        enabled = false;
        SetFirstFrame();
    }

    private void SetFirstFrame()
    {
        frame = 0;
        timer = 0f;
        if (sprites.Length > 0)
        {
            GetComponent<SpriteRenderer>().sprite = sprites[0];
        }
    }
}
