/*
 * Spawns one-shot hit and block effects from a prefab that is loaded once from Resources and
 * cached in a static field. HitAt and BlockAt both go through Create, which instantiates the
 * prefab, can schedule its destruction and can mirror it. They then hand the new instance to
 * PlayHit or PlayBlock, which move it into place, play a sound and fire an animator trigger.
 */
using UnityEngine;

namespace FlashbackFighter
{
  public class HitEffect : MonoBehaviour
  {
    [SerializeField]
    private ParticleSystem particles;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private ParticleSystem breakParticles;

    private static GameObject loadedPrefab;
    private const string PREFAB_PATH = "Prefabs/FlashbackFighter/HitEffect";

    public static void Initialize()
    {
      // Loads only on the first call. Create calls this every time, so callers need not call it
      // first.
      if (loadedPrefab == null)
      {
        loadedPrefab = Resources.Load<GameObject>(PREFAB_PATH);
      }
    }

    public static HitEffect HitAt(Vector2 position, bool flipped = false, bool autoDestroy = true, bool breakPieces = false)
    {
      var newEffect = Create(flipped, autoDestroy);
      newEffect.PlayHit(position);
      if (breakPieces) newEffect.breakParticles.Play();
      return newEffect;
    }

    public static HitEffect BlockAt(Vector2 position, bool flipped = false, bool autoDestroy = true)
    {
      var newEffect = Create(flipped, autoDestroy);
      newEffect.PlayBlock(position);
      return newEffect;
    }

    private static HitEffect Create(bool flipped, bool autoDestroy)
    {
      Initialize();
      var obj = Instantiate(loadedPrefab);
      if (autoDestroy)
      {
        // With autoDestroy false the instance stays until the caller destroys it.
        Destroy(obj, 3);
      }
      if (flipped)
      {
        obj.transform.localScale = new Vector3(obj.transform.localScale.x * -1, obj.transform.localScale.y, obj.transform.localScale.z);
      }
      return obj.GetComponent<HitEffect>();
    }

    public void PlayBlock(Vector3 pos)
    {
      transform.position = pos;
      // Pitch is randomised between 0.9 and 1.1.
      AudioController.Instance.PlaySoundWithPitch("thud", 0.9f + Random.value * 0.2f);
      anim.SetTrigger("block");
    }

    public void PlayHit(Vector3 pos)
    {
      transform.position = pos;
      AudioController.Instance.PlaySoundAtLimitedFrequency("hit", 0.1f, (0.9f + Random.value * 0.2f));
      anim.SetTrigger("hit");
      // Stopping first restarts the burst even while the particle system is still playing.
      particles.Stop();
      particles.Play();
    }
  }
}
