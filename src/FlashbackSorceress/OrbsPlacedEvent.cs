/*
 * Plays the scripted scene in which an old man transforms and consumes the orbs. On a later load,
 * once the "VallamirReleased" flag is set, Start restores the end state directly. Awake hides the
 * walking old man until PostDialogue brings him in. PreDialogue and PostDialogue override hooks of
 * OverworldPartyEvent. PostDialogue holds DialogueHandler.interactionOccurring true while it
 * scripts movement, spoken lines, animation triggers and flashes, then sets the flag and disables
 * the BoxCollider2D. OnOrbConsumed, reached through the three numbered wrappers, hides one orb at
 * a time. On the third orb it runs ShowCalamity, the same effect Start applies on reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OrbsPlacedEvent : OverworldPartyEvent
    {
        [Header("Orbs Event")]
        [SerializeField] private Color flashColor;

        [SerializeField] private OverworldMovement actualOldMan;
        [SerializeField] private Animator vallamirOldMan;
        [SerializeField] private GameObject vallamirObj;
        [SerializeField] private GameObject vallamirHand1;
        [SerializeField] private GameObject vallamirHand2;

        [SerializeField] private GameObject screenEdgeEffect;
        [SerializeField] private List<GameObject> orbs;
        [SerializeField] private List<SpriteRenderer> churchLights;
        [SerializeField] private Color lightsColor;

        private void Awake()
        {
            // Hidden from the start and activated only at the beginning of PostDialogue.
            actualOldMan.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Rebuilds the finished state without replaying anything: calamity effects on, orbs
            // hidden, both hands shown, old man hidden and the trigger collider off.
            if (GameData.SorceressData.HasFlag("VallamirReleased"))
            {
                // The crossfade is stopped before ShowCalamity sets the calamity loop.
                AudioController.Instance.StopCrossFade();

                ShowCalamity();

                foreach (GameObject orb in orbs)
                {
                    orb.SetActive(false);
                }

                vallamirHand1.SetActive(true);
                vallamirHand2.SetActive(true);

                vallamirOldMan.gameObject.SetActive(false);

                GetComponent<BoxCollider2D>().enabled = false;
            }
        }

        protected override IEnumerator PreDialogue()
        {
            // Requires at least one additional speaker, and the first must be a HumanDialogue; any
            // other type makes the as cast yield null, and the next line then throws.
            HumanDialogue mrsQuarrel = additionalSpeakers[0] as HumanDialogue;
            mrsQuarrel.SetVoiceId("mrsquarrel_voice");
            yield break;
        }

        protected override IEnumerator PostDialogue()
        {
            // Set by hand for the whole sequence, so loops that poll this flag, like the one in
            // LegTrappedEvent, keep waiting until the flag is cleared near the end.
            DialogueHandler.instance.interactionOccurring = true;

            actualOldMan.gameObject.SetActive(true);
            // Places the old man one unit right of the player at his own y, then walks him
            // vertically to y 5.3.
            actualOldMan.transform.position = new Vector2(OverworldPlayerController.instance.transform.position.x + 1, actualOldMan.transform.position.y);
            yield return StartCoroutine(actualOldMan.MoveVerticalTo(5.3f));

            // If the player is below him on arrival, he steps down to 5.2 before his first line
            // and back up to 5.3 before his second.
            bool oldManTurn = OverworldPlayerController.instance.transform.position.y < actualOldMan.transform.position.y;
            if (oldManTurn)
            {
                yield return StartCoroutine(actualOldMan.MoveVerticalTo(5.2f));
            }

            DialogueSpeaker oldManSpeaker = actualOldMan.GetComponentInChildren<DialogueSpeaker>();
            oldManSpeaker.SpeakMessage("[c:R]You didn't wait for me?![w:0.4]");
            // Each spoken line waits for isSpeaking to clear, followed by a fixed pause.
            yield return new WaitUntil(() => !oldManSpeaker.isSpeaking);

            yield return new WaitForSeconds(0.5f);

            if (oldManTurn)
            {
                yield return StartCoroutine(actualOldMan.MoveVerticalTo(5.3f));
            }

            oldManSpeaker.SpeakMessage("[c:R]Who [w:0.3][p]is [w:0.3][p]this?");
            yield return new WaitUntil(() => !oldManSpeaker.isSpeaking);

            yield return new WaitForSeconds(1.5f);

            AudioController.Instance.PlaySound("Vallamir_Transform");
            // Triggers the dissolve animation on the old man; the Vallamir object is activated
            // 1.25 seconds later.
            vallamirOldMan.SetTrigger("dissolve");

            yield return new WaitForSeconds(1.25f);

            vallamirObj.gameObject.SetActive(true);
            yield return new WaitForSeconds(3.0f);

            DialogueSpeaker vallamirSpeaker = vallamirObj.GetComponentInChildren<DialogueSpeaker>();

            DialogueSpeaker ourSpeaker = OverworldPlayerController.instance.GetComponentInChildren<DialogueSpeaker>();

            vallamirSpeaker.SpeakMessage("Heh.[w:0.3] Thanks again Chandrelle.");
            yield return new WaitUntil(() => !vallamirSpeaker.isSpeaking);

            yield return new WaitForSeconds(1.0f);

            ourSpeaker.SpeakMessage("Just[w:0.4] get it over with.");
            yield return new WaitUntil(() => !ourSpeaker.isSpeaking);

            yield return new WaitForSeconds(0.25f);

            vallamirSpeaker.SpeakMessage("Sure thing, girl.[w:0.3]");
            yield return new WaitUntil(() => !vallamirSpeaker.isSpeaking);

            yield return new WaitForSeconds(0.5f);

            AudioController.Instance.PlaySound("Vallamir_DarkMagic");
            vallamirObj.GetComponentInChildren<Animator>().SetTrigger("consume");
            yield return new WaitForSeconds(2.5f);

            vallamirSpeaker.SpeakMessage("[c:R]MMMF![c:B][w:0.4][t:0.2] Delicious.");
            yield return new WaitUntil(() => !vallamirSpeaker.isSpeaking);

            yield return new WaitForSeconds(1.5f);

            // Two flashes one second apart, each revealing one of the two hands.
            OverworldCameraController.instance.Effects.FadeIn(flashColor, 0.5f, true);
            AudioController.Instance.PlaySound("battle_start");
            vallamirHand1.SetActive(true);

            yield return new WaitForSeconds(1.0f);

            OverworldCameraController.instance.Effects.FadeIn(flashColor, 0.5f, true);
            AudioController.Instance.PlaySound("battle_start");
            vallamirHand2.SetActive(true);

            yield return new WaitForSeconds(1.0f);

            vallamirSpeaker.SpeakMessage("Now,[w:0.3] let's have some fun.");
            yield return new WaitUntil(() => !vallamirSpeaker.isSpeaking);
            
            yield return new WaitForSeconds(0.5f);

            vallamirObj.GetComponentInChildren<Animator>().SetTrigger("hide");
            yield return new WaitForSeconds(1.0f);

            // Start checks this flag, so from the next load onward the scene is skipped and its
            // end state is shown instead.
            GameData.SorceressData.AddFlag("VallamirReleased");

            DialogueHandler.instance.interactionOccurring = false;
            // The same collider that Start disables when the flag is already set.
            GetComponent<BoxCollider2D>().enabled = false;
        }

        private void ShowCalamity()
        {
            screenEdgeEffect.SetActive(true);
            OverworldCameraController.instance.ShakeCamera(0.02f, 0.05f, 3.0f, float.MaxValue);
            AudioController.Instance.SetLoop("calamity");
            AudioController.Instance.SetLoopVolume(1.0f);

            foreach (SpriteRenderer light in churchLights)
            {
                light.color = lightsColor;
            }
        }

        /// <summary>
        /// The orb argument is 1-based and indexes orbs[orb - 1]. The pitch 0.8 + 0.1 * orb gives
        /// 0.9, 1.0 and 1.1 for orbs 1 to 3.
        /// </summary>
        private void OnOrbConsumed(int orb)
        {
            OverworldCameraController.instance.Effects.FadeIn(Color.white, 1.0f, true);
            AudioController.Instance.PlaySoundWithPitch("battle_start", 0.8f + (0.1f * orb));
            orbs[orb - 1].SetActive(false);
            if (orb == 3)
            {
                ShowCalamity();
            }
        }

        /// <summary>
        /// Parameterless entry points, one per orb, that each forward their 1-based index.
        /// </summary>
        private void Orb1Consumed()
        {
            OnOrbConsumed(1);
        }

        private void Orb2Consumed()
        {
            OnOrbConsumed(2);
        }

        private void Orb3Consumed()
        {
            OnOrbConsumed(3);
        }
    }
}
