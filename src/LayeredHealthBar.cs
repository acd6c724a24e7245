/*
 * Health bar with a top layer that jumps straight to the new fill. An optional bottom layer's
 * LerpScale target follows it, and particles are moved to the bar's edge.
 */
using UnityEngine;

public class LayeredHealthBar : MonoBehaviour
{
  [SerializeField]
  private Transform topLayer;
  [SerializeField]
  private LerpScale bottomLayer;
  [SerializeField]
  private ParticleSystem particles;
  [SerializeField]
  private ParticleSystem barParticles;
  private const float MAX_SCALE = 14.7f;

  public SpriteRenderer TopLayer
  {
    get
    {
      return topLayer.GetComponent<SpriteRenderer>();
    }
  }

  public void SetFilled(float amount, bool immediate = false)
  {
    // amount is a fraction of the full 14.7 width, e.g. 0.5 gives 7.35.
    var newScale = new Vector2(MAX_SCALE * amount, topLayer.transform.localScale.y);
    topLayer.transform.localScale = newScale;
    if (bottomLayer != null)
    {
      bottomLayer.Scale = newScale;
      if (immediate)
      {
        // Also sets the scale directly, so the bottom layer matches at once.
        bottomLayer.transform.localScale = newScale;
      }
    }
    if (particles != null)
    {
      // Moves the particles to the right edge of the top layer's bounds.
      particles.transform.position = new Vector2(topLayer.GetComponent<Renderer>().bounds.max.x, particles.transform.position.y);
      particles.Stop();
      particles.Play();
    }
    if (amount <= 0f && barParticles != null)
    {
      barParticles.Stop();
    }
  }
}
