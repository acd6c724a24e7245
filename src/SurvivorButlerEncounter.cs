/*
 * Plays a scripted butler scene when a character enters the volume after the Survivor flashback
 * has started. The current character is frozen and the first dialogue runs with the robed butler.
 * The robe is then thrown, a second dialogue follows, the Spacemarine is selected and tokens are
 * transferred. OnRobeThrown swaps the robed butler for the plain one and sets the robeThrown flag
 * that DoEncounter waits on.
 */
using System.Collections;
using UnityEngine;

public class SurvivorButlerEncounter : CharacterCollisionVolume
{
    [SerializeField]
    private DialogueSpeaker robedButler;
    [SerializeField]
    private DialogueSpeaker butler;
    [SerializeField]
    private DialogueSpeaker barkeepRadio;

    private bool robeThrown;

    protected override void OnCharacterCollision(Character character)
    {
        // Each call that finds the flag met starts its own DoEncounter coroutine.
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted))
            StartCoroutine(DoEncounter());
    }

    IEnumerator DoEncounter()
    {
        robedButler.GetComponent<Collider2D>().enabled = false;
        Character survivor = CharacterSelector.instance.currentCharacter;
        survivor.Movement.leftMovementBlocked = survivor.Movement.rightMovementBlocked = true;
        yield return new WaitForSeconds(5);
        // moveDuringDialogue is off only while the first dialogue is started, and it is restored
        // straight after.
        DialogueHandler.instance.moveDuringDialogue = false;
        DialogueHandler.instance.RunEventById("SurvivorButlerEncounter1", 
            new System.Collections.Generic.List<DialogueSpeaker>() { survivor.GetComponent<DialogueSpeaker>(), robedButler });
        DialogueHandler.instance.moveDuringDialogue = true;
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        yield return new WaitForSeconds(0.25f);
        robedButler.GetComponentInChildren<Animator>().SetTrigger("robethrow");
        // Nothing inside DoEncounter sets robeThrown, so the scene holds here until OnRobeThrown
        // runs.
        yield return new WaitUntil(() => robeThrown);
        butler.GetComponentInChildren<Animator>().Play("robethrow");
        yield return new WaitForSeconds(4);
        // barkeepRadio joins as a third speaker only in this second dialogue.
        DialogueHandler.instance.RunEventById("SurvivorButlerEncounter2", 
            new System.Collections.Generic.List<DialogueSpeaker>() { survivor.GetComponent<DialogueSpeaker>(), butler, barkeepRadio });
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        AudioController.Instance.PlaySound("GrabItem_Telephone");
        // The survivor's movement block is not lifted here; selection moves to the Spacemarine
        // instead.
        CharacterSelector.instance.SelectCharacter(CharacterSelector.instance.GetCharacter(Character.Type.Spacemarine), true);
        CharacterSelector.instance.TransferTokens();
    }

    private void OnRobeThrown()
    {
        robeThrown = true;
        robedButler.gameObject.SetActive(false);
        butler.gameObject.SetActive(true);
        AudioController.Instance.PlaySound("lightning_clap");
        TavernCameraController.instance.Effects.FadeIn(Color.white, 0.05f, true);
    }
}
