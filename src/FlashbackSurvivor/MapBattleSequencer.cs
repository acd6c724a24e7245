/*
 * Runs a map battle that starts when the player presses a node or holds MoveLeft. Rust then walks
 * to the node, and his Unit component is switched on. During combat, OnCombatUpdate watches for an
 * enemy turn that has just ended with fewer than three enemies left. That event, or the end of
 * combat, runs DoTransition. DoTransition rewrites the recorded turn history to use the reverse
 * prefabs, then loads the reverse battle scene behind the outgoing distortion animation. Update
 * separately hides the castle once its marker leaves the camera frame.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class MapBattleSequencer : SceneSequencer
    {
        [Header("Map Battle")]
        [SerializeField]
        private DialogueSpeaker rust;
        [SerializeField]
        private SendMessageUpInteractable node;
        [SerializeField]
        private GameObject castle;
        [SerializeField]
        private Transform castleMarker;
        [SerializeField]
        private Unit reverseSurvivorPrefab;
        [SerializeField]
        private Unit reverseRaiderPrefab;

        private bool nodePressed;
        private bool wasEnemyTurn;

        protected override void Start()
        {
            base.Start();
            ReplaceGoreCheat();
            camera.GetComponent<Animation>().Play("distortiontransition_2");
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // This class never re-activates the castle, so once its marker leaves the frame it
            // stays off.
            if (castle.activeSelf && !SurvivorCameraController.instance.PointIsWithinFrame(castleMarker.position, 0f))
            {
                castle.SetActive(false);
            }
        }

        protected override IEnumerator PreCombatSequence()
        {
            yield return new WaitUntil(() => nodePressed || Input.GetButton("MoveLeft"));
            node.enabled = false;
            speakers = GetSpeakersFromIds(speakerIds);
            MoveCharacterTo(rust.GetActorId(), node.transform.position);
            yield return new WaitForSeconds(4.5f);
            // Rust's Unit stays disabled while he walks. It is enabled 4.5 seconds after the move
            // starts.
            rust.GetComponent<Unit>().enabled = true;
        }

        protected override IEnumerator EndingCombatSequence()
        {
            yield return StartCoroutine(DoTransition());
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Receives the node's interaction. The flag releases the wait at the start of
        /// PreCombatSequence.
        /// </summary>
        private void OnInteracted(SendMessageUpInteractable node)
        {
            nodePressed = true;
            AudioController.Instance.PlaySound("heavy_tap");
        }

        protected override void OnCombatUpdate()
        {
            // wasEnemyTurn holds the value from the previous update, so this fires on the first
            // update after an enemy turn ends. Example: the previous update was an enemy turn,
            // this one is not, and two enemies remain.
            if (!UnitManager.instance.IsEnemyTurn && wasEnemyTurn && UnitManager.instance.EnemyTeamCount < 3)
            {
                StartCoroutine(DoTransition());
            }

            wasEnemyTurn = UnitManager.instance.IsEnemyTurn;
        }

        /// <summary>
        /// Walks every unit state in the past turns and swaps the two listed prefab IDs for the
        /// reverse prefabs' names and for stats taken through Copy(). It then preserves the current
        /// turn. IDs other than these two are left as they are.
        /// </summary>
        private void AdjustTurns()
        {
            foreach (TurnState turnState in TurnTracker.instance.PastTurns)
            {
                foreach (UnitState unitState in turnState.unitStates)
                {
                    if (unitState.prefabId == "pixel rust mcclain")
                    {
                        unitState.prefabId = reverseSurvivorPrefab.name;
                        unitState.stats = reverseSurvivorPrefab.stats.Copy();
                    }
                    else if (unitState.prefabId == "pixel raider")
                    {
                        unitState.prefabId = reverseRaiderPrefab.name;
                        unitState.stats = reverseRaiderPrefab.stats.Copy();
                    }
                }
            }
            TurnTracker.instance.PreserveCurrentTurn();
        }

        private IEnumerator DoTransition()
        {
            AdjustTurns();
            SceneLoader.StartAsyncLoad("flashback_survivor_reverse_battle");
            camera.GetComponent<Animation>().Play("distortiontransition_1");
            yield return new WaitForSeconds(0.4f);
            SceneLoader.CompleteAsyncLoad();
        }
    }
}
