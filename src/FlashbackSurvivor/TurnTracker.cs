/*
 * Records a snapshot of the board at the start of each player turn and lets the player rewind to
 * one of them. OnPlayerTurn appends a TurnState and points turnIndex at it. Reverse and forward
 * presses move turnIndex and load that snapshot through UnitManager; confirm or reset commits by
 * deleting every later snapshot. The first reverse press only reloads the current turn, and later
 * presses step back. Snapshots can be copied to a static list before a scene reload and restored
 * in Start.
 */
using FlashbackPlatformer;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

namespace FlashbackSurvivor
{
    /// <summary>
    /// Snapshot of one unit: its GameObject name, grid cell, facing, copied stats and the string
    /// returned by the unit's CreateStateCustomData.
    /// </summary>
    [Serializable]
    public class UnitState
    {
        public string prefabId;
        public int x;
        public int y;
        public Facing facing;
        public UnitStats stats;
        public string customData;
    }

    /// <summary>
    /// Snapshot of one player turn: units, music loop position, mine and gas cells, scrap, and
    /// whether a skull was used on that turn.
    /// </summary>
    [Serializable]
    public class TurnState
    {
        public List<UnitState> unitStates = new List<UnitState>();
        public float loopTimeNormalized;
        public List<Vector2> mineLocations;
        public List<Vector2> gasLocations;
        public int scrapAmount;
        public bool usedSkull;
    }

    public class TurnTracker : MonoBehaviour
    {
        public static TurnTracker instance;
        /// <summary>
        /// Name of a unit's GameObject. SayDialogueLine looks up the unit by this name and has it
        /// speak after a confirmed rewind.
        /// </summary>
        public static string lastKilledUnitID;
        /// <summary>
        /// Static so it outlives this component; Start consumes it and sets it back to null.
        /// </summary>
        private static List<TurnState> preservedTurns;

        private bool reversing;
        private bool resetButtonBlocked;
        [SerializeField] private GameObject interfaceParent;
        [SerializeField] private TextMeshProUGUI confirmText;
        [SerializeField] private Button reverseButton;
        [SerializeField] private Button forwardButton;
        [SerializeField] private GameObject glitchEffect;
        [SerializeField] private GameObject uiCollider; // A collider to prevent inputs while moving backwards and forwards
        [SerializeField] private ResetTurnButton resetTurnButton;
        private List<TurnState> pastTurns = new List<TurnState>();
        /// <summary>
        /// Index into pastTurns of the turn being viewed; OnPlayerTurn moves it to the newest
        /// entry.
        /// </summary>
        private int turnIndex;
        /// <summary>
        /// False until the first reverse press after opening or committing. It changes what
        /// reverse, forward, confirm and CanUseSkull do.
        /// </summary>
        private bool firstReversePressed;
        private const float RESET_SHOWN_Y = 5.6f;
        private const float RESET_HIDDEN_Y = 6.13f;
        /// <summary>
        /// Seconds since the player's team was last busy; the reset button shows once this passes
        /// 1.
        /// </summary>
        private float resetButtonTimer;
        private readonly Color GRAYED_OUT_COLOR = new Color(0.2f, 0.2f, 0.2f);

        public bool Reversing
        { get { return reversing; } }

        public bool ResetButtonBlocked
        {
            set
            {
                resetButtonBlocked = value;
            }
        }

        public List<TurnState> PastTurns
        { get { return pastTurns; } }

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // Restores the copied turns and loads the newest one. Clearing the static list means
            // this happens only once per preserve.
            if (preservedTurns != null)
            {
                pastTurns.AddRange(preservedTurns);
                UnitManager.instance.LoadTurnState(pastTurns[pastTurns.Count - 1]);
                preservedTurns = null;
            }
        }

        void Update()
        {
            // Do not update when the game is paused
            if (InGameOptions.Paused) return;

            resetButtonTimer += Time.deltaTime;

            bool showButton = false;
            // The button can only show during a started, unfinished battle on the player's turn;
            // at any other time it hides.
            if (UnitManager.instance != null && !UnitManager.instance.IsEnemyTurn && UnitManager.instance.BattleStarted && !UnitManager.instance.BattleEnded)
            {
                bool canPop = true;
                foreach (Unit unit in UnitManager.instance.team)
                {
                    if (unit == null)
                        continue;
                    if (unit.Attacking)
                        canPop = false;
                    DialogueSpeaker speaker = unit.GetComponent<DialogueSpeaker>();
                    if (speaker != null && speaker.isSpeaking)
                        canPop = false;
                }
                // Any team unit attacking or speaking sets the timer back to 0, so the button
                // appears just over a second after the team goes quiet.
                if (!canPop)
                    resetButtonTimer = 0;
                else
                    showButton = resetButtonTimer > 1;
            }

            // Setting ResetButtonBlocked to true keeps the button hidden regardless of the checks
            // above.
            SetResetButtonShown(showButton && !resetButtonBlocked);
        }

        public void PreserveCurrentTurn()
        {
            preservedTurns = new List<TurnState>();
            // Keeps only the newest turn, so history after a reload starts from it. pastTurns must
            // hold at least one turn here.
            preservedTurns.Add(pastTurns[pastTurns.Count - 1]);
        }

