/*
 * Shows a speech bubble that starts at zero scale, sits beside a speaker, plays one message
 * through SequentialText and shrinks before destroying itself. Callers place it with
 * PositionBubble, SetPosition or SetVisiblePosition and then call ShowMessage, which subscribes to
 * the text's events and starts playback after a short delay. The event handlers jitter or punch
 * the bubble for each character, swap in images and unsubscribe when the message ends. Each
 * placement method records originalPosition, and every jitter or click feedback hands LerpPosition
 * back to that spot. A static counter raises the renderer sorting orders of each newly started
 * bubble, so later bubbles draw above earlier ones.
 */
using UnityEngine;
using EZCameraShake;
using System.Collections;
using TMPro;
using System;
using UnityEngine.Audio;

public class DialogueBubble : MonoBehaviour
{
    /// <summary>
    /// Shared by every bubble and never reset here: it starts at 50, so the first bubble adds 53 to
    /// its renderer orders and the second adds 56.
    /// </summary>
    static int sortOrder = 50;

    [Header("Object References")]
    public SequentialText text;

    public SpriteRenderer image;

    [HideInInspector]
    public bool fixedRotation = false;

    [HideInInspector]
    public float jitterIntensity = 0f;

    [SerializeField]
    Transform pointer;

    [SerializeField]
    Transform sidePointer;

    [SerializeField]
    Transform leftEdgeMarker, rightEdgeMarker, topEdgeMarker, bottomEdgeMarker;

    [Header("Parameters")]
    [SerializeField]
    bool respondToClicks;

    public AudioMixerGroup voiceMixerGroup;

    /// <summary>
    /// On the right-side branch of PositionBubble the x is negated, so a character at (4, 1) gets
    /// the bubble at (3, 3.5).
    /// </summary>
    readonly Vector2 HEAD_OFFSET = new Vector2(1f, 2.5f);

    /// <summary>
    /// Resting local position that the jitter and click feedback return LerpPosition to; each
    /// positioning method rewrites it.
    /// </summary>
    Vector2 originalPosition;

    const string DIALOGUE_IMAGE_PATH = "Art/Story/DialogueImages/";

    // control flags
    bool doingInputFeedback = false;
    /// <summary>
    /// Set by DestroyBubble so Update stops feeding Confirm presses to a bubble that is on its way
    /// out.
    /// </summary>
    bool closing = false;

    void Start()
    {
        // The bubble is collapsed before LerpScale receives a Scale of one; DestroyBubble later
        // gives it zero.
        transform.localScale = new Vector2(0f, 0f);
        GetComponent<LerpScale>().Scale = Vector2.one;

        sortOrder += 3;
        ChangeSortOrders(sortOrder);
    }

