using System.Collections;
using UnityEngine;

public class StaticTextDialogueSpeaker : DialogueSpeaker
{
    [SerializeField] private StaticTextDialogue dialogue;
    [SerializeField] private bool clearAfterLine = true;
    private Coroutine completionRoutine;
    
    public override void SpeakMessage(string message)
    {
        isSpeaking = true;
        
        dialogue.SpeakMessage(message);

        if (completionRoutine != null)
        {
            StopCoroutine(completionRoutine);
        }

        completionRoutine = StartCoroutine(WaitForCompletion());
    }

    private IEnumerator WaitForCompletion()
    {
        yield return new WaitWhile(() => dialogue.IsSpeaking);

        // Speaking ends before the 1.5 s linger, so the next line can start while this text is
        // still shown; starting a new line cancels this pending clear.
        isSpeaking = false;

        yield return new WaitForSeconds(1.5f);
        
        if (clearAfterLine)
        {
            dialogue.staticText.Clear();
        }
    }
}
