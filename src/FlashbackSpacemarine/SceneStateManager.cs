/*
 * Keeps one checkpoint per scene in GameData.SpacemarineData.sceneStates: SaveSceneState writes
 * the sequencer's completed ids, saved object states, squad positions and loose weapons into the
 * current scene's entry, and Start reads them back when the scene loads. A death goes through
 * OnPlayerDeath, which fades out and reloads the scene. The static reloading flag carries across
 * that load, so the new instance's Awake can pick it up. Its first Update then raises
 * sceneReloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Per-scene checkpoint: saves the scene's progress into GameData.SpacemarineData.sceneStates,
    /// applies the stored state when the scene starts and reloads the scene when the player dies.
    /// </summary>
    public class SceneStateManager : MonoBehaviour
    {
        public static SceneStateManager instance;

        /// <summary>
        /// Seconds since this scene was loaded or reloaded.
        /// </summary>
        public static float TimeSinceSceneReload
        {
            // sceneStartTime is static and reset in every Awake, so a scene awoken at Time.time
            // 120 reads 5 at 125.
            get { return Time.time - sceneStartTime; }
        }
        private static float sceneStartTime;

        /// <summary>
        /// Set when a death reload is under way, so the reloaded scene raises sceneReloaded.
        /// </summary>
        private static bool reloading;

        /// <summary>
        /// Raised on the first frame of a scene reloaded after the player's death.
        /// </summary>
        public event System.Action sceneReloaded;

        /// <summary>
        /// A saved prefabName is appended to this path for Resources.Load.
        /// </summary>
        private const string WEAPON_PREFAB_PATH = "Prefabs/FlashbackSpacemarine/Weapons/";
        /// <summary>
        /// Used both as the fade length and as the wait before loading, so the reload starts as the
        /// screen goes black.
        /// </summary>
        private const float DEATH_FADE_TIME = 1f;

        /// <summary>
        /// Blocks a second death from starting another reload; it is not reset, as the reloaded
        /// scene brings a fresh instance.
        /// </summary>
        private bool dying;
        private bool reloadPending;

        private void Awake()
        {
            instance = this;
            sceneStartTime = Time.time;
            // Copied and then cleared, so only the first Awake after a death reload sees it, and
            // any later plain load starts false.
            reloadPending = reloading;
            reloading = false;

            ApplyCompletedSequences();
        }

        private void Start()
        {
            // Applied again here as well as in Awake: whichever of this and the sequencer comes
            // alive first, the sequences are marked before the sequencer's Start reads them.
            ApplyCompletedSequences();

            SceneState state = GameData.SpacemarineData.GetCurrentSceneState();
            // Null when nothing has been saved for this scene yet, so a first visit keeps the
            // scene as authored.
            if (state == null)
            {
                return;
            }

            ApplyObjectStates(state);
            ApplySquadPositions(state);
            ApplyWeapons(state);
        }

        private void Update()
        {
            // Raised after every Start of the reloaded scene, so its listeners are subscribed.
            if (reloadPending)
            {
                reloadPending = false;
                if (sceneReloaded != null)
                {
                    sceneReloaded();
                }
            }
        }

        public void SaveSceneState()
        {
            // Sequences and squad positions are overwritten only when their manager exists;
            // otherwise the earlier values, including any from SavePlayerPosition, stay.
            SceneState state = GetOrCreateSceneState();

            if (SpacemarineSequencer.instance != null)
            {
                state.completedSequences.Clear();
                foreach (SpacemarineSequencer.Sequence seq in SpacemarineSequencer.instance.GetCompletedSequences())
                {
                    state.completedSequences.Add(seq.id);
                }
            }

            // Rebuilt on every save; objects with DoSaveLoad off are left out and so keep their
            // scene defaults on load.
            state.objectStates.Clear();
            foreach (BaseSceneSavedObject savedObject in FindObjectsOfType<BaseSceneSavedObject>())
            {
                if (savedObject.DoSaveLoad)
                {
                    state.objectStates.Add(savedObject.GetStateData());
                }
            }

            if (SquadManager.instance != null)
            {
                state.squadStates.Clear();
                foreach (Humanoid member in SquadManager.instance.Squad)
                {
                    SceneState.SquadState squadState = new SceneState.SquadState();
                    squadState.pos = member.transform.position;
                    state.squadStates.Add(squadState);
                }
            }

            state.weaponStates.Clear();
            foreach (Weapon weapon in FindObjectsOfType<Weapon>())
            {
                // Same filter as ApplyWeapons, so every weapon saved here is one that ApplyWeapons
                // clears and respawns. Equipped weapons are skipped; the player's own is stored
                // separately below.
                if (!weapon.Equipped && weapon.DoSaveLoad && !string.IsNullOrEmpty(weapon.prefabName))
                {
                    SceneState.WeaponState weaponState = new SceneState.WeaponState();
                    weaponState.prefabName = weapon.prefabName;
                    weaponState.pos = weapon.transform.position;
                    weaponState.rotation = weapon.transform.eulerAngles.z;
                    state.weaponStates.Add(weaponState);
                }
            }

            if (Player.instance != null && Player.instance.Humanoid.EquippedWeapon != null)
            {
                GameData.SpacemarineData.playerWeaponId = Player.instance.Humanoid.EquippedWeapon.prefabName;
            }
        }

        /// <summary>
        /// Stores where the player appears when this scene is next loaded.
        /// </summary>
        public void SavePlayerPosition(Vector2 position)
        {
            SceneState state = GetOrCreateSceneState();
            int index = SquadManager.instance.Squad.IndexOf(Player.instance.Humanoid);

            // Pads the list up to the player's squad index: with index 2 and an empty list, three
            // blank entries are added and entry 2 is set. The padded entries keep a zero position.
            while (state.squadStates.Count <= index)
            {
                state.squadStates.Add(new SceneState.SquadState());
            }
            state.squadStates[index].pos = position;
        }

        /// <summary>
        /// The sequencer may take over the death; otherwise the scene fades out and reloads from
        /// the last saved state.
        /// </summary>
        public void OnPlayerDeath()
        {
            if (dying)
            {
                return;
            }

            // Reloads only when there is no sequencer or its OnPlayerDeath returns true. On false,
            // dying stays unset, so a later death is handled again.
            if (SpacemarineSequencer.instance == null || SpacemarineSequencer.instance.OnPlayerDeath())
            {
                dying = true;
                StartCoroutine(ReloadScene());
            }
        }

        private IEnumerator ReloadScene()
        {
            SpacemarineCameraController.instance.Effects.FadeOut(Color.black, DEATH_FADE_TIME);
            // Realtime wait, so the reload still comes if timeScale is zero or slowed. The scale
            // is reset to 1 before the load so the new scene runs at normal speed.
            yield return new WaitForSecondsRealtime(DEATH_FADE_TIME);
            Time.timeScale = 1;
            // Static, so it outlives this scene and is read by the reloaded scene's Awake.
            reloading = true;
            SceneLoader.Load(SceneLoader.CurrentScene);
        }

        private SceneState GetOrCreateSceneState()
        {
            SceneState state = GameData.SpacemarineData.GetCurrentSceneState();
            if (state == null)
            {
                // Tagged with the current scene id and added to the shared list, so later saves in
                // this scene reuse it.
                state = new SceneState();
                state.sceneId = SceneLoader.CurrentScene;
                GameData.SpacemarineData.sceneStates.Add(state);
            }
            return state;
        }

        private void ApplyCompletedSequences()
        {
            SceneState state = GameData.SpacemarineData.GetCurrentSceneState();
            // Found by search, so this does not depend on the sequencer's own Awake having run.
            SpacemarineSequencer sequencer = FindObjectOfType<SpacemarineSequencer>();
            if (state == null || sequencer == null)
            {
                return;
            }

            foreach (string id in state.completedSequences)
            {
                sequencer.MarkSequenceComplete(id);
            }
        }

        private void ApplyObjectStates(SceneState state)
        {
            foreach (BaseSceneSavedObject savedObject in FindObjectsOfType<BaseSceneSavedObject>())
            {
                if (!savedObject.DoSaveLoad)
                {
                    continue;
                }

                // Matched by saveLoadID; List.Find takes the first entry with that id, and objects
                // without one keep their scene state.
                SceneState.SceneObjectState objectState = state.objectStates.Find(x => x.id == savedObject.saveLoadID);
                if (objectState != null)
                {
                    savedObject.ApplyStateData(objectState);
                }
            }
        }

        private void ApplySquadPositions(SceneState state)
        {
            if (SquadManager.instance == null)
            {
                return;
            }

            List<Humanoid> squad = SquadManager.instance.Squad;
            // Bounded by the shorter list: a squad of four with three saved positions leaves the
            // fourth member where the scene put it.
            for (int i = 0; i < squad.Count && i < state.squadStates.Count; i++)
            {
                squad[i].transform.position = state.squadStates[i].pos;

                AllyAI ally = squad[i].GetComponent<AllyAI>();
                if (ally != null)
                {
                    // Allies are also given the saved point as a move target.
                    ally.MoveToPoint(state.squadStates[i].pos, false);
                }
            }

            if (SpacemarineCameraController.instance != null)
            {
                // Runs after the squad is placed, so the camera starts on the player's restored
                // position.
                SpacemarineCameraController.instance.MoveDirectlyToPlayer();
            }
        }

        /// <summary>
        /// Replaces the scene's loose weapons with the saved ones.
        /// </summary>
        private void ApplyWeapons(SceneState state)
        {
            foreach (Weapon weapon in FindObjectsOfType<Weapon>())
            {
                // Uses the same filter as the save, so equipped weapons stay with their holders.
                // Destroy is deferred, but the list was gathered before any respawn, so new
                // weapons are not removed.
                if (!weapon.Equipped && weapon.DoSaveLoad && !string.IsNullOrEmpty(weapon.prefabName))
                {
                    Destroy(weapon.gameObject);
                }
            }

            foreach (SceneState.WeaponState weaponState in state.weaponStates)
            {
                GameObject prefab = Resources.Load<GameObject>(WEAPON_PREFAB_PATH + weaponState.prefabName);
                // A prefab that no longer loads is skipped.
                if (prefab != null)
                {
                    // A new weapon drops itself in its Awake, so it lies loose.
                    Instantiate(prefab, weaponState.pos, Quaternion.Euler(0, 0, weaponState.rotation));
                }
            }
        }
    }
}