        public void PreserveTurns()
        {
            preservedTurns = new List<TurnState>();
            preservedTurns.AddRange(pastTurns);
        }

        public void OnPlayerTurn()
        {
            TurnState state = new TurnState();
            state.loopTimeNormalized = AudioController.Instance.LoopTimeNormalized;
            foreach (Unit unit in UnitManager.instance.AllUnits)
            {
                // Sub-units and units with the skull id are left out of snapshots.
                if (unit != null && !unit.IsSubUnit && unit.stats.unitId != "skull")
                {
                    UnitState unitState = new UnitState();
                    unitState.prefabId = unit.gameObject.name;
                    unitState.stats = unit.stats.Copy();
                    unitState.x = unit.currentSpace.x;
                    unitState.y = unit.currentSpace.y;
                    unitState.facing = unit.anim.Facing;
                    unitState.customData = unit.CreateStateCustomData();
                    state.unitStates.Add(unitState);
                }
            }
            state.mineLocations = GridManager.instance.GetMineLocations();
            state.gasLocations = GridManager.instance.GetGasLocations();
            state.scrapAmount = GameData.SurvivorData.scrap;
            pastTurns.Add(state);
            // A new turn always makes the newest snapshot the one being viewed.
            turnIndex = pastTurns.Count - 1;
        }

        public void SetInterfaceShown(bool show)
        {
            if (show)
            {
                glitchEffect.SetActive(true);
                CustomCoroutine.WaitThenExecute(0.25f, HideGlitchEffect);
                AudioController.Instance.StartLoopSkipping(0.3f);
                UpdateButtonsEnabled();
                SurvivorCameraController.instance.MoveTo(SurvivorCameraController.instance.transform.position);
            }
            else
            {
                AudioController.Instance.StopLoopSkipping();
            }
            // From here on, the steps apply both when showing and when hiding.
            reversing = show;
            interfaceParent.SetActive(show);
            uiCollider.SetActive(show);
            AudioController.Instance.PlaySound("glitch");
            // A cutoff of 300 while rewinding, and float.MaxValue once the interface closes.
            AudioController.Instance.SetLoopCutoff(show ? 300 : float.MaxValue);
            SurvivorCameraController.instance.GetComponent<Animation>().Play(show ? "start_reverse" : "end_reverse");
            SetUnitsFrozen(show);
        }

        public void SetSkullUsed()
        {
            // Marks the turn being viewed, which is not always the newest one.
            pastTurns[turnIndex].usedSkull = true;
        }

        public bool CanUseSkull()
        {
            if (turnIndex == 0)
                return false; // Cannot use Skulls on the first turn
            if (!firstReversePressed)
                return true; // Technically it can still be used because you will always erase turns after this one
            // After a reverse, the answer is whatever SkullAlreadyUsed reports for the turns
            // before the selected one.
            return SkullAlreadyUsed();
        }

        public bool SkullAlreadyUsed(bool includingCurrentTurn = false)
        {
            if (pastTurns.Count == 0)
                return false;
            // The scan starts one turn before turnIndex unless includingCurrentTurn is set; for
            // example, turnIndex 3 checks turns 2, 1 and 0. At turnIndex 0 the clamp turns -1 into
            // 0, so turn 0 is still checked.
            int i = Mathf.Clamp(turnIndex - (includingCurrentTurn ? 0 : 1), 0, pastTurns.Count - 1);
            for (; i >= 0; i--)
            {
                if (pastTurns[i].usedSkull)
                    return true;
            }
            return false;
        }

        private void SetResetButtonShown(bool shown)
        {
            resetTurnButton.SetShown(shown);
        }

        private void SetUnitsFrozen(bool freeze)
        {
            foreach (Unit unit in UnitManager.instance.AllUnits)
            {
                if (unit != null)
                {
                    DialogueSpeaker speaker = unit.GetComponentInChildren<DialogueSpeaker>();
                    if (speaker != null)
                        speaker.Interrupt(false); // Shut up while rewinding
                    // Each unit is expected to have an Animator among its children.
                    unit.GetComponentInChildren<Animator>().enabled = !freeze;
                    CharacterEyes eyes = unit.GetComponentInChildren<CharacterEyes>();
                    if (eyes != null)
                        eyes.enabled = !freeze;
                    // Stops the unit's own coroutines so nothing it had queued runs during the
                    // rewind.
                    unit.StopAllCoroutines();
                }
            }
        }

        public void OnForwardPressed()
        {
            if (firstReversePressed)
                SkipForwards();
        }

        public void OnReversePressed()
        {
            // On the first press CanSkipBackwards is false, so turnIndex stays and Skip reloads
            // the current turn. Each later press steps back one turn.
            SkipBackwards();
            firstReversePressed = true;
            UpdateButtonsEnabled();
        }

        public void OnConfirmPressed()
        {
            if (firstReversePressed)
                CommitToPastTurn(true);
        }

