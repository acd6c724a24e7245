/*
 * Builds in code the scene objects the sorceress tests need: an overworld camera and save, the
 * player, the battle manager with its UI panels, moves, fighters and the chat overlay. Most
 * builders follow the same order. They create a GameObject, deactivate it, add components and fill
 * their fields by name through Set, then reactivate it, so Unity runs each component's Awake and
 * OnEnable only once its references are in place. Overworld comes first in every test, since it
 * opens the scene and makes the MainCamera-tagged camera that Click relies on. The constructor
 * clears the static encounter flags, so each test starts outside a battle.
 */
using System.Reflection;
using FlashbackSorceress;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>The sorceress areas' scene objects as the sorceress tests build them.</summary>
    public abstract class SorceressTest : StandInTest
    {
        /// <summary>No encounter left running by an earlier test, as at the game's start.</summary>
        protected SorceressTest()
        {
            // Both flags are static and would carry over from a test that ended mid-encounter; the
            // property is set through reflection with a null target because it is static.
            OverworldEnemyEncounter.enemyTriggered = false;
            typeof(EncounterManager).GetProperty("EncounterOccurring").SetValue(null, false);
        }

        /// <summary>Puts an asset the test built where Resources.Load finds it, as the game's Resources folder holds it.</summary>
        protected static void Asset(string path, Object asset)
        {
            // The Resources type keeps a private static field named cache, read here by reflection
            // as a non-generic dictionary.
            System.Collections.IDictionary cache = (System.Collections.IDictionary)typeof(Resources).GetField("cache", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Each path maps to a one-element list, so calling Asset twice with the same path
            // replaces the first asset rather than adding a second.
            cache[path] = new System.Collections.Generic.List<Object> { asset };
        }

        /// <summary>The overworld scene's camera, dialogue handler and loaded save.</summary>
        protected static void Overworld(string scene)
        {
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            // A new SaveFile replaces whatever the static field held from an earlier test, and
            // only then does Load run.
            SaveManager.saveFile = new SaveFile();
            SaveManager.Load();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            GameObject cam = new GameObject("Main Camera");
            // The MainCamera tag is what Camera.main looks for, which Click and the tests use to
            // turn world positions into screen points.
            cam.tag = "MainCamera";
            // The camera stays inactive until every component and field below is set, so
            // ScreenEffects and OverworldCameraController wake with their references filled in.
            cam.SetActive(false);
            cam.AddComponent<Camera>();
            cam.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
            GameObject fade = new GameObject("Fade");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            // The fade sprite is a child of the camera, and its LinearLerpAlpha is handed to
            // ScreenEffects as fadeScreen.
            Set(cam.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            OverworldCameraController controller = cam.AddComponent<OverworldCameraController>();
            // A linear curve from (0, 0) to (1, 1) evaluates any t to itself, for example 0.5 to
            // 0.5.
            Set(controller, "motionSmoothCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.transform.SetParent(cam.transform, false);
            controller.UICamera = uiCamera.AddComponent<Camera>();
            // Each mist renderer gets its own material from the shader named Mist and is wired
            // into the controller field named like its object.
            foreach (string mist in new[] { "mist1", "mist2" })
            {
                MeshRenderer renderer = new GameObject(mist).AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material(Shader.Find("Mist"));
                Set(controller, mist, renderer);
            }
            cam.SetActive(true);
        }

        /// <summary>The player as the overworld scenes hold it: body, collider, mover, sprite and animated child.</summary>
        protected static OverworldPlayerController Hero(Vector2 position, bool loadSavedPosition = false)
        {
            GameObject hero = new GameObject("Player");
            // Inactive while built, so the mover and controller wake with moveSpeed, anim and
            // loadSavedPosition already set.
            hero.SetActive(false);
            hero.transform.position = position;
            hero.AddComponent<Rigidbody2D>();
            hero.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            hero.AddComponent<SpriteRenderer>();
            GameObject body = new GameObject("Anim");
            body.transform.SetParent(hero.transform, false);
            OverworldCharacterAnim anim = body.AddComponent<OverworldCharacterAnim>();
            // The three facing views and the fishing rod each become a child with a SpriteRenderer
            // and an Animator, and that Animator fills the OverworldCharacterAnim field named like
            // the child.
            foreach (string side in new[] { "frontAnim", "backAnim", "sideAnim", "fishingRod" })
            {
                GameObject view = new GameObject(side);
                view.transform.SetParent(body.transform, false);
                view.AddComponent<SpriteRenderer>();
                Set(anim, side, view.AddComponent<Animator>());
            }
            OverworldMovement movement = hero.AddComponent<OverworldMovement>();
            // Walking speed of 4; the bike test checks that mounting the bike raises it to 6.
            movement.moveSpeed = 4f;
            Set(movement, "anim", anim);
            OverworldPlayerController player = hero.AddComponent<OverworldPlayerController>();
            player.movementEnabled = true;
            // The door test passes true with (0, 0) and relies on the save's start position
            // instead of the one given.
            player.loadSavedPosition = loadSavedPosition;
            hero.SetActive(true);
            return player;
        }

        /// <summary>The battle scene's manager with its rows and text box, built once the battle scene is in.</summary>
        protected static BattleManager Battle(bool withChandrelle = false)
        {
            GameObject root = new GameObject("BattleManager");
            root.SetActive(false);
            // The Chandrelle unit is parented to the root before BattleManager is added, so a
            // PlayerBattleUnit is already among the root's children when it wakes.
            if (withChandrelle)
            {
                GameObject chandrelle = new GameObject("Chandrelle");
                chandrelle.transform.SetParent(root.transform, false);
                chandrelle.AddComponent<BoxCollider2D>();
                chandrelle.AddComponent<RecursiveSortingOrder>();
                PlayerBattleUnit unit = chandrelle.AddComponent<PlayerBattleUnit>();
                Set(unit, "targetUI", new GameObject("TargetUI").AddComponent<SpriteRenderer>());
            }
            BattleManager manager = root.AddComponent<BattleManager>();
            // Three SecondaryPosition rows, for the player, the enemies and the adds, each a child
            // of the root and stored in the manager field named like it.
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                GameObject place = new GameObject(row);
                place.transform.SetParent(root.transform, false);
                Set(manager, row, place.AddComponent<SecondaryPosition>());
            }
            Set(manager, "battleTextDisplayer", TextBox());
            // BattleUI lives on its own object outside the root; the fight test later swaps its
            // enemyUI for a full Panel.
            BattleUI ui = new GameObject("BattleUI").AddComponent<BattleUI>();
            GameObject enemyPanel = new GameObject("EnemyUI");
            enemyPanel.AddComponent<SecondaryPosition>();
            ui.enemyUI = enemyPanel.AddComponent<UnitPanel>();
            ui.targetMask = new GameObject("TargetMask").AddComponent<Animator>();
            ui.playerUI = Panel();
            ui.levelUpPanel = LevelUp();
            Set(manager, "levelUpPrefab", new GameObject("LevelUpEffect"));
            // The chat overlay is made alongside the battle objects but is not assigned to any
            // field here.
            Chat();
            root.SetActive(true);
            return manager;
        }

        /// <summary>The text box that tells of battle events and finds.</summary>
        protected static BattleTextDisplayer TextBox()
        {
            GameObject box = new GameObject("BattleText");
            // Animation is added first so the displayer can be handed that same component through
            // GetComponent.
            box.AddComponent<Animation>();
            box.AddComponent<TMPro.TextMeshPro>();
            BattleTextDisplayer text = box.AddComponent<BattleTextDisplayer>();
            Set(text, "anim", box.GetComponent<Animation>());
            Set(text, "text", box.AddComponent<SequentialText>());
            return text;
        }

        /// <summary>The stream-chat overlay the flashback's scenes hold.</summary>
        protected static TwitchChatDisplayer Chat()
        {
            // Each call makes a new overlay on its own object; Battle calls it, and the bike test
            // calls it directly to check that the overlay is displaying after the pickup.
            TwitchChatDisplayer chat = new GameObject("Chat").AddComponent<TwitchChatDisplayer>();
            Set(chat, "window", new GameObject("Window"));
            Set(chat, "glitchEffect", new GameObject("Glitch"));
            Set(chat, "textMesh", new GameObject("ChatText").AddComponent<TMPro.TextMeshPro>());
            Set(chat, "userNameColors", new System.Collections.Generic.List<Color> { Color.green });
            return chat;
        }

        /// <summary>
        /// Builds a unit panel with three text fields, health and mana bars that each have a sprite
        /// Top layer, and a portrait parent, all set by field name while the panel is inactive.
        /// Battle uses it for the player UI, and the chest and fight tests reuse it for item panels
        /// and the enemy UI.
        /// </summary>
        protected static UnitPanel Panel()
        {
            GameObject root = new GameObject("PlayerUI");
            root.SetActive(false);
            UnitPanel panel = root.AddComponent<UnitPanel>();
            foreach (string text in new[] { "healthText", "manaText", "nameText" })
            {
                Set(panel, text, new GameObject(text).AddComponent<TMPro.TextMeshPro>());
            }
            foreach (string bar in new[] { "healthBar", "manaBar" })
            {
                LayeredHealthBar layered = new GameObject(bar).AddComponent<LayeredHealthBar>();
                GameObject top = new GameObject("Top");
                top.AddComponent<SpriteRenderer>();
                Set(layered, "topLayer", top.transform);
                Set(panel, bar, layered);
            }
            Set(panel, "portraitParent", new GameObject("Portraits").transform);
            root.SetActive(true);
            return panel;
        }

        /// <summary>
        /// Builds the level-up panel with two clickable talent buttons, each carrying a 2 by 2
        /// collider, an Icons child and its own talent text, all filled in while the panel is
        /// inactive.
        /// </summary>
        protected static LevelUpPanel LevelUp()
        {
            GameObject root = new GameObject("LevelUpPanel");
            root.SetActive(false);
            root.AddComponent<SecondaryPosition>();
            LevelUpPanel panel = root.AddComponent<LevelUpPanel>();
            Set(panel, "anim", root.AddComponent<Animation>());
            Set(panel, "portraitParent", new GameObject("Portraits").transform);
            for (int i = 1; i <= 2; i++)
            {
                GameObject button = new GameObject("Button" + i);
                button.transform.SetParent(root.transform, false);
                // Button1 sits at x -3 and Button2 at x 3, so their 2-unit-wide colliders span -4
                // to -2 and 2 to 4 and never overlap; the level-up test finds Button2 by name
                // under this root.
                button.transform.position = new Vector3(i == 1 ? -3f : 3f, 0f, 0f);
                button.AddComponent<SpriteRenderer>();
                button.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                new GameObject("Icons").transform.SetParent(button.transform, false);
                // Field names are built from the index: button1 and talent1Text, then button2 and
                // talent2Text.
                Set(panel, "button" + i, button.AddComponent<SendMessageUpInteractable>());
                Set(panel, "talent" + i + "Text", new GameObject("Text" + i).AddComponent<TMPro.TextMeshPro>());
            }
            root.SetActive(true);
            return panel;
        }

        /// <summary>A move whose effect (made once the battle scene is in, as prefabs outlive scenes) lands on its target after a short animation.</summary>
        protected static BattleMoveData Move(string name, int damage)
        {
            // A BattleMoveData made in memory; name and displayedName both take the given name,
            // and Effect later uses that name for the animation object.
            BattleMoveData move = ScriptableObject.CreateInstance<BattleMoveData>();
            move.name = name;
            move.displayedName = name;
            move.type = MoveType.SingleTarget;
            move.targets = MoveTargets.Enemy;
            // With crits off, the fight test expects Bite to lower the hero's health by exactly
            // its 7.
            move.cannotCrit = true;
            move.BaseDamage = damage;
            return move;
        }

        /// <summary>
        /// Gives a move an animation object parked at (100, 100), away from the field, with a
        /// moveHitTimer of 0.1. The fight test calls it only once the battle scene is active.
        /// </summary>
        protected static void Effect(BattleMoveData move)
        {
            GameObject effect = new GameObject(move.name + "Effect");
            effect.transform.position = new Vector3(100f, 100f, 0f);
            effect.AddComponent<BattleMoveAnimation>().moveHitTimer = 0.1f;
            move.animationPrefab = effect;
        }

        /// <summary>An animated battle unit's pointer, body and target marker, as its prefab holds them.</summary>
        protected static T Fighter<T>(GameObject unit) where T : BattleUnit
        {
            // A 1 by 1 collider gives Click a spot on the unit to land on.
            unit.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            // Sorting order and the BattleUnit itself are reused when already present, so calling
            // Fighter on Battle's Chandrelle unit doesn't add a second PlayerBattleUnit.
            if (unit.GetComponent<RecursiveSortingOrder>() == null)
            {
                unit.AddComponent<RecursiveSortingOrder>();
            }
            T fighter = unit.GetComponent<T>() ?? unit.AddComponent<T>();
            // Both the body animator and the selection pointer are Animator children, set into the
            // fields anim and selectionPointer.
            foreach (string part in new[] { "anim", "selectionPointer" })
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(unit.transform, false);
                Set(fighter, part, child.AddComponent<Animator>());
            }
            // A TargetUI child is made only when no child of that name is found under the unit.
            if (unit.transform.Find("TargetUI") == null)
            {
                GameObject target = new GameObject("TargetUI");
                target.transform.SetParent(unit.transform, false);
                Set(fighter, "targetUI", target.AddComponent<SpriteRenderer>());
            }
            GameObject face = new GameObject("Face");
            face.transform.SetParent(unit.transform, false);
            face.AddComponent<CharacterFace>().eyes = face.AddComponent<CharacterEyes>();
            return fighter;
        }

        /// <summary>
        /// Clicks a world position. Camera.main turns it into a screen point for the mouse, three
        /// runs pass before Confirm is pressed, and two more pass after it. It needs an enabled
        /// MainCamera-tagged camera, which Overworld makes or the battle tests add themselves.
        /// </summary>
        protected static void Click(Vector3 world)
        {
            Mouse.Position = Camera.main.WorldToScreenPoint(world);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }
    }
}
