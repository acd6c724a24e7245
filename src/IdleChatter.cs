/*
 * Generates wordless background chatter by feeding the speakers fake displayed characters, which
 * trigger their voice blips and mouth movement. Each frame, Update checks whether chatter is
 * allowed. When it becomes allowed, it resets the pause and points two speakers' heads at each
 * other. When it stops being allowed, it closes every mouth and hands cursor tracking back to the
 * selected character. While chatting, one pause timer alternates between letters, word breaks and
 * speaker changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class IdleChatter : MonoBehaviour
{
    [SerializeField] private List<HumanDialogue> speakers;
    [SerializeField] private float minimumDistanceApart = 0f;
    [SerializeField] private bool noHeadTracking = false;

    /// <summary>
    /// Index into speakers of whoever is chattering now; ChangeSpeaker wraps it back to 0 past the
    /// end.
    /// </summary>
    private int currentSpeakerIndex;

    private const int MAX_WORD_LENGTH = 4;
    private const int MAX_SENTENCE_LENGTH = 3;

    private int currentWordLength = 0;
    private int currentSentenceLength = 0;
    
    private float pauseTime;
    private float wordSpeed;

    private bool wasChattering = true;

    private void SpeakGeneratedDialogue()
    {
        pauseTime -= Time.deltaTime;

        if (pauseTime < 0f)
        {
            // The chance of ending the word grows with its length: 0 after no letters, 0.5 after
            // 2, and close to certain at 4. Words therefore run about 1 to 4 letters.
            if (UnityEngine.Random.value < (float)currentWordLength / (float)MAX_WORD_LENGTH)
            {
                NewWord();
            }
            else
            {
                SpeakLetter();
            }
        }
    }

    private void NewWord()
    {
        currentWordLength = 0;
        // Integer Range excludes 5, so gaps between words are 0.1 to 0.4 s, and letters inside the
        // next word come 0.06 to 0.14 s apart.
        pauseTime = UnityEngine.Random.Range(1, 5) * 0.1f;
        wordSpeed = 0.06f + (UnityEngine.Random.value * 0.08f);
        currentSentenceLength += 1;

        // Sentences use the same growing chance: one in three after the first word. A switch
        // resets the count and gives a longer 0.5 s pause.
        if (UnityEngine.Random.value < (float) currentSentenceLength / (float) MAX_SENTENCE_LENGTH)
        {
            currentSentenceLength = 0;
            ChangeSpeaker();
            pauseTime = 0.5f;
        }
    }
    
    private void SpeakLetter()
    {
        currentWordLength += 1;
        pauseTime = wordSpeed;

        // An empty message makes HumanDialogue skip its question-mark lilt, so only the voice
        // sound and mouth toggle happen.
        speakers[currentSpeakerIndex].OnCharacterDisplayed(string.Empty, 0);
    }

    #region Unity Methods

    private void Start()
    {
        if (ChatterConditionsMet())
        {
            ResumeChatter();
        }
    }

    private void Update()
    {
        if (ChatterConditionsMet())
        {
            // Start already resumes when conditions hold at first. Because wasChattering starts
            // true, failing conditions on the first frame run InterruptChatter once.
            if (!wasChattering)
            {
                ResumeChatter();
            }
            
            SpeakGeneratedDialogue();

            wasChattering = true;
        }
        else
        {
            if (wasChattering)
            {
                InterruptChatter();
            }
            
            wasChattering = false;

        }
    }
    

    private void ResumeChatter()
    {
        // Delays the first letter by 1 s each time chatter begins or resumes.
        pauseTime = 1f;

        // If there are two characters, make them lock focus on each other.
        if (speakers.Count == 2 && !noHeadTracking)
        {
            var headRotator1 = speakers[0].GetComponentInChildren<HeadRotator>();
            var headRotator2 = speakers[1].GetComponentInChildren<HeadRotator>();
            
            headRotator1.TrackSpecificTarget(speakers[1].transform);
            headRotator2.TrackSpecificTarget(speakers[0].transform);
        }
    }

    public void InterruptChatter()
    {
        foreach (var speaker in speakers)
        {
            speaker.mouth.CloseMouth();

            if (speaker == CharacterSelector.instance.currentCharacter.Dialogue)
            {
                speaker.GetComponentInChildren<HeadRotator>().TrackCursor();
            }
        }
    }

    private void ChangeSpeaker()
    {
        currentSpeakerIndex += 1;

        if (currentSpeakerIndex >= speakers.Count)
        {
            currentSpeakerIndex = 0;
        }
    }
    
    /// <summary>
    /// Chatter needs no dialogue interaction and no selected speaker. With exactly two speakers,
    /// they must also be at most minimumDistanceApart apart; with any other count, distance is
    /// ignored.
    /// </summary>
    private bool ChatterConditionsMet()
    {
        bool speakerNotSelected = true;

        foreach (var speaker in speakers)
        {
            if (speaker.GetComponent<Character>().IsSelected)
            {
                speakerNotSelected = false;
            }
        }

        bool speakersCloseEnough = true;
        
        if (speakers.Count == 2 && Vector2.Distance(speakers[0].transform.position, speakers[1].transform.position) > minimumDistanceApart)
        {
            speakersCloseEnough = false;
        }
        
        return !DialogueHandler.instance.interactionOccurring && speakersCloseEnough && speakerNotSelected;
    }

    #endregion
}