    /// <summary>
    /// Any disable, including a parent being deactivated, ends the bubble for good because the
    /// object is destroyed here.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        Destroy(gameObject);
    }

    void Update()
    {
        // While paused nothing below runs: no click release, no click feedback and no rotation
        // reset.
        if (InGameOptions.Paused)
            return;

        // release click response when game resumes
        if (DialogueHandler.instance && respondToClicks)
        {
            bool dialogueUsesClicks = DialogueHandler.instance.interactionOccurring;
            bool dialogueClicksOverwritten = Cursor.instance != null && Cursor.instance.InteractionDuringDialogue;

            // This reduces to "no interaction, or the cursor overrides it"; once cleared,
            // respondToClicks is never set back to true in this class.
            if ((!dialogueUsesClicks) || (dialogueUsesClicks && dialogueClicksOverwritten))
                respondToClicks = false;
        }

        if (text != null)
        {
            // Pushed every frame so the text always sees the bubble's current click state.
            text.BubbleRespondsToClicks = respondToClicks;
        }

        // send click input to the bubble
        if (Input.GetButtonDown("Confirm") && !closing && respondToClicks)
        {
            StopCoroutine(DoInputFeedback());
            StartCoroutine(DoInputFeedback());

            // Skipping only happens when the option allows it; the feedback coroutine runs either
            // way.
            if (GameOptions.options.skippableDialogue)
                text.SkipToEnd();
        }

        // Reapplied every frame so any rotation picked up from parents is cancelled.
        if (fixedRotation)
            transform.rotation = Quaternion.identity;
    }

    #region Public Setters
    public void SetFontAsset(TMP_FontAsset asset)
    {
        // Does nothing when the text object has no TextMeshPro; UpdateFontAsset makes the new font
        // take effect.
        TextMeshPro textAsset = text.GetComponent<TextMeshPro>();

        if (textAsset != null)
        {
            textAsset.font = asset;
            textAsset.UpdateFontAsset();
        }
    }

    public void SetPosition(Vector2 position)
    {
        // The transform, the resting point and the LerpPosition target all get the same value, so
        // jitter settles back here.
        transform.localPosition = position;
        originalPosition = position;
        GetComponent<LerpPosition>().LocalPosition = position;
    }

    /// <summary>
    /// Shifts the bubble until its edge markers lie inside the camera view, and moves the resting
    /// point to match. For example, with the left camera edge at -8 and the left marker at -9, the
    /// bubble moves 1 to the right. The right check runs after the left one, so on a bubble wider
    /// than the view the right edge decides.
    /// </summary>
    public void SetVisiblePosition(CameraController camController, Camera cam, Vector2 speakerPosition)
    {
        var cameraEdgePosition = CameraController.GetCameraEdgePosition(true, cam);
        var cameraEdgePositionRight = CameraController.GetCameraEdgePosition(false, cam);
        var cameraEdgePositionVertical = CameraController.GetCameraEdgePositionVertical(true, cam);
        var cameraEdgePositionVerticalBottom = CameraController.GetCameraEdgePositionVertical(false, cam);

        var adjusted = false;
        if (leftEdgeMarker != null)
        {
            if (cameraEdgePosition > leftEdgeMarker.position.x)
            {
                transform.position = (Vector2)transform.position + Vector2.right * (cameraEdgePosition - leftEdgeMarker.position.x);
                adjusted = true;
            }
        }

        if (rightEdgeMarker != null)
        {
            if (cameraEdgePositionRight < rightEdgeMarker.position.x)
            {
                transform.position = (Vector2)transform.position + Vector2.left * (rightEdgeMarker.position.x - cameraEdgePositionRight);
                adjusted = true;
            }
        }

        if (topEdgeMarker != null)
        {
            if (cameraEdgePositionVertical < topEdgeMarker.position.y)
            {
                transform.position = (Vector2)transform.position + Vector2.down * (topEdgeMarker.position.y - cameraEdgePositionVertical);
                adjusted = true;
            }
        }

        if (bottomEdgeMarker != null)
        {
            if (cameraEdgePositionVerticalBottom > bottomEdgeMarker.position.y)
            {
                transform.position = (Vector2)transform.position + Vector2.up * (cameraEdgePositionVerticalBottom - bottomEdgeMarker.position.y);
                adjusted = true;
            }
        }

        if (adjusted)
        {
            originalPosition = transform.localPosition;
            GetComponent<LerpPosition>().LocalPosition = transform.localPosition;

            // The pointer is flipped only when the bubble actually moved and ended up left of the
            // speaker in world space.
            if (transform.position.x < speakerPosition.x)
            {
                pointer.GetComponent<SpriteRenderer>().flipX = true;
            }
        }
    }

    /// <summary>
    /// Position the dialogue bubble above the character head & facing the correct way
    /// </summary>
    public void PositionBubble(Transform character, bool forceLeft = false, bool forceRight = false, bool relativeToHead = false)
    {
        // Set position
        Vector2 characterPosition = character.transform.position;
        // With relativeToHead, the first CharacterFace child is used as the anchor if there is
        // one; otherwise the character root is used.
        if (relativeToHead && character.GetComponentInChildren<CharacterFace>())
            characterPosition = character.GetComponentInChildren<CharacterFace>().transform.position;

        // get reference to cameraController
        CameraController cameraController = FindObjectOfType<CameraController>();
        // Without a CameraController the focal x is 0, so the character's side is judged against
        // the world origin.
        float camTargetX = cameraController != null ? cameraController.Target.x : 0f;

        // forceRight always picks the left-side branch, while forceLeft only blocks it. For
        // example, a character at x = -3 with the focal at 0 and no forcing gets the bubble at its
        // position plus (1, 2.5).
        if ((character.transform.position.x < camTargetX && !forceLeft) || (forceRight))
        {
            // Character on left side of focal
            // Dialogue bubble is pointing left
            transform.position = characterPosition + HEAD_OFFSET;
        }
        else
        {
            // Character on right side of focal
            // dialog bubble is pointing right
            transform.position = characterPosition + new Vector2(-HEAD_OFFSET.x, HEAD_OFFSET.y);

            // Mirrors the current offsets of the first child and the pointer, so each right-side
            // call toggles them again.
            transform.GetChild(0).localPosition = new Vector2(-transform.GetChild(0).localPosition.x, transform.GetChild(0).localPosition.y);
            pointer.localPosition = new Vector2(-pointer.localPosition.x, pointer.localPosition.y);
            pointer.localScale = new Vector2(-1f, 1f);
        }

        originalPosition = transform.localPosition;
        GetComponent<LerpPosition>().LocalPosition = originalPosition;
    }

    public void ShowMessage(string message)
    {
        // Coroutines cannot start on an inactive object, so the message is dropped while the
        // bubble is disabled.
        if (isActiveAndEnabled)
            StartCoroutine(ShowMessageDelayed(message));
    }

    public void DestroyBubble(bool immediate = false)
    {
        // stop passing button presses to the text limner
        closing = true;
        // closing is set before the active check, so clicks stop even when the object is not in
        // the hierarchy.
        StopCoroutine(DoInputFeedback());

        if (gameObject.activeInHierarchy)
        {
            // Also cancels a pending ShowMessageDelayed and any running jitter or punch before the
            // bubble closes.
            StopAllCoroutines();

            if (immediate)
            {
                Destroy(gameObject);
            }
            else
            {
                StartCoroutine(DestroyBubble());
            }
        }
    }

    /// <summary>
    /// Swaps the bottom pointer for the side pointer; rightSide mirrors the side pointer's x offset
    /// and clears flipY.
    /// </summary>
    public void ShowSidePointer(bool rightSide = false)
    {
        pointer.gameObject.SetActive(false);
        sidePointer.gameObject.SetActive(true);

        if (rightSide)
        {
            sidePointer.transform.localPosition = new Vector2(sidePointer.transform.localPosition.x * -1f, sidePointer.transform.localPosition.y);
            sidePointer.GetComponent<SpriteRenderer>().flipY = false;
        }
    }

    public void HidePointer()
    {
        pointer.gameObject.SetActive(false);
        sidePointer.gameObject.SetActive(false);
    }
    #endregion

    #region PrivateAPI
    /// <summary>
    /// Adds to each renderer's existing order rather than setting it, so relative layering inside
    /// the bubble is kept; inactive children are not included.
    /// </summary>
    void ChangeSortOrders(int changeAmount)
    {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (var r in renderers)
        {
            r.sortingOrder += changeAmount;
        }
    }

    IEnumerator ShowMessageDelayed(string message)
    {
        // Handlers are attached only after the delay, then removed in OnMessageEnded, so each
        // played message subscribes once.
        yield return new WaitForSeconds(0.1f);
        text.DisplayCharacter += OnCharacterDisplayed;
        text.EndMessage += OnMessageEnded;
        text.ImageDisplayed += OnImageDisplayed;
        text.MessageInterrupted += OnMessageInterrupted;
        text.PlayMessage(message);
    }

    /// <summary>
    /// While the debug skip key is held the object is destroyed at once, with no pause or shrink.
    /// </summary>
    IEnumerator DestroyBubble()
    {
        // Wait while destroying
        if (!S6Debug.SkipKeyHeld())
        {
            // The extra 0.35 s pause applies when dialogue is not skippable or clicks are not
            // answered, giving 0.85 s before destruction instead of 0.5 s.
            if (!GameOptions.options.skippableDialogue || !respondToClicks)
                yield return new WaitForSeconds(0.35f);

            GetComponent<LerpScale>().Scale = Vector2.zero;
            yield return new WaitForSeconds(0.5f);
        }

        Destroy(gameObject);
    }

    IEnumerator PunchBubble()
    {
        // Shrinks the bubble to 97.5% for 0.1 s and then restores full scale.
        GetComponent<LerpScale>().Scale = new Vector2(0.975f, 0.975f);
        yield return new WaitForSeconds(0.1f);
        GetComponent<LerpScale>().Scale = Vector2.one;
    }

    IEnumerator JitterBubble()
    {
        // Skipped during click feedback so the two coroutines do not fight over the LerpPosition
        // target; a jitterIntensity of 0 leaves the bubble still.
        if (!doingInputFeedback)
        {
            GetComponent<LerpPosition>().LocalPosition = originalPosition + UnityEngine.Random.insideUnitCircle * jitterIntensity;
            yield return new WaitForSeconds(0.2f);
            GetComponent<LerpPosition>().LocalPosition = originalPosition;
        }
    }

    IEnumerator DoInputFeedback()
    {
        // Read by JitterBubble to stand aside until the feedback finishes.
        doingInputFeedback = true;

        // play a sound at a random pitch
        AudioController.Instance.PlaySoundWithPitch("paper 2", UnityEngine.Random.Range(0.8f, 1.2f), 0.15f);

        // set scale & position
        GetComponent<LerpScale>().Scale = new Vector2(0.98f, 0.98f);

        // The offset is normalized, so the nudge is always 0.025 units long, in a random
        // direction.
        GetComponent<LerpPosition>().LocalPosition = originalPosition + UnityEngine.Random.insideUnitCircle.normalized * 0.025f;

        yield return new WaitForSeconds(0.1f);

        // resume
        GetComponent<LerpPosition>().LocalPosition = originalPosition;
        GetComponent<LerpScale>().Scale = Vector2.one;

        // The flag is only cleared if the coroutine runs to the end; StopAllCoroutines in
        // DestroyBubble can leave it set.
        doingInputFeedback = false;
    }

    void OnImageDisplayed(string image)
    {
        // The name is appended to the folder path, so an image named "Map" loads
        // "Art/Story/DialogueImages/Map"; a missing sprite loads as null and clears the image.
        Sprite sprite = Resources.Load<Sprite>(DIALOGUE_IMAGE_PATH + image);
        this.image.sprite = sprite;
    }

    void OnCharacterDisplayed(string message, int index)
    {
        // Restarted on every displayed character, so jitter follows the typing rhythm.
        StopCoroutine(JitterBubble());
        StartCoroutine(JitterBubble());

        if (text.punchBubble)
        {
            // punchBubble is a one-shot request: it is cleared here so each request produces
            // exactly one punch.
            text.punchBubble = false;
            StopCoroutine(PunchBubble());
            StartCoroutine(PunchBubble());
        }
    }

    void OnMessageEnded()
    {
        // All four handlers are removed so a later ShowMessage on the same text does not attach
        // them a second time.
        text.DisplayCharacter -= OnCharacterDisplayed;
        text.EndMessage -= OnMessageEnded;
        text.ImageDisplayed -= OnImageDisplayed;
        text.MessageInterrupted -= OnMessageInterrupted;

        if (image != null)
            image.sprite = null;
    }

    void OnMessageInterrupted()
    {
        // Plays the default clip of the first Animation found on the bubble or its children.
        GetComponentInChildren<Animation>().Play();
    }
    #endregion
}
