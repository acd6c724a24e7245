/*
 * The pixel-form player controller. It starts inactive and is shown by the gate, which then calls
 * ContinueInInputDirection to set moveDir from held buttons. It pauses for dialogue only while an
 * interaction is running without transmissions.
 */
using FlashbackSorceress;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineOverworldController : OverworldPlayerController
    {
        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(false); //they try to move before we can handle it
        }

        public void ContinueInInputDirection()
        {
            // The checks run in order and later ones overwrite earlier ones, so holding left and
            // down gives down; with nothing held, moveDir is unchanged.
            if (Input.GetButton("MoveLeft"))
            {
                moveDir = Vector2.left;
            }
            
            if (Input.GetButton("MoveRight"))
            {
                moveDir = Vector2.right;
            }

            if (Input.GetButton("MoveDown"))
            {
                moveDir = Vector2.down;
            }

            if (Input.GetButton("EnterDoor"))
            {
                moveDir = Vector2.up;
            }
        }

        //mild hack - needed to keep the pixel spacemarine stopped in his place during collision events, etc
        protected override bool PauseForDialogue()
        {
            return SpacemarineDialogueHandler.Instance.interactionOccurring && !SpacemarineDialogueHandler.Instance.UsingTransmissions;
        }
    }
}
