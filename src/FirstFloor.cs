/*
 * Stages the tavern's first floor across story progress. OnEnter shows the kitchen teleporter and
 * knocking door only between SurvivorFlashbackStarted and ControlRoomUnlocked. For the Spacemarine
 * once MachineGunFound is met, it starts either IrvingEvent, which slows time, waits for Confirm
 * and starts the Spacemarine flashback, or PostSpacemarineFlashback, which replays the shot, runs
 * barkeep dialogue and offers a yes/no ending choice. The choice arrives through OnInteracted,
 * which writes endingSelected and satisfiedWithEnding for the waiting coroutine to read.
 * DialogueHandler.interactionOccurring is raised by ConfigureForIrvingScene and held raised across
 * each dialogue wait until the no branch clears it.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using FlashbackSpacemarine;

public class FirstFloor : Room 
{
    [Header("First Floor Room")]
        [SerializeField] private GameObject knockingDoorAnim;
        [SerializeField] private Teleporter toKitchenTeleporter;
        [SerializeField] private Teleporter toGuestRoomTeleporter;
        [SerializeField] List<IdleChatter> idleChatter;

    [Header("Irving Event")]
        [SerializeField] private GameObject irving;
        [SerializeField] private Transform barkeepPosition;
        [SerializeField] private Transform swkPosition;
        [SerializeField] private Transform brycePosition;
        [SerializeField] private Transform chandrellePosition;
        [SerializeField] private CrosshairUI crossHairUI;
        [SerializeField] private List<DialogueSpeaker> speakers;
        [SerializeField] AudioSource gramophoneAudio;
        [SerializeField] DoorVolume kitchenDoor;

    [Header("Post-Spacemarine")]
        [SerializeField] BarkeepNPC barkeep;
        [SerializeField] GameObject endingSelect;
        [SerializeField] GameObject outsideDoor;
        [SerializeField] List<SeatVolume> seatsToDisable;
        /// <summary>
        /// These are written only by OnInteracted and polled by PostSpacemarineFlashback. Nothing
        /// here resets them, so once a choice is made a later wait on endingSelected passes at
        /// once.
        /// </summary>
        bool endingSelected;
        bool satisfiedWithEnding;
        /// <summary>
        /// Buttons are matched by substring with Contains, so any object whose name includes one of
        /// these strings counts as that answer.
        /// </summary>
        const string YES_BUTTON_NAME = "yes_panel";
        const string NO_BUTTON_NAME = "no_panel";
    
    
        /// <summary>
        /// Runs on OnEnable rather than OnEnter, so the aftermath is staged whenever this component
        /// is enabled while the FirstPersonProtagonist is selected.
        /// </summary>
        private void OnEnable () {
            CheckPostIrvingEvent();
        }
        public override void OnEnter () 
        {
            SetTeleportersActive();
            CheckShowDoorAnim();
            CheckStartIrvingEvent();
        }

        void SetTeleportersActive()
        {
            // True only in the window after SurvivorFlashbackStarted is met and before
            // ControlRoomUnlocked is; exactly one of the two teleporters is active at a time.
            bool tavernVisible = GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) && !GameData.ProgressFlagMet(GameData.MainProgressFlag.ControlRoomUnlocked);
            toKitchenTeleporter.gameObject.SetActive(tavernVisible);
            toGuestRoomTeleporter.gameObject.SetActive(!tavernVisible);
        }
        void CheckShowDoorAnim () {
            // Uses the same window as SetTeleportersActive, so the knocking door shows exactly
            // when the kitchen teleporter does; changing one condition means changing both.
            bool tavernVisible = GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) && !GameData.ProgressFlagMet(GameData.MainProgressFlag.ControlRoomUnlocked);
            knockingDoorAnim.SetActive(tavernVisible);
        }

        void CheckStartIrvingEvent () 
        {
            if (GameData.ProgressFlagMet(GameData.MainProgressFlag.MachineGunFound) && CharacterSelector.instance.currentCharacter.type == Character.Type.Spacemarine) {
                // SpacemarineFlashbackStarted picks the scene: when unset the shooting sequence
                // runs, and when set its aftermath runs.
                if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted)) StartCoroutine(IrvingEvent());
                else StartCoroutine(PostSpacemarineFlashback());
            }
        }
        void CheckPostIrvingEvent () 
        {
            if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted) && CharacterSelector.instance.currentCharacter.type == Character.Type.FirstPersonProtagonist) {
                irving.SetActive(true);
                irving.GetComponentInChildren<Animator>().SetTrigger("dead");
                CharacterFace face = irving.GetComponentInChildren<CharacterFace>();
                face.SetEmotion(CharacterFace.Emotion.Sad);
                face.mouth.OpenMouth();
                
                // Passing false leaves the barkeep where it is, while the three companions are
                // still moved to their marks and turned toward Irving.
                ConfigureCharacters(false);
                StartCoroutine(WaitThenSetExpressions());
                foreach (var item in idleChatter) item.gameObject.SetActive(false);
                EnableFrontDoor();
            }
        }
        void EnableFrontDoor () {
            outsideDoor.SetActive(true);
            foreach (var item in seatsToDisable) {
                // Both the SeatVolume component and its collider are disabled, so the seat neither
                // updates nor detects contacts.
                item.enabled = false;
                item.GetComponent<Collider2D>().enabled = false;
            }
        }
    
        /// <summary>
        /// Moves the barkeep (when asked) and three companion characters to their scene markers and
        /// turns them left. The barkeep takes both coordinates from its marker, while each
        /// companion keeps its own y and takes only the marker's x.
        /// </summary>
        void ConfigureCharacters (bool includingBarkeep = true) 
        {
            if (includingBarkeep){
                barkeep.transform.position = new Vector2(barkeepPosition.position.x, barkeepPosition.transform.position.y);
                barkeep.GetComponentInChildren<BarkeepAnimationController>().SetFacing(Facing.Left);
            }
            
            Character swk = CharacterSelector.instance.GetCharacter(Character.Type.Platformer);
            swk.transform.position = new Vector2(swkPosition.position.x, swk.transform.position.y);
            swk.animationController.SetFacing(Facing.Left);
            swk.animationController.Head.TrackSpecificTarget(irving.transform);
            
            Character bryce = CharacterSelector.instance.GetCharacter(Character.Type.Fighter);
            bryce.transform.position = new Vector2(brycePosition.position.x, bryce.transform.position.y);
            bryce.animationController.SetFacing(Facing.Left);
            bryce.animationController.Head.TrackSpecificTarget(irving.transform);
            
            Character chandrelle = CharacterSelector.instance.GetCharacter(Character.Type.Sorceress);
            chandrelle.transform.position = new Vector2(chandrellePosition.position.x, chandrelle.transform.position.y);
            chandrelle.animationController.SetFacing(Facing.Left);
            chandrelle.animationController.Head.TrackSpecificTarget(irving.transform);
        }

        void SetCharacterExpressions () {
            Character swk = CharacterSelector.instance.GetCharacter(Character.Type.Platformer);
            swk.Dialogue.face.SetEmotion(CharacterFace.Emotion.Quiet);
            Character bryce = CharacterSelector.instance.GetCharacter(Character.Type.Fighter);
            bryce.Dialogue.face.SetEmotion(CharacterFace.Emotion.Quiet);
            Character chandrelle = CharacterSelector.instance.GetCharacter(Character.Type.Sorceress);
            chandrelle.Dialogue.face.SetEmotion(CharacterFace.Emotion.Quiet);
            
        }

        /// <summary>
        /// Pauses every AudioSource returned by FindObjectsOfType, which skips inactive objects.
        /// Sources that carry a RoomAudioSource are silenced through its flag instead, which the no
        /// branch of PostSpacemarineFlashback later clears.
        /// </summary>
        void PauseAllAudio () {
            AudioSource[] allAudioSources = GameObject.FindObjectsOfType<AudioSource>();

            foreach (var item in allAudioSources) {
                RoomAudioSource roomSource = item.GetComponent<RoomAudioSource>();
                if (roomSource == null) item.Pause();
                else roomSource.Silenced = true;
            }
        }

        /// <summary>
        /// Defers SetCharacterExpressions to the end of the current frame, the same delay
        /// ConfigureForIrvingScene uses before setting expressions.
        /// </summary>
        IEnumerator WaitThenSetExpressions () {
            yield return new WaitForEndOfFrame();
            SetCharacterExpressions();
        }

        /// <summary>
        /// Shared setup for both scenes. It raises interactionOccurring, puts the current character
        /// at the kitchen door's x facing right with movement blocked, shows Irving and places
        /// every character including the barkeep.
        /// </summary>
        IEnumerator ConfigureForIrvingScene () 
        {
            DialogueHandler.instance.interactionOccurring = true;
            Character spacemarine = CharacterSelector.instance.currentCharacter;
            spacemarine.animationController.SetFacing(Facing.Right);
            spacemarine.Movement.SetPosition(new Vector2(kitchenDoor.transform.position.x, spacemarine.transform.position.y));
            spacemarine.Movement.SetMovementBlocked(true);
            irving.SetActive(true);
            ConfigureCharacters();
            
            yield return new WaitForEndOfFrame();
            SetCharacterExpressions();

            ControlsHintManager.instance.ShowEnterDoor(false);
            foreach (var item in idleChatter) item.gameObject.SetActive(false);
        }

        void FocusCamOnCharacter (GameObject character) {
            // The x comes from the target and the y from the current character plus the camera's
            // characterOffset, so the focus height stays level with the player whichever character
            // is framed.
            float yPos = CharacterSelector.instance.currentCharacter.transform.position.y + TavernCameraController.instance.characterOffset;
            Vector2 focusPos = new Vector2(character.transform.position.x, yPos);
            TavernCameraController.instance.SetFocusPoint(focusPos, 4);
        }

        IEnumerator IrvingEvent ()
        {
            // Yielding on StartCoroutine waits until the setup, including its end-of-frame
            // expression step, has finished.
            yield return StartCoroutine(ConfigureForIrvingScene());
            gramophoneAudio.Pause();
            AudioController.Instance.PlaySound("gramophone_stop");
            yield return new WaitForSeconds(1);

            DialogueHandler.instance.RunEventById("IrvingEvent1", speakers);
            FocusCamOnCharacter(irving);
            DialogueHandler.instance.doNotZoomOut = true;
            // Dialogue clears interactionOccurring when it ends; it is raised again at once so the
            // scene still counts as an interaction.
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            DialogueHandler.instance.interactionOccurring = true;
            FocusCamOnCharacter(irving);
            yield return new WaitForSeconds(0.1f);
            // Scaled time now runs at a fifth of normal speed, so the later waits use
            // WaitForSecondsRealtime; a WaitForSeconds(1) here would last 5 real seconds.
            Time.timeScale = 0.2f;
            Character spacemarine = CharacterSelector.instance.currentCharacter;
            SpacemarineAnimationController animController = spacemarine.animationController as SpacemarineAnimationController;
            
            animController.SetAimingGun(true);
            PauseAllAudio();
            AudioController.Instance.PlaySound("Sniper_Focus buildup");
            yield return new WaitForSecondsRealtime(1);
            // Not awaited: CrossHairUpdate loops forever and runs alongside the rest of this
            // coroutine.
            StartCoroutine(CrossHairUpdate());
            AudioSource heartBeat = AudioController.Instance.PlaySound("Heart_Beat");
            heartBeat.loop = true;

            // Polled each frame. Firing depends only on Confirm being held, since the crosshair's
            // hover state only sets its intensity and a sound.
            yield return new WaitUntil(() => Input.GetButton("Confirm"));
            Time.timeScale = 1;
            AudioController.Instance.PlaySound("Gun_Click");
            AudioController.Instance.PlaySound("Sniper_Focus buildup");
            animController.GetComponent<Animator>().SetTrigger("fire gun");
            
            AudioSource gunshot = AudioController.Instance.PlaySound("PreFlashback_Gunshot");
            DontDestroyOnLoad(gunshot.gameObject); //This sound needs to continue playing over scene change
            yield return new WaitForSecondsRealtime(0.1f);
            // Resets the headlamp config, then starts the Spacemarine flashback at once; the
            // gunshot object was kept alive above so the sound continues across that change.
            SaveLoad.SaveConfigs.ResetHeadlamp();
            FlashbackManager.instance.StartFlashbackImmediate(Character.Type.Spacemarine);
        }

        IEnumerator PostSpacemarineFlashback () {
            
            gramophoneAudio.Pause();
            yield return StartCoroutine(ConfigureForIrvingScene());
            // The barkeep component stays disabled through the shot. It is enabled only for its
            // step to the left and again at the end of the no branch.
            barkeep.enabled = false;
            FocusCamOnCharacter(irving);
            Character spacemarine = CharacterSelector.instance.currentCharacter;
            SpacemarineAnimationController animController = spacemarine.animationController as SpacemarineAnimationController;
            spacemarine.Dialogue.face.SetEmotion(CharacterFace.Emotion.Quiet);
            // The head aims at a fixed world point rather than at Irving.
            animController.GetComponentInChildren<HeadRotator>().TrackPoint(new Vector2(100, 3));
            animController.SetAimingGun(true);
            animController.SetAimHeight(false);
            AudioController.Instance.PlaySound("Sniper_Focus buildup");
            
            yield return new WaitForSeconds(1.5f);
            PauseAllAudio();
            animController.GetComponent<Animator>().SetTrigger("fire gun");
            AudioController.Instance.PlaySound("PreFlashback_Gunshot");
            Animator irvingAnim = irving.GetComponentInChildren<Animator>();
            irvingAnim.SetTrigger("shot");
            irving.GetComponent<HumanDialogue>().face.SetEmotion(CharacterFace.Emotion.Sad);
            TavernCameraController.instance.Effects.FadeIn(Color.white);

            yield return new WaitForSeconds(0.25f);
            // From here SetTimePaused freezes animators, particles, heads, eyes and holoprojectors
            // while Time.timeScale stays 1, so the WaitForSeconds calls below still run at normal
            // speed.
            SetTimePaused(true);
            yield return new WaitForSeconds(4.5f);
            BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
            barkeepDialogue.BubbleOffset = new Vector2(-0.5f, -0.5f);
            barkeepDialogue.SpeakMessage("[t:0.2]Well...[w:1][t:0] There it is.[w:1]");
            yield return new WaitUntil(() => !barkeepDialogue.isSpeaking);
            yield return new WaitForSeconds(0.5f);
            barkeep.enabled = true;
            // Walks the barkeep 0.75 units left of where it stands; for example, from x 2 to x
            // 1.25.
            barkeep.DoMoveToPoint((Vector2)barkeep.transform.position + Vector2.left * 0.75f);
            AudioController.Instance.PlaySound("Squeak 3");
            yield return new WaitForSeconds(1f);
            FocusCamOnCharacter(barkeep.gameObject);
            yield return new WaitForSeconds(0.5f);
            TavernCameraController.instance.SetZoom(4.5f, 0.25f);
            barkeepDialogue.SetFacingFront(true);
            barkeepDialogue.BubbleOffset = new Vector2(-0.5f, -0.5f);
            // Yields until the barkeep dialogue ends; BarkeepDialogueEvent leaves
            // interactionOccurring raised.
            yield return StartCoroutine(BarkeepDialogueEvent("BarkeepFakeEnding1"));
            barkeep.enabled = false;
            
            endingSelect.SetActive(true);
            AudioController.Instance.PlaySound("select");
            // Blocks until OnInteracted reports a yes or no press on the endingSelect panel.
            yield return new WaitUntil(() => endingSelected);
            endingSelect.SetActive(false);
            
            // Yes fades to black and loads the credits scene. No unfreezes the tavern, plays a
            // second barkeep event and hands control to the FirstPersonProtagonist.
            if (satisfiedWithEnding) {
                yield return new WaitForSeconds(1);
                barkeepDialogue.SpeakMessage("[e:Quiet]Hm.[w:0.5] Very well.[w:1]");
                yield return new WaitUntil(() => !barkeepDialogue.isSpeaking);
                yield return new WaitForSeconds(1);
                TavernCameraController.instance.Effects.FadeOut(Color.black, 0.25f);
                yield return new WaitForSeconds(2.5f);
                SceneLoader.Load("credits_1");
            }
            else {
                yield return new WaitForSeconds(0.25f);
                AudioController.Instance.PlaySound("Sniper_Focus buildup");
                yield return new WaitForSeconds(1f);
                animController.Head.enabled = false;
                animController.SetAimingGun(false);
                SetTimePaused(false);
                // Unsilences every active RoomAudioSource, then silences the barkeep's own one
                // again.
                RoomAudioSource[] sources = FindObjectsOfType<RoomAudioSource>();
                foreach (var item in sources) item.Silenced = false;
                barkeep.GetComponentInChildren<RoomAudioSource>().Silenced = true;
                
                yield return new WaitForSeconds(1f);
                yield return StartCoroutine(BarkeepDialogueEvent("BarkeepFakeEnding2"));
                
                // Control passes to the FirstPersonProtagonist and tokens are transferred; the
                // barkeep returns to its idle state and stops facing front.
                CharacterSelector.instance.Enable();
                CharacterSelector.instance.SelectCharacter(CharacterSelector.instance.GetCharacter(Character.Type.FirstPersonProtagonist));
                CharacterSelector.instance.TransferTokens();
                barkeep.enabled = true;
                barkeep.SwitchToState(BarkeepNPC.State.Idle);
                barkeepDialogue.SetFacingFront(false);
                // Clears the interaction flag held since ConfigureForIrvingScene and sets the
                // cursor's BlockItemInteractions back to false.
                DialogueHandler.instance.interactionOccurring = false;
                Cursor.instance.BlockItemInteractions = false;
                gramophoneAudio.Play();
                gramophoneAudio.GetComponent<RoomAudioSource>().Silenced = false;
            }

        }

        /// <summary>
        /// Runs a dialogue event with the barkeep as sole speaker and waits until
        /// interactionOccurring drops. It then raises the flag again to keep the scene an
        /// interaction and refocuses the camera on the barkeep.
        /// </summary>
        private IEnumerator BarkeepDialogueEvent (string id) {
            BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
            DialogueHandler.instance.doNotZoomOut = true;
            DialogueHandler.instance.RunEventById(id, new List<DialogueSpeaker> { barkeepDialogue });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            DialogueHandler.instance.interactionOccurring = true;
            FocusCamOnCharacter(barkeep.gameObject);
        }
    
        /// <summary>
        /// Freezes or unfreezes Irving, every character in CharacterSelector.Characters and every
        /// active HoloProjector; Time.timeScale is untouched.
        /// </summary>
        private void SetTimePaused (bool paused) {
            SetCharacterPaused(irving, paused);
            foreach (Character c in CharacterSelector.instance.Characters) {
                SetCharacterPaused(c.gameObject, paused);
            }
            HoloProjector[] projectors = GameObject.FindObjectsOfType<HoloProjector>();
            foreach (var item in projectors) {
                item.SetPaused(paused);
            }
        }
        /// <summary>
        /// Requires an Animator somewhere under c, since its speed is set without a null check;
        /// speed 0 holds the pose. Blinking is turned off and any CharacterMovement is disabled in
        /// both directions, while the head and eyes components follow !paused.
        /// </summary>
        private void SetCharacterPaused (GameObject c, bool paused) {
            ParticleSystem[] particles = c.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in particles) {
                    if (paused) p.Pause();
                    else p.Play();
                }
                CharacterMovement movement = c.GetComponentInChildren<CharacterMovement>();
                if (movement != null) movement.enabled = false;
                c.GetComponentInChildren<Animator>().speed = paused ? 0 : 1;
                HeadRotator head = c.GetComponentInChildren<HeadRotator>();
                if (head != null) head.enabled = !paused;
                CharacterEyes eyes = c.GetComponentInChildren<CharacterEyes>();
                if (eyes != null) {
                    eyes.SetBlinking(false);
                    eyes.enabled = !paused;
                }
        }

        /// <summary>
        /// Each frame, checks whether the cursor lies inside Irving's BoxCollider2D bounds and sets
        /// the crosshair intensity to 1 or 0. The switch sound plays only on the frame the cursor
        /// enters: outside then inside plays it once, and inside twice in a row plays nothing.
        /// </summary>
        IEnumerator CrossHairUpdate () {
            crossHairUI.gameObject.SetActive(true);
            bool wasHovering = false;
            while (true) {
                bool hoveringOverIrving = irving.GetComponent<BoxCollider2D>().bounds.Contains(Cursor.instance.transform.position);
                crossHairUI.SetIntensity(hoveringOverIrving ? 1 : 0);
                if (hoveringOverIrving && !wasHovering) {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("UI_SwitchCharacters", 0.2f, 1, 1);
                }
                wasHovering = hoveringOverIrving;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// NO_BUTTON_NAME is checked first, so a name containing both strings counts as no; names
        /// with neither are ignored and leave endingSelected false.
        /// </summary>
        public void OnInteracted (SendMessageUpInteractable button) {
            if (button.name.Contains(NO_BUTTON_NAME)) {
                satisfiedWithEnding = false;
                endingSelected = true;
                AudioController.Instance.PlaySound("select");
            }
            else if (button.name.Contains(YES_BUTTON_NAME)) {
                satisfiedWithEnding = true;
                endingSelected = true;
                AudioController.Instance.PlaySound("select");
            }
        }
        public void OnCursorEntered (SendMessageUpInteractable button) {
            // Hovering over either answer tints it gold; leaving restores white.
            if (button.name.Contains(NO_BUTTON_NAME) || button.name.Contains(YES_BUTTON_NAME)) SetButtonColors(button.gameObject, TextColorUtil.GOLD_COLOR);
        }
        public void OnCursorExited (SendMessageUpInteractable button) {
            if (button.name.Contains(NO_BUTTON_NAME) || button.name.Contains(YES_BUTTON_NAME)) SetButtonColors(button.gameObject, Color.white);
        }
        /// <summary>
        /// Colours only the first SpriteRenderer and the first TextMeshPro found under the button.
        /// </summary>
        void SetButtonColors (GameObject button, Color c) {
            button.GetComponentInChildren<SpriteRenderer>().color = c;
            button.GetComponentInChildren<TextMeshPro>().color = c;
        }
}
