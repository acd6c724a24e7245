/*
 * Drops the Platformer through the floor when it enters the volume. Movement is locked, the
 * floorboard animation and fall sound start, and one second later StartFall pushes it down to y
 * -33.5. OnLand, the push's completion callback, stops the fall sound and starts the Platformer
 * flashback. Other character types are ignored.
 */
using System;
using UnityEngine;

public class PlatformerFallVolume : CharacterCollisionVolume
{
    [SerializeField]
    private Animation floorBoardsAnim;

    /// <summary>
    /// Stored on collision so that the delayed StartFall and OnLand both act on the same character.
    /// </summary>
    private Character platformer;
    private AudioSource fallSound;

    protected override void OnCharacterCollision(Character character)
    {
        if (character.type == Character.Type.Platformer)
        {
            platformer = character;
            platformer.Movement.leftMovementBlocked = true;
            platformer.Movement.rightMovementBlocked = true;
            platformer.Dialogue.face.SetEmotion(CharacterFace.Emotion.Angry);
            
            fallSound = AudioController.Instance.PlaySound("SWK_FloorFall");
            CustomCoroutine.WaitThenExecute(1, StartFall);
            floorBoardsAnim.Play();
        }
    }

    private void StartFall()
    {
        ((PlatformerAnimationController)platformer.animationController).StartFall();
        // Only y changes; x keeps the current position, and OnLand runs when the push completes.
        platformer.Movement.PushToPosition(new Vector2(platformer.transform.position.x, -33.5f),15,1.5f, OnLand);
        TavernCameraController.instance.MoveSpeed = 20;
        AudioController.Instance.PlaySound("wood_break_1");
    }

    private void OnLand()
    {
        if (fallSound != null)
        {
            fallSound.Stop();
        }
        AudioController.Instance.PlaySound("Platformer_Fall");
        platformer.Dialogue.face.SetEmotion(CharacterFace.Emotion.Calm);
        ((PlatformerAnimationController)platformer.animationController).EndFall();
        // Movement stays blocked after landing, because the flashback starts straight afterwards.
        platformer.Movement.leftMovementBlocked = true;
        platformer.Movement.rightMovementBlocked = true;
        FlashbackManager.instance.StartFlashback(Character.Type.Platformer, true);
    }
}
