/*
 * Repeats one message endlessly: whenever the sibling speaker is idle and the game is unpaused, it
 * starts the message again.
 */
using UnityEngine;

public class LoopingDialogue : MonoBehaviour
{
    public string message;

    private DialogueSpeaker speaker;
    
    void Start()
    {
        speaker = GetComponent<DialogueSpeaker>();
    }
    
    void Update()
    {
        if (InGameOptions.Paused) return;
        
        if (!speaker.isSpeaking)
        {
            speaker.SpeakMessage(message);
        }
    }
}
