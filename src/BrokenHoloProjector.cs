/*
 * Adds a spark flicker to a puzzle projector. While the game is unpaused and the projector is
 * inside the tavern camera frame, a random 0.2 to 1 s countdown plays a pitched spark sound,
 * restarts the particles and advances the sprite one frame. EndFlicker advances it again 0.25 s
 * later.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrokenHoloProjector : PuzzleHoloProjector
{
    [Header("Broken Projector")]
    [SerializeField] private AnimatingSprite sprite;
    [SerializeField] private ParticleSystem particles;

    private float timer;

    protected override void Update()
    {
        if (InGameOptions.Paused) return;
        
        base.Update();

        if (TavernCameraController.instance.PointIsWithinFrame(transform.position, 0f))
        {
            timer -= Time.deltaTime;

            if (timer < 0f)
            {
                AudioController.Instance.PlaySoundWithPitch("Spark", CustomRandom.RandomBetween(0.9f, 1.1f), .25f);
            
                // Stopping before playing restarts the burst even if the previous one is still
                // running.
                particles.Stop();
                particles.Play();
            
                sprite.IterateFrame();

                CustomCoroutine.WaitThenExecute(.25f, EndFlicker, false);

                timer = CustomRandom.RandomBetween(0.2f, 1f);
            }
        }
    }

    private void EndFlicker()
    {
        sprite.IterateFrame();
    }
}