        public void OnResetPressed()
        {
            // If no reverse has been pressed yet, this reloads the current turn without moving
            // turnIndex, then commits it without dialogue.
            SkipBackwards();
            CommitToPastTurn(false);
        }

        private void CommitToPastTurn(bool sayDialogue = true)
        {
            // Drops every turn after turnIndex; for example, with 5 turns and turnIndex 2, the two
            // at indices 3 and 4 are removed.
            if (pastTurns.Count > 0)
            {
                // Get rid of all turns after the selected turn
                pastTurns.RemoveRange(turnIndex + 1, pastTurns.Count - turnIndex - 1);
            }
            SetInterfaceShown(false);
            // The line is spoken one second later, after the interface has closed.
            if (sayDialogue)
                CustomCoroutine.WaitThenExecute(1, SayDialogueLine);
            AudioController.Instance.PlaySoundAtLimitedFrequency("ReverseMod_Accept", 0.1f, 1, 1);
            // Resetting this makes the next reverse press reload the current turn again instead of
            // stepping back.
            firstReversePressed = false;
        }

        private void SayDialogueLine()
        {
            if (!string.IsNullOrEmpty(lastKilledUnitID))
            {
                Unit victim = UnitManager.instance.AllUnits.Find(x => x != null && x.gameObject.name == lastKilledUnitID);
                // Nothing is said if no unit has that name or the unit is drone-possessed.
                if (victim == null || victim.stats.HasStatusEffect(StatusEffect.DronePossessed)) // Can't talk
                {
                    return;
                }
                DialogueSpeaker speaker = victim.GetComponentInChildren<DialogueSpeaker>();
                if (speaker != null)
                {
                    string line = string.Empty;
                    // Hardcore runs get a fixed possessed line, and the battle map scene gets no
                    // line. Anywhere else, a random quiet line is built from one entry of each
                    // list.
                    if (GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted"))
                    {
                        line = "[e:Possessed]" + Localization.LocalizeText("What happened,[w:0.3] Pops?");
                    }
                    else if(SceneLoader.CurrentScene == "flashback_survivor_map_battle") // Sometimes, you can revert a trap death, but if you clear the day they stay dead so this doesn't trigger
                    {
                        return;
                    }
                    else
                    {
                        line += "[e:Quiet]";
                        line += CustomString.ConstructRandomizedString(false, new List<string>{"That felt... [w:0.8]", "I feel... [w:0.8]", "Huh... [w:0.6]", "... [w:0.6]"}, new List<string>{"strange.", "odd.", "My head[w:0.3] hurts.", "[w:0.3] What[w:0.3] happened?", string.Empty});
                    }
                    speaker.SpeakMessage(line);
                }
            }
        }

        private void SkipBackwards()
        {
            // Skip runs even when the index can't move, so the current turn is reloaded.
            if (CanSkipBackwards())
                turnIndex--;
            Skip();
            AudioController.Instance.PlaySoundAtLimitedFrequency("ReverseMod_Back", 0.1f, 1, 1);
        }

        private void SkipForwards()
        {
            if (CanSkipForwards())
                turnIndex++;
            Skip();
            AudioController.Instance.PlaySoundAtLimitedFrequency("ReverseMod_Forward", 0.1f, 1, 1);
        }

        private void Skip()
        {
            AudioController.Instance.StopLoopSkipping();
            AudioController.Instance.StartLoopSkipping(0.3f);
            SurvivorCameraController.instance.GetComponent<Animation>().Play("do_reverse");
            // An index outside pastTurns, such as 0 with no turns recorded, skips the load but
            // still freezes the units and updates the buttons.
            if (turnIndex >= 0 && turnIndex < pastTurns.Count)
            {
                UnitManager.instance.LoadTurnState(pastTurns[turnIndex]);
            }
            // Units are frozen again after the load.
            SetUnitsFrozen(true);
            UpdateButtonsEnabled();
        }

        private bool CanSkipBackwards()
        {
            return turnIndex > 0 && firstReversePressed;
        }

        private bool CanSkipForwards()
        {
            return turnIndex < pastTurns.Count - 1;
        }

        private void UpdateButtonsEnabled()
        {
            // Reverse stays lit before the first press, even at turnIndex 0, because that press
            // only reloads the current turn.
            SetReverseEnabled(turnIndex > 0 || !firstReversePressed);
            SetForwardEnabled(CanSkipForwards());
            SetConfirmEnabled(firstReversePressed);
        }

        private void HideGlitchEffect()
        {
            glitchEffect.SetActive(false);
        }

        private void SetReverseEnabled(bool enable)
        {
            reverseButton.image.color = enable ? Color.white : GRAYED_OUT_COLOR;
        }

        private void SetForwardEnabled(bool enable)
        {
            forwardButton.image.color = enable ? Color.white : GRAYED_OUT_COLOR;
        }

        private void SetConfirmEnabled(bool enable)
        {
            confirmText.color = enable ? Color.white : GRAYED_OUT_COLOR;
            // The confirm Button is found on the text's parent, and its image is grayed out along
            // with the text.
            confirmText.transform.parent.GetComponent<Button>().image.color = enable ? Color.white : GRAYED_OUT_COLOR;
        }
    }
}
