/*
 * After a set delay, runs a dialogue event by id with the listed speakers. It then polls each
 * frame until the interaction ends and sets playedEvent, so other code can see the event has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayEventOnStart : MonoBehaviour
{
    [HideInInspector] public bool playedEvent;
    
    [SerializeField] private string id;
    [SerializeField] private float waitBeforeTime;
    [SerializeField] private List<DialogueSpeaker> speakers;
    
    void Start()
    {
        StartCoroutine(WaitThenPlay(waitBeforeTime));
    }

    IEnumerator WaitThenPlay(float wait)
    {
        yield return new WaitForSeconds(wait);

        DialogueHandler.instance.RunEventById(id, speakers);

        while (DialogueHandler.instance.interactionOccurring)
        {
            yield return new WaitForEndOfFrame();
        }

        playedEvent = true;
    }
}
