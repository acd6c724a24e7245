/*
 * Drives each scene from its start to the next scene load through one coroutine begun in Start,
 * calling overridable stages in a fixed order: PreCombatSequence, CombatBeginsSequence,
 * OnCombatUpdate once per frame during battle, EndingCombatSequence and PostCombatSequence.
 * Subclasses supply the stages and share the protected speakers list, which they fill through
 * GetSpeakersFromIds before calling any helper that reads it. Between stages the base class
 * handles music, camera controls, the cheat interface and the scene load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SceneSequencer : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites it, so with several sequencers in a scene the last one to wake wins.
        /// </summary>
        public static SceneSequencer instance;

        [SerializeField] protected SurvivorCameraController camera;
		[SerializeField] private string musicId;
		[SerializeField] private string nextSceneId;
        [SerializeField] protected List<string> speakerIds;
        [SerializeField] private bool immediateStart;
        [SerializeField] private bool skipToPreCombat;

        protected List<DialogueSpeaker> speakers;
        /// <summary>
        /// Set by a subclass during PostCombatSequence to skip the black fade and 2-second wait
        /// before the load completes.
        /// </summary>
        protected bool endTransitionImmediate;
        private const string DEFAULT_BGM = "survivor_battle";

        [Header("Debug")]
        public bool skipIntro;
        public List<UpgradeData> addUpgrades = new List<UpgradeData>();

        private void Awake()
        {
            instance = this;
        }

        protected virtual void Start()
        {
            StartCoroutine(SceneSequence());
        }

        private IEnumerator SceneSequence()
        {
            camera.controlsActive = false;

            if (!immediateStart) 
            {
                // These three scenes get no fade-in here; every scene still waits 2 seconds unless
                // immediateStart is set.
                if (SceneLoader.CurrentScene != "flashback_survivor_1" && SceneLoader.CurrentScene != "flashback_survivor_5" && SceneLoader.CurrentScene != "flashback_survivor_8")
                    SurvivorCameraController.instance.Effects.FadeIn(Color.black, .05f);
                yield return new WaitForSeconds(2);
            }

            yield return StartCoroutine(PreCombatSequence());
            // An empty or null musicId falls back to DEFAULT_BGM.
            AudioController.Instance.CrossFadeLoopIfNotPlaying(string.IsNullOrEmpty(musicId) ? DEFAULT_BGM : musicId, 1f);

            UnitManager.instance.enabled = true;
            camera.controlsActive = true;
            // skipToPreCombat only drops the two short pauses here; the pre-combat stage has
            // already run.
            if (!skipToPreCombat)
                yield return new WaitForSeconds(1);
            SurvivorCameraController.instance.ZoomToStartSize();

            if (SceneLoader.CurrentScene != "flashback_survivor_1" &&
                SceneLoader.CurrentScene != "flashback_survivor_2" &&
                SceneLoader.CurrentScene != "flashback_survivor_3" &&
                SceneLoader.CurrentScene != "flashback_survivor_4" &&
                SceneLoader.CurrentScene != "flashback_survivor_9" &&
                SceneLoader.CurrentScene != "flashback_survivor_forest_return")
                CheatsHandler.instance.ShowInterface(false);
            if(!skipToPreCombat)
                yield return new WaitForSeconds(1.25f); //Twiddling our thumbs until someone does something

            // Not awaited: the combat-start stage runs alongside the battle loop below.
            StartCoroutine(CombatBeginsSequence());
            // The battle ends only when every enemy is destroyed and CanEndBattle agrees, or at
            // once while the debug skip key is held; until then OnCombatUpdate runs every frame.
            while ((!UnitManager.instance.EnemyTeamDestroyed || !CanEndBattle()) && !S6Debug.AltSkipKeyHeld())
            {
                OnCombatUpdate();
                yield return new WaitForEndOfFrame();
            }
            if (S6Debug.AltSkipKeyHeld())
            {
                // Debug skip: enemies are hidden rather than destroyed, and EndBattle is invoked
                // by message on UnitManager.
                foreach (EnemyUnit unit in UnitManager.instance.enemyTeam)
                    unit.gameObject.SetActive(false);
                UnitManager.instance.SendMessage("EndBattle");
            }

            UnitManager.instance.DisablePlayerTeam();
            camera.controlsActive = false;

            yield return StartCoroutine(EndingCombatSequence());
            // With no nextSceneId the sequence stops here: PostCombatSequence never runs and the
            // scene stays loaded.
            if (!string.IsNullOrEmpty(nextSceneId))
            {
                // The load is started before the post-combat stage and completed only after it, so
                // that stage plays between the two calls.
                SceneLoader.StartAsyncLoad(nextSceneId);
                var panel = FindObjectOfType<UnitPanel>();
                if (panel != null)
                    panel.Hide();
                GridManager.instance.HideAll();
                yield return StartCoroutine(PostCombatSequence());
                // Records the finished scene's id as a progress flag.
                GameData.SurvivorData.progressFlags.Add(SceneLoader.CurrentScene);
                if (!endTransitionImmediate)
                {
                    CheatsHandler.instance.HideInterface();
                    FindObjectOfType<ScreenEffects>().FadeOut(Color.black, 0.25f);
                    yield return new WaitForSeconds(2);
                }
                SceneLoader.CompleteAsyncLoad();
            }
        }

        public virtual void OnTargetSelected(Unit selecting, Unit selected) { }

        /// <summary>
        /// The default lets the battle end as soon as the enemy team is destroyed; overrides can
        /// hold it open.
        /// </summary>
        public virtual bool CanEndBattle()
        {
            return true;
        }

        protected virtual void OnCombatUpdate() { }

        public virtual IEnumerator PreUnitAttackSequence(Unit unit, GridSpace space)
        {
            yield break;
        }

        protected virtual IEnumerator PreCombatSequence()
        {
            yield break;
        }

        protected virtual IEnumerator CombatBeginsSequence()
        {
            yield break;
        }

        protected virtual IEnumerator EndingCombatSequence()
        {
            yield break;
        }
        
        protected virtual IEnumerator PostCombatSequence()
        {
            yield return new WaitForSeconds(1);
        }

        protected List<DialogueSpeaker> GetSpeakersFromIds(List<string> ids)
        {
            var output = new List<DialogueSpeaker>();
            foreach (var id in ids)
            {
                // Takes the first unit whose child DialogueSpeaker has the id. Ids with no match
                // are skipped, so with ids [a, b, c] and no b the result is [a, c] and index 1
                // holds c; a repeated id yields the same speaker twice.
                var unit = UnitManager.instance.AllUnits.Find(x => x != null && x.GetComponentInChildren<DialogueSpeaker>() != null && x.GetComponentInChildren<DialogueSpeaker>().GetActorId() == id);
                if (unit != null)
                    output.Add((unit.GetComponentInChildren<DialogueSpeaker>()));
            }

            return output;
        }

        protected void MoveOffScreen(string id)
        {
            var unit = GetUnit(id);
            // Sends the unit 100 right and 65 up from where it stands.
            MoveCharacterTo(unit, (Vector2) unit.transform.position + new Vector2(100, 65));
        }

        protected void MoveCharacterTo(string id, Vector2 point)
        {
            MoveCharacterTo(GetUnit(id), point);
        }

        protected void MoveCharacterTo(Unit unit, Vector2 point)
        {
            // Stops whatever the unit is running, then runs the move as a coroutine owned by this
            // sequencer.
            unit.StopAllCoroutines();
            StartCoroutine(unit.DoMoveToPosition(point, false, .45f));
        }

        protected IEnumerator MoveThenFace(string id, Vector2 point, Facing endFacing)
        {
            var unit = GetUnit(id);

            unit.StopAllCoroutines();
            yield return StartCoroutine(unit.DoMoveToPosition(point, false, .45f));
            unit.anim.SetFacing(endFacing);
        }

        protected Unit GetUnit(string id)
        {
            // Reads the current speakers list, so it must already hold a speaker with this actor
            // id.
            var speaker = speakers.Find(x => x.GetActorId() == id);
            var unit = speaker.GetComponentInChildren<Unit>();
            return unit;
        }

		protected void ReplaceGoreCheat()
		{
		}

        protected IEnumerator StartDialogueAndTrackWithCamera(string dialogueId)
        {
            // True when speakers[0] stands right of speakers[1]; speakers[0] then faces left
            // toward speakers[1], and speakers[1] is turned the opposite way inside the loop. At
            // least two speakers are required.
            bool rockyOnLeft = speakers[0].transform.position.x > speakers[1].transform.position.x;
            speakers[0].GetComponentInChildren<SurvivorAnimationController>().SetFacing(rockyOnLeft ? Facing.Left : Facing.Right);
            yield return new WaitForSeconds(.5f);

            DialogueHandler.instance.RunEventById(dialogueId, speakers);

            yield return new WaitForEndOfFrame();

            bool rockyFaced = false;
            while (DialogueHandler.instance.interactionOccurring)
            {
                foreach (DialogueSpeaker speaker in speakers)
                {
                    // Turns speakers[1] only once, on the first pass of the loop.
                    if (!rockyFaced && speaker == speakers[1])
                    {
                        rockyFaced = true;
                        speakers[1].GetComponentInChildren<SurvivorAnimationController>().SetFacing(rockyOnLeft ? Facing.Right : Facing.Left);
                    }

                    // The camera follows whoever is speaking, aimed 2 units above them.
                    if (speaker.isSpeaking)
                        SurvivorCameraController.instance.FocusTarget((Vector2)speaker.transform.position + Vector2.up * 2);
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
