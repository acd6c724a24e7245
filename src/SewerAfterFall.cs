/*
 * On entering, waits 2.5 seconds, then runs the PostPlatformer dialogue only if the platformer
 * flashback has started and the fighter flashback has not.
 */
using UnityEngine;

public class SewerAfterFall : Room
{
    public override void OnEnter()
    {
        CustomCoroutine.WaitThenExecute(2.5f, PostPlatformerDialogue);
    }

    private void PostPlatformerDialogue()
    {
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted) && !GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted))
        {
            DialogueHandler.instance.RunEventForCurrentCharacter("PostPlatformer");
        }
    }
}
