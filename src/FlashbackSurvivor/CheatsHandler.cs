/*
 * Runs the cheat panel, where at most two cheats are active at once, held in currentButtons; other
 * classes query them through CheatIsActive or the static ExcessiveGore. Presses come from number
 * keys in Update or from calls to OnCheatButtonPressed, which toggles the cheat, redraws the
 * active-cheats label, plays the slowdown effect and fake console output, and refreshes the active
 * unit's ranges. The static instance is assigned in Awake by whichever handler wakes last.
 * Separate key combinations fill the grid with mines, remove a unit or clone a friendly unit, and
 * a second panel announces newly unlocked cheats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class CheatsHandler : MonoBehaviour
    {
        public static CheatsHandler instance;

        [SerializeField] private GameObject interfaceParent;
        [SerializeField] private TMPro.TextMeshPro text;
        [SerializeField] private TMPro.TextMeshPro activeCheatsText;
        [SerializeField] private GameObject glitchEffect;
        [SerializeField] private GameObject buttonsCanvas;
        [SerializeField] private GameObject missingCheatsText;
        [SerializeField] private GameObject uiCollider;
        
        /// <summary>
        /// When true, OnCheatButtonPressed still raises CheatButtonPressed but changes no cheat,
        /// and the number-key shortcuts in Update are ignored.
        /// </summary>
        private bool cheatsDisabled = false;

        public event Action<CheatType> CheatButtonPressed;
        private bool showingEffect = false;

        /// <summary>
        /// Local Y positions for the sliding panel and its collider: OpenInterface uses the SHOWN
        /// pair when the cursor enters, and OnCursorExited uses the HIDDEN pair, which leaves both
        /// lower.
        /// </summary>
        private const float SHOWN_Y = -4.23f;
        private const float HIDDEN_Y = -5.37f;
        private const float COLLIDER_SHOWN_Y = -4.57f;
        private const float COLLIDER_HIDDEN_Y = -5.67f;

        [Header("New Cheat UI")]
        [SerializeField] private GameObject newCheatUI;
        [SerializeField] private LerpPosition newCheatUIPos;
        [SerializeField] private TMPro.TextMeshPro newCheatUIText;
        
        /// <summary>
        /// True when the cheat is active or the hardcore progress flag is set; the null check lets
        /// it be read before any handler exists, and then only the flag counts.
        /// </summary>
        public static bool ExcessiveGore => (instance != null && instance.CheatIsActive(CheatType.ExcessiveGore)) ||
                                    GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted");

        public bool NewCheatUIActive => newCheatUI.activeSelf;
        
        /// <summary>
        /// AddConsoleLine keeps only the newest eight entries of this console history.
        /// </summary>
        private List<string> textLines = new List<string>(); // holds all lines of text
        /// <summary>
        /// Active cheats in the order they were turned on; index 0 is the oldest and is the one
        /// dropped when a third cheat is chosen.
        /// </summary>
        private List<CheatButton> currentButtons = new List<CheatButton>();
        
        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            UpdateCheatsText();
        }

        /// <summary>
        /// Sets the "n/2" count in the label; the replacement rule in OnCheatButtonPressed also
        /// works with two.
        /// </summary>
        private const int MAX_CHEATS_ACTIVE = 2;
        /// <summary>
        /// Kept so that a hover can stop the fake console sequence before it writes the cheat
        /// description.
        /// </summary>
        private Coroutine consoleLinesCoroutine;
        
        private void Update()
        {
            // Paused frames skip both the number-key shortcuts and the key combinations below.
            if(InGameOptions.Paused)
                return;
            
            // Buttons are hidden while the turn tracker is reversing; with no tracker they stay
            // shown.
            buttonsCanvas.SetActive(TurnTracker.instance == null || !TurnTracker.instance.Reversing);
            
            if (buttonsCanvas.activeInHierarchy && !cheatsDisabled) {
                // Without the include-inactive flag only active buttons are returned, so
                // SelectChar1 to SelectChar6 map to the first to sixth visible buttons; if the
                // second button is hidden, SelectChar2 picks the third.
                var cheatButtons = buttonsCanvas.GetComponentsInChildren<CheatButton>();
                for (int i = 0; i < 6; i++) {
                    if (Input.GetButtonDown("SelectChar" + (i + 1)) && cheatButtons.Length > i) {
                        CheatButton button = cheatButtons[i];
                        if(button != null)
                            OnCheatButtonPressed(button);
                    }   
                }
            }

            // To trigger these, hold C and either Shift, then press M, K or F; GetKeyDown on the
            // last key fires once per press.
            if (Input.GetKey(KeyCode.C)) {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    if (Input.GetKeyDown(KeyCode.M)) {
                        MinesCheat();
                    }
                    if (Input.GetKeyDown(KeyCode.K)) {
                        KillCheat();
                    }
                    if (Input.GetKeyDown(KeyCode.F)) {
                        CloneCheat();
                    }
                }
            }
        }

        private void MinesCheat() {
            // Collects every grid coordinate and passes them all to SetMines; a 3 by 2 grid gives
            // six positions, from (0,0) to (2,1).
            List<Vector2> spaces = new List<Vector2>();
            for (int i = 0; i < GridManager.instance.width; i++) {
                for (int j = 0; j < GridManager.instance.height; j++) {
                    spaces.Add(new Vector2(i,j));
                }
            }
            AudioController.Instance.PlaySound("glitch");
            GridManager.instance.SetMines(spaces);
        }

        private void KillCheat() {
            // Acts on the space GridManager reports as interacting; a null or empty space does
            // nothing.
            GridSpace space = GridManager.instance.GetInteractingSpace();
            if (space != null && space.occupyingUnit != null) {
                // The unit with id "sado" is deactivated rather than removed, and it also changes
                // the loop, grants an achievement and, under Scene7Sequencer, calls that
                // sequencer's callback.
                if (space.occupyingUnit.stats.unitId == "sado") {
                    space.occupyingUnit.gameObject.SetActive(false);
                    AudioController.Instance.SetLoop("broken_hum");
                    AchievementHelper.CrashAchievement(Achievement.ACH_SUPERSECRET_3, 3);
                    if (SceneSequencer.instance is Scene7Sequencer) {
                        Scene7Sequencer sequencer = SceneSequencer.instance as Scene7Sequencer;
                        sequencer.OnSadoCheatKilled();
                    }
                }
                else {
                    AudioController.Instance.PlaySound("glitch");
                    space.occupyingUnit.Remove();
                }
            }
        }

        private void CloneCheat() {
            GridSpace space = GridManager.instance.GetInteractingSpace();
            // Only friendly units can be cloned, and only when at least one adjacent space is
            // free.
            if (space != null && space.occupyingUnit != null && space.occupyingUnit.IsFriendly) {
                AudioController.Instance.PlaySound("glitch");
                List<GridSpace> spaces = space.GetAdjacentSpaces();
                spaces.RemoveAll(x => x.occupyingUnit != null);
                if (spaces.Count > 0) {
                    string unitName = space.occupyingUnit.gameObject.name;
                    // The prefab is loaded by the unit object's name, so that name must match a
                    // prefab in this folder. Resetting the name afterwards removes the "(Clone)"
                    // suffix that Instantiate adds, so a clone can itself be cloned.
                    GameObject unitObj = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Units/" + 
                                                                                unitName));
                    unitObj.name = unitName;
                    Unit unit = unitObj.GetComponent<Unit>();
                    unit.RefreshUnit();
                    // The clone joins the player team before it is placed on a random free
                    // adjacent space.
                    UnitManager.instance.team.Add(unit);
                    unit.PlaceOnSpace(spaces[UnityEngine.Random.Range(0,spaces.Count)]);
                }
            }
        }

        public bool CheatIsActive(CheatType type) {
            // Matches by cheat type, not by button instance.
            return currentButtons.Exists(x => x.cheatType == type);
        }

        public void SetCheatActive(CheatType type) {
            // Includes inactive buttons, so a cheat can be switched on while its button is hidden.
            // Unlike OnCheatButtonPressed, this drops no older cheat, raises no event and plays no
            // effect.
            List<CheatButton> buttons = new List<CheatButton>(buttonsCanvas.GetComponentsInChildren<CheatButton>(true));
            CheatButton button = buttons.Find(x => x.cheatType == type);
            currentButtons.Add(button);
            button.ShowPressed(true);
            UpdateCheatsText();
        }

        public void SetCheatsDisabled(bool disabled) {
            cheatsDisabled = disabled;
        }

        /// <summary>
        /// Flashes the glitch effect for 0.25 s. Unless fullyShownPosition is set, the panel starts
        /// in the hidden Y position with the cursor hidden until the cursor enters.
        /// </summary>
        public void ShowInterface(bool fullyShownPosition = false) {
            glitchEffect.SetActive(true);
            interfaceParent.SetActive(true);
            uiCollider.SetActive(true);
            AudioController.Instance.PlaySound("glitch");
            CustomCoroutine.WaitThenExecute(0.25f, HideGlitchEffect);
            if (!fullyShownPosition) {
                OnCursorExited();
            }
        }

        public void ShowMissingCheatsText() {
            missingCheatsText.SetActive(true);
        }

        public void SetSecondRowCheatsShown(bool shown) {
            SetCheatButtonShown(CheatType.InfiniteDamage, shown);
            SetCheatButtonShown(CheatType.InfiniteRange, shown);
            SetCheatButtonShown(CheatType.ChainShot, shown);
            SetCheatButtonShown(CheatType.DuplicateScrap, shown);
        }

        /// <summary>
        /// GetCheatButton also searches inactive buttons, so a hidden button can be shown again; a
        /// type with no button is ignored.
        /// </summary>
        public void SetCheatButtonShown(CheatType type, bool shown) {
            CheatButton button = GetCheatButton(type);
            if (button != null) {
                button.gameObject.SetActive(shown);
            }
        }

        public void HideInterface() {
            interfaceParent.SetActive(false);
            uiCollider.SetActive(false);
            AudioController.Instance.PlaySound("glitch");
        }

        public void OnCheatButtonPressed(CheatButton button)
        {
            // Presses from keys and clicks both play the full effect.
            OnCheatButtonPressed(button, true);
        }
        
        public void OnCheatButtonPressed(CheatButton button, bool doEffect)
        {
            // The event fires before the disabled check, so listeners hear presses even while
            // cheats are locked.
            if (CheatButtonPressed != null)
                CheatButtonPressed(button.cheatType);
            
            if (cheatsDisabled) 
                return;

            // Pressing an active cheat cancels it. The cancel line and camera animation play only
            // with doEffect, and the camera animation is skipped while CheatEffect runs so that
            // effect is not cut short.
            if (CheatIsActive(button.cheatType)) {
                currentButtons.Remove(button);
                button.ShowPressed(false);
                if (doEffect) {
                    AudioController.Instance.PlaySound("negate");
                    AddConsoleLine(Localization.LocalizeText("cancel cheat:") + " " + CheatButton.GetCheatCodeName(button.cheatType));
                    if (!showingEffect) {
                        SurvivorCameraController.instance.GetComponent<Animation>().Stop();
                        SurvivorCameraController.instance.GetComponent<Animation>().Play("end_reverse");
                    }
                }
            }
            else {
                // At the limit the oldest cheat is dropped first: with A and B active, pressing C
                // leaves B and C.
                if (currentButtons.Count == 2) {
                    currentButtons[0].ShowPressed(false);
                    currentButtons.RemoveAt(0);
                }
                button.ShowPressed(true);
                currentButtons.Add(button);
                if (doEffect) {
                    DoCheatEffect();
                    // Stored so OnCheatsButtonHoverOn can stop this console output.
                    consoleLinesCoroutine = StartCoroutine(RunCheatCodeSequence(button.cheatType));
                }
            }
            
            // The label and unit ranges are refreshed after both activation and cancelling, with
            // or without doEffect.
            UpdateCheatsText();
            UpdateUnitsForCheat(button.cheatType);
        }

        public void OnCheatsButtonHoverOn(CheatButton button) {
            // Stopping the sequence keeps its random lines out of the description. The seven lines
            // added here are fewer than the eight-line history, so one older line stays visible.
            if (consoleLinesCoroutine != null)
                StopCoroutine(consoleLinesCoroutine);
            
            // GetDescriptionStrings must return at least two entries.
            string[] descriptionStrings = button.GetDescriptionStrings();
            AddConsoleLine(String.Empty);
            AddConsoleLine("----------------------");
            AddConsoleLine(CheatButton.GetCheatDisplayedName(button.cheatType));
            AddConsoleLine("----------------------");
            AddConsoleLine(descriptionStrings[0]);
            AddConsoleLine(descriptionStrings[1]);
            AddConsoleLine("----------------------");
        }

        public void DoCheatEffect() {
            // Ignored while an earlier CheatEffect is still running.
            if (!showingEffect) {
                StartCoroutine(CheatEffect());
            }
        }

        public void OpenInterface() {
            interfaceParent.transform.localPosition = new Vector3(interfaceParent.transform.localPosition.x, SHOWN_Y, interfaceParent.transform.localPosition.z);
            uiCollider.transform.localPosition = new Vector3(uiCollider.transform.localPosition.x, COLLIDER_SHOWN_Y, uiCollider.transform.localPosition.z);
        }

        public CheatButton GetCheatButton(CheatType type) {
            // Returns the first button under interfaceParent with the given type, including
            // inactive ones, or null if there is none.
            foreach (CheatButton button in interfaceParent.GetComponentsInChildren<CheatButton>(true)) {
                if (button.cheatType == type) {
                    return button;
                }
            }
            return null;
        }
        
        private void UpdateUnitsForCheat(CheatType type) {
            // Redraws the active unit's current selection so a changed cheat takes effect at once:
            // the move range while choosing a move, or the attack targets, after clearing the
            // grid, while choosing an attack.
            Unit activeUnit = UnitManager.instance.activeUnit;
            if (activeUnit != null) {
                if (activeUnit.SelectingMoveSpace) {
                    activeUnit.GetFullMoveRange(true);
                }
                if (activeUnit.SelectingAttackSpace) {
                    GridManager.instance.DeactivateAll();
                    activeUnit.InitiateAttackOrder(true);
                }
            }

            // On the player's turn, toggling InfiniteRange reopens the attack range for units that
            // finished their orders without attacking and now have enemies in range.
            if (type == CheatType.InfiniteRange && !UnitManager.instance.IsEnemyTurn) {
                foreach (Unit unit in UnitManager.instance.team) {
                    if (unit.CompletedOrders && !unit.DidAttackThisTurn && unit.EnemiesInRange()) {
                        unit.RefreshAttackRange();
                    }
                }
            }
        }

        private void UpdateCheatsText() {
            // Below the limit the label shows a count such as "1/2"; at the limit it lists the
            // names of both active cheats, one per line.
            if (currentButtons.Count < MAX_CHEATS_ACTIVE) {
                string labelText = currentButtons.Count + "/" + MAX_CHEATS_ACTIVE;
                activeCheatsText.text = "> " + String.Format(Localization.LocalizeText("{0} Cheats Active"), labelText);
            }
            else
                activeCheatsText.text = "> " + CheatButton.GetCheatDisplayedName(currentButtons[0].cheatType) + "\n> " + 
                                        CheatButton.GetCheatDisplayedName(currentButtons[1].cheatType);

            // The text turns transparent and returns to white after 0.1 s, so every change
            // flickers.
            activeCheatsText.color = new Color(0f, 0f, 0f, 0f);
            CustomCoroutine.WaitThenExecute(0.1f, ()=> { activeCheatsText.color = Color.white; }, true);
        }

        private void HideGlitchEffect()
        {
            glitchEffect.SetActive(false);
        }

        private void AddConsoleLine(string line)
        {
            // A ninth line pushes out the oldest, and the whole text is then rebuilt with "> "
            // before each line.
            textLines.Add(line);

            if (textLines.Count > 8) 
                textLines.RemoveAt(0);

            text.text = String.Empty;
            foreach (string txt in textLines)
            {
                string addedTxt = txt;
                // Lines over 30 chars keep only the first 30.
                if (addedTxt.Length > 30) // limit each line to 30 characters
                    addedTxt = addedTxt.Substring(0, 30);
                
                text.text += "> " + addedTxt + "\n";
            }

        }

        public void ShowNewCheatUnlocked(CheatType cheatType) {
            newCheatUIText.text = CheatButton.GetCheatDisplayedName(cheatType);
            ShowNewCheatUI();
        }
        
        private void ShowNewCheatUI() {
            AudioController.Instance.PlaySound("Review_Open");
            AudioController.Instance.PlaySound("tvglitch");
            AudioController.Instance.StartLoopSkipping(0.3f);
            SurvivorCameraController.instance.GetComponent<Animation>().Stop();
            SurvivorCameraController.instance.GetComponent<Animation>().Play("start_reverse");
            newCheatUI.SetActive(true);
            // The panel is snapped to Y 10 before its LerpPosition target is set to Y 0.5, so each
            // showing starts from the same point.
            newCheatUIPos.transform.localPosition = new Vector2(0f, 10f);
            newCheatUIPos.LocalPosition = new Vector2(0f, 0.5f);
        }

        private void HideNewCheatUI() {
            AudioController.Instance.PlaySound("Review_Open");
            AudioController.Instance.StopLoopSkipping();
            SurvivorCameraController.instance.GetComponent<Animation>().Stop();
            SurvivorCameraController.instance.GetComponent<Animation>().Play("end_reverse");
            newCheatUIPos.LocalPosition = new Vector2(0f, -10f);
            // Deactivation waits 0.35 s after the panel's target has been set to Y -10.
            CustomCoroutine.WaitThenExecute(0.35f, () => { newCheatUI.SetActive(false); });
        }

        public void OnInteractedNewCheatButton() {
            HideNewCheatUI();
        }

        private void OnCursorEntered() {
            OpenInterface();
            UnityEngine.Cursor.visible = true;
        }

        private void OnCursorExited() {
            // The hidden position lowers both the panel and its collider, and hides the cursor as
            // well.
            interfaceParent.transform.localPosition = new Vector3(interfaceParent.transform.localPosition.x, HIDDEN_Y, interfaceParent.transform.localPosition.z);
            uiCollider.transform.localPosition = new Vector3(uiCollider.transform.localPosition.x, COLLIDER_HIDDEN_Y, uiCollider.transform.localPosition.z);
            UnityEngine.Cursor.visible = false;
        }

        private IEnumerator CheatEffect() {
            // showingEffect blocks a second run, and also the cancel camera animation, until the
            // end of this coroutine.
            showingEffect = true;
            AudioController.Instance.PlaySound("negate");
            AudioController.Instance.PlaySound("tvglitch");
            SurvivorCameraController.instance.GetComponent<Animation>().Stop();
            SurvivorCameraController.instance.GetComponent<Animation>().Play();
            AudioController.Instance.SetLoopCutoff(100f);
            yield return new WaitForSeconds(0.1f);
            // With timeScale at 0.01, the scaled wait of 0.01 × 0.25 = 0.0025 s lasts about 0.25 s
            // of real time, a short freeze before normal speed returns.
            Time.timeScale = 0.01f;
            yield return new WaitForSeconds(Time.timeScale*0.25f);
            Time.timeScale = 1f;
            // timeScale is already 1 here, so this waits 0.5 s before the audio cutoff is lifted.
            yield return new WaitForSeconds(0.5f*Time.timeScale);
            AudioController.Instance.SetLoopCutoff(float.MaxValue);
            showingEffect = false;
        }

        private IEnumerator RunCheatCodeSequence(CheatType cheat) {
            // Runs 26 steps 0.02 s apart in real time, so the slowdown in CheatEffect does not
            // stretch them. Progress lines show i × 4, from 0% up to 100% at i = 25.
            for (int i = 0; i <= 25; i++) {
                yield return new WaitForSecondsRealtime(0.02f);
                // Each step has a one-in-three chance of writing a random flavour line instead of
                // the progress line, so not every percentage appears.
                if (UnityEngine.Random.Range(0, 3) == 0) {
                    switch (UnityEngine.Random.Range(0, 10)) {
                        case 0:
                            AddConsoleLine(Localization.LocalizeText("hacking gamedata file"));
                            break;
                        case 1:
                            AddConsoleLine(Localization.LocalizeText("crushing bits"));
                            break;
                        case 2:
                            AddConsoleLine(Localization.LocalizeText("allocating RAM"));
                            break;
                        case 3:
                            AddConsoleLine(UnityEngine.Random.Range(0,10) + "prog disrupted");
                            break;
                        case 4:
                            AddConsoleLine("??" + UnityEngine.Random.Range(666,6666) + "*)(!-e()!-==!_" + UnityEngine.Random.Range(666,6666) + ")");
                            break;
                        case 5:
                            AddConsoleLine(Localization.LocalizeText("lockpicking registry"));
                            break;
                        case 6:
                            AddConsoleLine(Localization.LocalizeText("MASTERING your game"));
                            break;
                        case 7:
                            AddConsoleLine(Localization.LocalizeText("diverting subroutine") + " " + UnityEngine.Random.Range(0,99999).ToString());
                            break;
                        case 8:
                            AddConsoleLine(Localization.LocalizeText("activating DAEMONs"));
                            break;
                        case 9:
                            AddConsoleLine(Localization.LocalizeText("restarting latent process"));
                            break;
                    }
                }
                else {
                    AddConsoleLine(Localization.LocalizeText("run cheat") + " (" + CheatButton.GetCheatCodeName(cheat) + ") -> " + (i*4) + "%");
                }
            }
        }
    }
}
