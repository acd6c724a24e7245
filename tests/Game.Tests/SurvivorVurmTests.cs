using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The burrowing boss of the boss rush, fought through its four phases.</summary>
    public class SurvivorVurmTests : StandInTest
    {
        /// <summary>The end-turn button, off the grid.</summary>
        private static void EndTurnButtonAt(Vector2 pos)
        {
            GameObject obj = new GameObject("EndTurn");
            obj.SetActive(false);
            obj.transform.position = pos;
            obj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            obj.AddComponent<RecursiveRendererSort>();
            obj.AddComponent<LerpPosition>();
            Set(obj.AddComponent<EndTurnButton>(), "position", obj.AddComponent<SecondaryPosition>());
            obj.SetActive(true);
        }

        private GameObject managerObj;
        private UnitManager units;
        private GridManager grid;
        private SurvivorCameraController camera;

        private static Vector3 Screen(Vector2 world)
        {
            return Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
        }

        private static void Click(Vector2 world)
        {
            Mouse.Position = Screen(world);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        /// <summary>Opens a battle scene on a fresh save: camera rig, Cursor, dialogue, banner, grid and cheat panel.</summary>
        private void Begin(string scene, int width, int height)
        {
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            typeof(TurnTracker).GetField("preservedTurns", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Made first so that its cancel check runs before the Cursor's click in a frame.
            managerObj = new GameObject("UnitManager");
            managerObj.SetActive(false);
            Rig();
            grid = Grid(width, height);
            CheatsPanel();
            units = managerObj.AddComponent<UnitManager>();
            units.friendlyTeamName = "Survivor";
            units.enemyTeamName = "Enemy";
        }

        /// <summary>The camera rig, the Cursor, the dialogue handler and the turn banner.</summary>
        private void Rig()
        {
            GameObject camObj = new GameObject("Main Camera");
            camObj.SetActive(false);
            Camera cam = camObj.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            camObj.tag = "MainCamera";
            camObj.transform.position = new Vector3(0f, 0f, -10f);
            camObj.AddComponent<Animation>();
            Effects(camObj);
            camObj.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
            camera = camObj.AddComponent<SurvivorCameraController>();
            Set(camera, "UIParent", new GameObject("UI").transform);
            camObj.SetActive(true);
            AddCursor();
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            GameObject banner = new GameObject("TurnBanner");
            banner.AddComponent<Animation>();
            Set(banner.AddComponent<TurnBanner>(), "teamText", new GameObject("BannerText").AddComponent<TMPro.TextMeshPro>());
        }

        /// <summary>Wakes the units and the scene's sequencer (the rewind tracker with them).</summary>
        private T Start<T>(string nextScene, List<Unit> team, List<EnemyUnit> enemies, List<string> speakerIds, System.Action<T> setup = null) where T : SceneSequencer
        {
            units.team = team;
            units.enemyTeam = enemies;
            units.enabled = false;
            managerObj.SetActive(true);
            Tracker();
            GameObject seqObj = new GameObject("Sequencer");
            seqObj.SetActive(false);
            T sequencer = seqObj.AddComponent<T>();
            Set(sequencer, "camera", camera);
            Set(sequencer, "nextSceneId", nextScene);
            Set(sequencer, "immediateStart", true);
            Set(sequencer, "speakerIds", speakerIds);
            setup?.Invoke(sequencer);
            seqObj.SetActive(true);
            return sequencer;
        }

        private static void Effects(GameObject camObj)
        {
            ScreenEffects effects = camObj.AddComponent<ScreenEffects>();
            GameObject fade = new GameObject("Fade");
            fade.AddComponent<SpriteRenderer>();
            Set(effects, "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            Set(effects, "glitchEffect", new GameObject("Glitch"));
            Set(effects, "wipeTransition", new GameObject("Wipe").AddComponent<Animation>());
        }

        private static GridManager Grid(int width, int height)
        {
            GameObject root = new GameObject("Grid");
            root.SetActive(false);
            root.AddComponent<GridBuilder>();
            GridManager g = root.AddComponent<GridManager>();
            g.width = width;
            g.height = height;
            g.spacing = 1f;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    GameObject tile = new GameObject("[ " + x + ", " + y + " ]");
                    tile.transform.SetParent(root.transform);
                    tile.transform.position = new Vector3(x, y, 0f);
                    tile.AddComponent<SpriteRenderer>();
                    tile.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
                    GridSpace space = tile.AddComponent<GridSpace>();
                    space.x = x;
                    space.y = y;
                    space.pixelSpace = true;
                }
            }
            root.SetActive(true);
            return g;
        }

        private static void CheatsPanel()
        {
            GameObject obj = new GameObject("Cheats");
            obj.SetActive(false);
            CheatsHandler cheats = obj.AddComponent<CheatsHandler>();
            GameObject parent = new GameObject("Interface");
            parent.transform.SetParent(obj.transform);
            Set(cheats, "interfaceParent", parent);
            Set(cheats, "text", new GameObject("Text").AddComponent<TMPro.TextMeshPro>());
            Set(cheats, "activeCheatsText", new GameObject("Active").AddComponent<TMPro.TextMeshPro>());
            Set(cheats, "glitchEffect", new GameObject("Glitch"));
            Set(cheats, "buttonsCanvas", new GameObject("Buttons"));
            Set(cheats, "missingCheatsText", new GameObject("Missing"));
            Set(cheats, "uiCollider", new GameObject("UICollider"));
            GameObject newUI = new GameObject("NewCheat");
            Set(cheats, "newCheatUI", newUI);
            Set(cheats, "newCheatUIPos", newUI.AddComponent<LerpPosition>());
            Set(cheats, "newCheatUIText", new GameObject("NewCheatText").AddComponent<TMPro.TextMeshPro>());
            obj.SetActive(true);
        }

        private static TurnTracker Tracker()
        {
            GameObject trackerObj = new GameObject("TurnTracker");
            trackerObj.SetActive(false);
            TurnTracker tracker = trackerObj.AddComponent<TurnTracker>();
            Set(tracker, "interfaceParent", new GameObject("ReverseUI"));
            GameObject confirm = new GameObject("Confirm");
            confirm.AddComponent<UnityEngine.UI.Image>();
            UnityEngine.UI.Button confirmButton = confirm.AddComponent<UnityEngine.UI.Button>();
            GameObject confirmLabel = new GameObject("ConfirmText");
            confirmLabel.transform.SetParent(confirm.transform);
            Set(tracker, "confirmText", confirmLabel.AddComponent<TMPro.TextMeshProUGUI>());
            UnityEngine.UI.Button reverse = new GameObject("Reverse").AddComponent<UnityEngine.UI.Button>();
            reverse.gameObject.AddComponent<UnityEngine.UI.Image>();
            UnityEngine.UI.Button forward = new GameObject("Forward").AddComponent<UnityEngine.UI.Button>();
            forward.gameObject.AddComponent<UnityEngine.UI.Image>();
            Set(tracker, "reverseButton", reverse);
            Set(tracker, "forwardButton", forward);
            Set(tracker, "glitchEffect", new GameObject("ReverseGlitch"));
            Set(tracker, "uiCollider", new GameObject("ReverseCollider"));
            GameObject reset = new GameObject("Reset");
            reset.transform.position = new Vector3(20f, 20f, 0f);
            reset.AddComponent<BoxCollider2D>();
            reset.AddComponent<LerpPosition>();
            reset.AddComponent<RecursiveRendererSort>();
            Set(reset.AddComponent<ResetTurnButton>(), "position", reset.AddComponent<SecondaryPosition>());
            Set(tracker, "resetTurnButton", reset.GetComponent<ResetTurnButton>());
            trackerObj.SetActive(true);
            reverse.onClick.AddListener(tracker.OnReversePressed);
            confirmButton.onClick.AddListener(tracker.OnConfirmPressed);
            return tracker;
        }

        /// <summary>A unit named as its speaker id, speaking for itself (face and mouth below it).</summary>
        private static T MakeUnit<T>(string name, string unitId, bool friendly, int x, int y, int move, int range, int damage, int health, System.Action<T> setup = null) where T : Unit
        {
            GameObject body = new GameObject(name);
            body.SetActive(false);
            body.transform.position = new Vector2(x, y);
            body.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            GameObject art = new GameObject("Art");
            art.transform.SetParent(body.transform, false);
            art.AddComponent<SpriteRenderer>();
            art.AddComponent<Animator>();
            art.AddComponent<MaterialSwapper>();
            T unit = body.AddComponent<T>();
            unit.anim = art.AddComponent<SurvivorAnimationController>();
            unit.stats = new UnitStats(friendly, false, unitId, unitId, move, range, damage, health, 0, health, new List<StatusEffect>(), 0, 0);
            HumanDialogue speaker = body.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            face.transform.SetParent(art.transform, false);
            speaker.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.SetParent(face.transform, false);
            speaker.mouth = mouth.AddComponent<CharacterMouth>();
            speaker.face.mouth = speaker.mouth;
            setup?.Invoke(unit);
            body.SetActive(true);
            return unit;
        }

        private static string Errors()
        {
            return string.Join("\n", Player.Errors);
        }


        /// <summary>The grid's gas cloud prefab, with the two cloud sprites and the animator a tile sets.</summary>
        private void GasCloud()
        {
            GameObject gas = new GameObject("PoisonGasCloud");
            gas.AddComponent<Animator>();
            foreach (string cloud in new[] { "gascloud_1", "gascloud_3" })
            {
                GameObject child = new GameObject(cloud);
                child.transform.SetParent(gas.transform);
                child.AddComponent<SpriteRenderer>();
            }
            gas.SetActive(false);
            Set(grid, "gasPrefab", gas);
        }

        private static bool HasGas(GridManager g)
        {
            for (int x = 0; x < g.width; x++)
            {
                for (int y = 0; y < g.height; y++)
                {
                    if (g.grid[x, y].HasGas)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool PlayerTurn()
        {
            return units.BattleStarted && !units.BattleEnded && !units.IsEnemyTurn && !DialogueHandler.instance.interactionOccurring
                && units.team.Exists(u => u != null && !u.IsDead && !u.CompletedOrders);
        }

        /// <summary>An enemy the player may strike (the head only once it stays up), with a free space beside it.</summary>
        private EnemyUnit Target(out GridSpace stand)
        {
            stand = null;
            foreach (EnemyUnit enemy in units.enemyTeam)
            {
                if (enemy == null || enemy.IsDead || !enemy.gameObject.activeInHierarchy || !enemy.CanTarget() || enemy.currentSpace == null)
                {
                    continue;
                }
                stand = grid.GetSpacesInCross(enemy.currentSpace, 1).Find(s => s.occupyingUnit == null && !s.hasSpikes);
                if (stand != null)
                {
                    return enemy;
                }
            }
            return null;
        }

        /// <summary>Each survivor walks up to an enemy and strikes it; with nothing to strike the turn is ended.</summary>
        private void PlayTurn()
        {
            foreach (Unit unit in new List<Unit>(units.team))
            {
                if (unit == null || unit.IsDead || unit.CompletedOrders || !PlayerTurn())
                {
                    continue;
                }
                EnemyUnit target = Target(out GridSpace stand);
                if (target == null)
                {
                    break;
                }
                Click(unit.transform.position);
                Click(stand.transform.position);
                Player.RunUntil(() => unit.currentSpace == stand && (Vector2)unit.transform.position == (Vector2)stand.transform.position, 300);
                Player.Run(10);
                Click(target.transform.position);
                Player.RunUntil(() => unit.CompletedOrders || units.BattleEnded, 900);
                Player.Run(20);
            }
            if (PlayerTurn())
            {
                Click(new Vector2(-3f, 3f));
            }
        }

        [Fact]
        public void VurmRisesInFourPhasesOfGasMidriffsAndAddsThenFallsAndTheBossRushMovesOn()
        {
            Begin("flashback_survivor_6", 16, 11);
            List<Unit> team = new List<Unit>();
            string[] names = { "Survivor", "Rocky", "Scout", "Ranger" };
            for (int i = 0; i < names.Length; i++)
            {
                team.Add(MakeUnit<Unit>(names[i], names[i].ToLower(), true, 2 + i, 5, 40, 1, 99, 9999));
            }
            VurmHeadEnemy head = MakeUnit<VurmHeadEnemy>("Vurm", "vurm", false, 7, 5, 0, 1, 1, 50);
            VurmTailEnemy tail = MakeUnit<VurmTailEnemy>("VurmTail", "vurm_tail", false, 12, 5, 6, 1, 1, 1,
                t => Set(t, "snoutParticles", new GameObject("Snout").AddComponent<ParticleSystem>()));
            GasCloud();
            GameObject panel = new GameObject("UnitPanel");
            Start<Scene6Sequencer>("flashback_survivor_7", team, new List<EnemyUnit> { head, tail }, new List<string> { "Survivor", "Rocky" }, scene =>
            {
                Set(scene, "unitPanel", panel);
                Set(scene, "initialMidriffSpaces", new List<GridSpace>());
            });
            EndTurnButtonAt(new Vector2(-3f, 3f));
            Assert.True(Player.RunUntil(() => units.BattleStarted, 1200), Errors());

            HashSet<VurmMidriffEnemy> midriffs = new HashSet<VurmMidriffEnemy>();
            bool gasSeen = false;
            HashSet<string> adds = new HashSet<string>();
            List<int> phases = new List<int>();
            for (int turn = 0; turn < 40 && SceneLoader.CurrentScene != "flashback_survivor_7"; turn++)
            {
                Assert.True(Player.RunUntil(() => PlayerTurn() || units.BattleEnded, 6000), "turn " + turn + ": " + Errors());
                if (units.BattleEnded)
                {
                    break;
                }
                Player.Run(30);
                if (!phases.Contains(head.Phase))
                {
                    phases.Add(head.Phase);
                }
                gasSeen |= HasGas(grid);
                foreach (EnemyUnit e in units.enemyTeam)
                {
                    if (e is VurmMidriffEnemy midriff)
                    {
                        midriffs.Add(midriff);
                    }
                    else if (e is RadRatEnemy || e is GunbotEnemy)
                    {
                        adds.Add(e.name);
                    }
                }
                PlayTurn();
            }
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_7", 4000), Errors());
            Assert.Equal(new List<int> { 0, 1, 2, 3, 4 }, phases);
            Assert.True(gasSeen);
            // A midriff rose in each of the first three phases and fell with its other half.
            Assert.Equal(3, midriffs.Count);
            Assert.All(midriffs, m => Assert.True(m.IsDead && m.otherPiece == null));
            Assert.Contains("Radder Rat", adds);
            Assert.Contains("RadBot", adds);
            Assert.True(head.IsDead);
            Assert.False(tail.enabled);
            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Contains("flashback_survivor_6", GameData.SurvivorData.progressFlags);
        }
    }
}
