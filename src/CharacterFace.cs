using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Manage the look of a character's face.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class CharacterFace : MonoBehaviour {

    /// <summary>
    /// The numeric values are kept explicit, and NUM_EMOTIONS is the count, not a real emotion.
    /// </summary>
    public enum Emotion {
        Calm = 0,
        Quiet = 1,
        Sad = 2,
        Angry = 3,
        Happy = 4,
        Possessed = 5,
        NUM_EMOTIONS = 6
    }

    // For in-game emotions, an emotion sprite is:
    // - the face (needed)
    // - the eyes (optional)
    // - the mouth (optional)
    [Serializable]
    public class EmotionSprites {
        public Emotion emotion; // NOTE: If in the future we change the number or meaning of emotions, must also change it in FXCharacterController
        public Sprite face;
        public Sprite eyesOpen;
        public Sprite eyesClosed;
        public Sprite mouthOpen;
        public Sprite mouthClosed;
    }

    public CharacterEyes eyes;
    public CharacterMouth mouth;

    [SerializeField] private Transform headItemMarker;

    public List<EmotionSprites> emotionSprites;

    /// <summary>
    /// Starts at NUM_EMOTIONS so that the first SetEmotion, even to Calm, is never skipped as
    /// unchanged.
    /// </summary>
    private Emotion currentEmotion = Emotion.NUM_EMOTIONS;

    public Transform ItemMarker {
        get { return headItemMarker; }
    }

    /// <summary>
    /// Set to "calm" facial expression by default.
    /// </summary>
    private void Start () {
        SetEmotion (Emotion.Calm);    
    }

    #region utils
    /// <summary>
    /// Get current emotion.
    /// </summary>
    /// <returns>The emotion.</returns>
    public Emotion GetEmotion()
    {
        return currentEmotion;
    }

    /// <summary>
    /// Set emotion by changing sprite.
    /// </summary>
    /// <param name="emotion">Emotion.</param>
    public void SetEmotion(Emotion emotion)
    {
        // An unchanged emotion returns early without redrawing, so sprites swapped on a face since
        // the last call are not shown.
        if (currentEmotion != emotion) {
            currentEmotion = emotion;
            foreach (EmotionSprites expression in emotionSprites) {
                if (expression.emotion == emotion) {
                    DisplayEmotion (expression);
                    return;
                }
            }
            // If we reach here, no sprite was defined for the requested emotion.
            // Fall back to the first defined entry, if any.
            if (emotionSprites.Count > 0) {
                DisplayEmotion (emotionSprites [0]);
            }
        }
    }

    /// <summary>
    /// Display the face sprites corresponding to the emotion
    /// </summary>
    /// <param name="emote"></param>
    private void DisplayEmotion(EmotionSprites emote) {
        if (eyes != null) {
            eyes.eyesOpen = emote.eyesOpen;
            eyes.eyesClosed = emote.eyesClosed;
            // Assume eyes are open - CharacterEyes.PrepareBlink() will correct this if not
            eyes.GetComponent<SpriteRenderer>().sprite = emote.eyesOpen;
        }
        if (mouth != null) {
            mouth.openSprite = emote.mouthOpen;
            mouth.closedSprite = emote.mouthClosed;
            // Two toggles leave mouthIsOpen as it was, but reassign the sprite from the new open
            // or closed pair.
            mouth.ToggleMouthOpen();
            mouth.ToggleMouthOpen(); // string together a toggle so the mouth state is preserved
            
        }
        GetComponent<SpriteRenderer>().sprite = emote.face;
    }
    #endregion
}
