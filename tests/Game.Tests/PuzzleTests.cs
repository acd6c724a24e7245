/*
 * Plays the tavern's puzzles end to end through the cursor. Each test builds its puzzle's objects
 * in an empty scene, moves the mouse onto world points and presses "Confirm", then checks sprites,
 * active states, progress flags and scene changes. The constructor resets the shared static game
 * state and sets up the camera and cursor that every click goes through. Build, MakeCharacter and
 * Projector keep new objects inactive while their fields are set and activate them only
 * afterwards, so their components start with those fields in place. Click turns a world point into
 * a screen point with the same camera, so every position in the tests is in world units.
 */
using System.Collections.Generic;
using System.Reflection;
using SaveLoad;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tavern's puzzles, driven by the cursor's clicks, "Confirm" and "EnterDoor".</summary>
    public class PuzzleTests : StandInTest
    {
        /// <summary>
        /// Main camera at z = -10, looking at the z = 0 plane where the puzzle objects sit; Click
        /// converts world points to mouse positions through it.
        /// </summary>
        private Camera camera;

        /// <summary>
        /// Runs before each test, so the static save file, pause state and queued flashback state
        /// left by an earlier test are cleared before any puzzle object starts.
        /// </summary>
        public PuzzleTests()
        {
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            FlashbackManager.queuedScene = null;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.startingFlashback = false;
            Player.OpenScene("scene1");
            camera = new GameObject("Main Camera").AddComponent<Camera>();
            // The MainCamera tag makes this the camera that Camera.main returns.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            Mouse.Position = new Vector3(0f, 0f, 0f);
        }

        /// <summary>Adds a component to an inactive object, sets its serialized fields, then wakes it as a scene load would.</summary>
        private static T Build<T>(string name, Vector2 at, params object[] fields) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            T component = go.AddComponent<T>();
            // Reads the fields as name/value pairs: index 0 names a field, index 1 is its value,
            // and so on; an odd count throws at fields[i + 1]. For example,
            // Build<CabinPoweredNode>(..., "slot", s, "previousNodes", list) makes two Set calls.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Gives an object a 1 x 1 collider centred on it, which is the area a Click on its
        /// position hits. The collider is returned so callers can resize it or check it.
        /// </summary>
        private static BoxCollider2D Box(GameObject go)
        {
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 1f);
            return box;
        }

        /// <summary>Moves the mouse onto a world point and clicks there with "Confirm" (press, then release).</summary>
        private void Click(Vector2 world)
        {
            // The screen position comes from the test camera, so the cursor's own world conversion
            // lands back on the requested point.
            Mouse.Position = camera.WorldToScreenPoint(world);
            // Running before the press lets the cursor spend several updates at the new position
            // before "Confirm" goes down. The runs after it give the click's handling time to
            // finish before the caller asserts.
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        /// <summary>The selected character, standing at a point, with the character selector that names it.</summary>
        private static Character MakeCharacter(Character.Type type, Vector2 at)
        {
            // The character's object stays inactive until its collider, body, animation controller
            // and selector all exist, so it starts with them already wired up.
            GameObject go = new GameObject(type.ToString());
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            Character character = go.AddComponent<Character>();
            character.type = type;
            GameObject body = new GameObject(type + "Body");
            body.transform.SetParent(go.transform);
            character.animationController = body.AddComponent<CharacterAnimationController>();
            // Movement is handed the same animation controller that the character holds.
            character.Movement.animController = character.animationController;
            // The selector lists only this character. It is disabled after its list is set and
            // before its object is activated, so it holds the list without running its update
            // logic.
            GameObject selectorObject = new GameObject("CharacterSelector");
            selectorObject.SetActive(false);
            CharacterSelector selector = selectorObject.AddComponent<CharacterSelector>();
            Set(selector, "characters", new List<Character> { character });
            selector.enabled = false;
            selectorObject.SetActive(true);
            go.SetActive(true);
            return character;
        }

        /// <summary>What a flashback's start needs: screen effects on the camera (its follow held off), the portraits and the flashback manager.</summary>
        private void FlashbackServices()
        {
            // The cabin and glass tests later wait on SceneLoader.CurrentScene, which is read only
            // after this setup.
            SceneLoader.Initialize();
            LinearLerpAlpha fade = Build<LinearLerpAlpha>("FadeScreen", Vector2.zero);
            // The fade screen starts fully transparent (alpha 0), so no fade is showing at the
            // start.
            fade.gameObject.AddComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
            // Added but disabled. ScreenEffects goes onto the same camera right after it, with the
            // fade screen as its field.
            camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>().enabled = false;
            Set(camera.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", fade);
            camera.gameObject.AddComponent<TavernCameraController>().enabled = false;
            Build<CharacterSelectionPortraits>("Portraits", Vector2.zero);
            Build<FlashbackManager>("FlashbackManager", Vector2.zero);
        }

        /// <summary>
        /// Matches by the suffix of the clip name, so id "Door" matches a clip named "Tavern_Door".
        /// Sources that have no clip or aren't playing are skipped, and the result is false when no
        /// source matches.
        /// </summary>
        private static bool SoundPlaying(string id)
        {
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
            {
                if (source.isPlaying && source.clip != null && source.clip.name.EndsWith(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A slot with an object already set down on it.</summary>
        private static ObjectSlot FilledSlot(string name)
        {
            // The slot sits at (0, -30), well away from every point the tests click.
            ObjectSlot slot = Build<ObjectSlot>(name, new Vector2(0f, -30f));
            // The object on the slot is created inactive and isn't activated here, so it exists
            // only as the slot's currentObject; the holo-wall test activates it itself.
            GameObject battery = new GameObject(name + "Battery");
            battery.SetActive(false);
            slot.currentObject = battery.AddComponent<GrabbableObject>();
            return slot;
        }

        private static SpriteRenderer Sprite(string name)
        {
            return new GameObject(name).AddComponent<SpriteRenderer>();
        }

        [Fact]
        public void KeypadRefusesAWrongCodeAndOpensTheDoorOnItsCode()
        {
            // The fighter stands at x = -50, away from the door, keypad and crank, so no click
            // lands on it.
            MakeCharacter(Character.Type.Fighter, new Vector2(-50f, 0f));
            // The door is locked and activated before the keypad, whose doorToUnlock field points
            // at it.
            GameObject doorObject = new GameObject("GuestRoom4Door");
            doorObject.SetActive(false);
            doorObject.AddComponent<BoxCollider2D>();
            DoorVolume door = doorObject.AddComponent<DoorVolume>();
            door.locked = true;
            doorObject.transform.position = new Vector3(50f, 0f, 0f);
            doorObject.SetActive(true);

            GameObject keypad = new GameObject("Keypad");
            keypad.SetActive(false);
            ElectronicLock electronicLock = keypad.AddComponent<ElectronicLock>();
            Transform bars = new GameObject("Bars").transform;
            // The bars start half a unit to the left; the final assert expects them back at x = 0
            // once the right code opens the door.
            bars.localPosition = new Vector3(-0.5f, 0f, 0f);
            TextMeshPro text = new GameObject("Text").AddComponent<TextMeshPro>();
            SpriteRenderer screen = Sprite("Screen");
            List<BoxCollider2D> buttons = new List<BoxCollider2D>();
            // Ten buttons, where index i sits at x = -7.2 + 1.6 i, y = -2. So button 0 is at -7.2,
            // button 2 at -4.0 and button 9 at 7.2. Each 1 x 1 box is narrower than the 1.6
            // spacing, so a click hits only one button; the tests click buttons[digit] to enter a
            // digit.
            for (int i = 0; i < 10; i++)
            {
                GameObject button = new GameObject("Button" + i);
                button.SetActive(false);
                button.transform.position = new Vector3(-7.2f + 1.6f * i, -2f, 0f);
                buttons.Add(Box(button));
                LockButtonInteractable lockButton = button.AddComponent<LockButtonInteractable>();
                Set(lockButton, "electronicLock", electronicLock);
                Set(lockButton, "buttonIndex", i);
                button.SetActive(true);
            }
            Set(electronicLock, "screen", screen);
            Set(electronicLock, "screenOn", Color.green);
            Set(electronicLock, "screenIncorrect", Color.red);
            Set(electronicLock, "buttons", buttons);
            Set(electronicLock, "text", text);
            Set(electronicLock, "doorToUnlock", door);
            Set(electronicLock, "lockBars", bars);
            // The keypad is activated only after all its fields are set, the same order Build
            // uses.
            keypad.SetActive(true);

            // The crank at (0, 3) lists the keypad object as the thing it powers; its 1 x 1 box is
            // the target of the first Click.
            GameObject crank = new GameObject("_Generator");
            crank.SetActive(false);
            crank.transform.position = new Vector3(0f, 3f, 0f);
            Box(crank);
            PowerGeneratorInteractable generator = crank.AddComponent<PowerGeneratorInteractable>();
            Set(generator, "poweredObjects", new List<GameObject> { keypad });
            Set(generator, "requiredFlag", GameData.MainProgressFlag.None);
            Set(generator, "powerLight", Sprite("PowerLight"));
            Set(generator, "primingAnimation", crank.AddComponent<Animation>());
            crank.SetActive(true);
            Player.Run(2);
            // Before the crank is used, the keypad's button colliders are expected to be disabled,
            // so digit clicks would reach nothing.
            Assert.False(buttons[2].enabled);

            Click(new Vector2(0f, 3f));
            Player.Run(120);
            // After the crank, the test expects both the keypad's PoweredOn state and the
            // GuestRoom4Unlocked progress flag, before any digit is entered.
            Assert.True(electronicLock.PoweredOn);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.GuestRoom4Unlocked));

            // A wrong four-digit entry: after 150 runs the display is expected to be cleared to an
            // empty string, with the door still locked.
            foreach (int digit in new[] { 1, 1, 1, 1 })
            {
                Click(buttons[digit].transform.position);
            }
            Player.Run(150);
            Assert.Equal(string.Empty, text.text);
            Assert.True(door.locked);

            // The accepted entry: the display is expected to keep "2634", the door to unlock and
            // the bars to reach x = 0.
            foreach (int digit in new[] { 2, 6, 3, 4 })
            {
                Click(buttons[digit].transform.position);
            }
            Player.Run(60);

            Assert.Equal("2634", text.text);
            Assert.False(door.locked);
            Assert.Equal(0f, bars.localPosition.x);
            // No error may have been logged at any point during the run.
            Assert.Empty(Player.Errors);
        }
    
        [Fact]
        public void CabinSwitchPowersTheNodesOpensTheFireplaceAndTheElevatorStartsTheFlashback()
        {
            // The services come first, because the flashback the elevator starts needs them to
            // exist when it runs.
            FlashbackServices();
            // The protagonist stands at (5, 0), inside the elevator trigger that is built below at
            // the same spot.
            Character protagonist = MakeCharacter(Character.Type.FirstPersonProtagonist, new Vector2(5f, 0f));
            Player.Run(70);
            // The power chain: switchNode feeds computerNode through its connector, computerNode
            // feeds fireplaceNode, and the multi-connector is attached to fireplaceNode. Both
            // downstream nodes have filled slots.
            CabinPoweredNode switchNode = Build<CabinPoweredNode>("SwitchNode", Vector2.zero);
            // One lit sprite is shared by both lights, so Assert.Same can check that each light
            // switched to it.
            Sprite lit = new Sprite();
            SpriteRenderer computerLight = Sprite("ComputerConnector");
            CabinPoweredConnector computerConnector = Build<CabinPoweredConnector>("ComputerConnector", Vector2.zero,
                "powerLight", computerLight, "litSprite", lit, "unlitSprite", new Sprite());
            CabinPoweredNode computerNode = Build<CabinPoweredNode>("ComputerNode", Vector2.zero, "slot", FilledSlot("ComputerSlot"),
                "previousNodes", new List<CabinPoweredNode> { switchNode }, "connectors", new List<CabinPoweredConnector> { computerConnector });
            CabinPoweredNode fireplaceNode = Build<CabinPoweredNode>("FireplaceNode", Vector2.zero, "slot", FilledSlot("FireplaceSlot"),
                "previousNodes", new List<CabinPoweredNode> { computerNode });
            SpriteRenderer multiLight = Sprite("MultiConnector");
            Build<CabinMultiConnector>("MultiConnector", Vector2.zero, "powerLight", multiLight, "litSprite", lit, "unlitSprite", new Sprite(),
                "connectedNodes", new List<CabinPoweredNode> { fireplaceNode });
            Animation gate = new GameObject("FireplaceGate").AddComponent<Animation>();
            gate.clip = new AnimationClip { name = "cabin_fireplace_open" };
            GameObject screenPC = new GameObject("ScreenPC");
            GameObject lampOn = new GameObject("LampOn");
            GameObject lampOff = new GameObject("LampOff");
            // ScreenPC and LampOn start inactive and LampOff starts active; after the switch, the
            // test expects the reverse.
            screenPC.SetActive(false);
            lampOn.SetActive(false);
            Build<Cabin>("Cabin", Vector2.zero, "fireplaceNode", fireplaceNode, "fireplaceGateAnim", gate, "computerNode", computerNode,
                "screenPC", screenPC, "lampOn", lampOn, "lampOff", lampOff);

            GameObject elevatorObject = new GameObject("SecretElevator");
            elevatorObject.SetActive(false);
            elevatorObject.transform.position = new Vector3(5f, 0f, 0f);
            elevatorObject.AddComponent<BoxCollider2D>().isTrigger = true;
            elevatorObject.AddComponent<Animation>().clip = new AnimationClip { name = "cabin_elevator" };
            Transform platform = new GameObject("Platform").transform;
            CabinSecretElevator elevator = elevatorObject.AddComponent<CabinSecretElevator>();
            Set(elevator, "computerNode", computerNode);
            Set(elevator, "platform", platform);
            Set(elevator, "pcAudio", new GameObject("PCAudio").AddComponent<AudioSource>());
            elevatorObject.SetActive(true);

            // The switch is built at (0, 3). Its 1 x 1 box is added afterwards, found by name, and
            // is where the click lands.
            Build<CabinSwitchInteractable>("CabinSwitch", new Vector2(0f, 3f), "node", switchNode, "switchSprite", Sprite("Switch"),
                "onSwitch", new Sprite(), "offSwitch", new Sprite());
            Box(GameObject.Find("CabinSwitch"));
            Player.Run(3);
            // Before the click, the PC screen is off and nothing downstream is powered.
            Assert.False(screenPC.activeSelf);
            Assert.False(computerNode.Powered);

            // One click is expected to light the whole chain within two runs. That covers both
            // nodes, both light sprites, the switch's saved environment state, the lamps, the
            // fireplace flag and gate animation, and the protagonist parented to the elevator
            // platform.
            Click(new Vector2(0f, 3f));
            Player.Run(2);

            Assert.True(computerNode.Powered);
            Assert.True(fireplaceNode.Powered);
            Assert.True(GameData.GetEnvironmentState("CabinSwitch").boolVal);
            Assert.Same(lit, computerLight.sprite);
            Assert.Same(lit, multiLight.sprite);
            Assert.True(screenPC.activeSelf && lampOn.activeSelf && !lampOff.activeSelf);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.FireplaceUnlocked));
            Assert.True(gate.isPlaying);
            Assert.Same(platform, protagonist.transform.parent);

            // The flashback is then expected to reach the flashback_text scene within 1200 runs,
            // with the protagonist's first flashback scene queued and its started flag set.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));
            Assert.Equal("flashback_firstpersonprotagonist_1", FlashbackManager.queuedScene);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.FPPFlashbackStarted));
            Assert.Empty(Player.Errors);
        }
    
        [Fact]
        public void KitchenTilesClickedInOrderUnlockTheControlRoomAndAnOutOfOrderTileResetsThem()
        {
            // The spacemarine stands at x = -50, out of the way of the tiles.
            MakeCharacter(Character.Type.Spacemarine, new Vector2(-50f, 0f));
            GameData.SetFlagValue(GameData.MainProgressFlag.HologramsEnabled);
            GameObject kitchenObject = new GameObject("Kitchen");
            kitchenObject.SetActive(false);
            Sprite tile = new Sprite();
            Sprite pressed = new Sprite();
            List<SendMessageUpInteractable> tiles = new List<SendMessageUpInteractable>();
            // Three tiles under the kitchen object at x = -3, 0 and 3, y = 2. Each starts with the
            // plain tile sprite and gets a 1 x 1 box and a SendMessageUpInteractable; the test
            // expects the Kitchen on the parent to react to clicks on them.
            for (int i = 0; i < 3; i++)
            {
                GameObject tileObject = new GameObject("Tile" + i);
                tileObject.transform.SetParent(kitchenObject.transform);
                tileObject.transform.position = new Vector3(-3f + 3f * i, 2f, 0f);
                tileObject.AddComponent<SpriteRenderer>().sprite = tile;
                Box(tileObject);
                tiles.Add(tileObject.AddComponent<SendMessageUpInteractable>());
            }
            GameObject secretDoor = new GameObject("SecretDoor");
            secretDoor.SetActive(false);
            GameObject blocker = new GameObject("MovementBlocker");
            Kitchen kitchen = kitchenObject.AddComponent<Kitchen>();
            Set(kitchen, "tileButtons", tiles);
            Set(kitchen, "tileSprite", tile);
            Set(kitchen, "pressedTileSprite", pressed);
            Set(kitchen, "secretDoor", secretDoor);
            Set(kitchen, "movementBlocker", blocker);
            kitchenObject.SetActive(true);
            Player.Run(2);

            // Tile 0 first shows the pressed sprite. Clicking tile 2 next is out of order and is
            // expected to put tile 0 back to the plain sprite.
            Click(tiles[0].transform.position);
            Assert.Same(pressed, tiles[0].GetComponent<SpriteRenderer>().sprite);
            Click(tiles[2].transform.position);
            Assert.Same(tile, tiles[0].GetComponent<SpriteRenderer>().sprite);

            // Then tiles 0, 1 and 2 in order set ControlRoomUnlocked at once. The secret door and
            // the movement blocker are checked only after 130 more runs.
            foreach (SendMessageUpInteractable t in tiles)
            {
                Click(t.transform.position);
            }
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.ControlRoomUnlocked));
            Player.Run(130);

            Assert.True(secretDoor.activeSelf);
            Assert.False(blocker.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void FourthHammerHitBreaksVallamirsGlassAndRollsHisCredits()
        {
            // The flashback services and a dialogue handler exist before Vallamir's glass is
            // built, because its last hit ends in a change to the credits scene.
            FlashbackServices();
            Build<DialogueHandler>("DialogueHandler", Vector2.zero);
            Character barkeep = MakeCharacter(Character.Type.Fighter, new Vector2(-50f, 0f));
            GameObject hammerObject = new GameObject("Hammer");
            hammerObject.SetActive(false);
            // The same GrabbableObject is both the fighter's held object and the glass's hammer
            // field, so every click on the glass is made with that hammer held.
            barkeep.heldObject = hammerObject.AddComponent<GrabbableObject>();
            List<GameObject> cracks = new List<GameObject>();
            for (int i = 0; i < 3; i++)
            {
                cracks.Add(new GameObject("Crack" + i));
                cracks[i].SetActive(false);
            }
            GameObject tentacle = new GameObject("Tentacle");
            tentacle.SetActive(false);
            SpriteRenderer glass = Sprite("Glass");
            // Vallamir's collider and speaker sit at (0, -30), away from the glass at (0, 2), so
            // the clicks hit only the glass.
            BoxCollider2D vallamirCollider = Box(new GameObject("VallamirCollider"));
            vallamirCollider.transform.position = new Vector3(0f, -30f, 0f);
            DialogueSpeaker vallamir = Build<DialogueSpeaker>("Vallamir", new Vector2(0f, -30f));
            new GameObject("VallamirBody").AddComponent<Animator>().transform.SetParent(vallamir.transform);
            VallamirGlassInteractable glassCase = Build<VallamirGlassInteractable>("VallamirGlass", new Vector2(0f, 2f),
                "hammer", barkeep.heldObject, "glass", new List<SpriteRenderer> { glass }, "cracks", cracks,
                "tentacles", new List<GameObject> { tentacle }, "doorCollider", Box(new GameObject("GlassDoor")),
                "vallamirCollider", vallamirCollider, "vallamirDialogue", vallamir);
            // The glass's box is widened to 2 x 2, centred on (0, 2), where every Click lands.
            Box(glassCase.gameObject).size = new Vector2(2f, 2f);
            Player.Run(2);

            // Hits 1 to 3 each show the next crack (the first hit shows cracks[0], and so on)
            // while the glass stays visible.
            for (int hit = 0; hit < 3; hit++)
            {
                Click(new Vector2(0f, 2f));
                Player.Run(40);
                Assert.True(cracks[hit].activeSelf);
            }
            Assert.True(glass.enabled);

            // The fourth hit is expected to hide the glass, turn off Vallamir's collider and hide
            // the cracks. The credits scene and the tentacle follow within 900 runs.
            Click(new Vector2(0f, 2f));
            Player.Run(2);
            Assert.False(glass.enabled);
            Assert.False(vallamirCollider.enabled);
            Assert.False(cracks[0].activeSelf);

            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "credits_vallamir", 900));
            Assert.True(tentacle.activeSelf);
            Assert.Empty(Player.Errors);
        }
    
        /// <summary>A puzzle projector with its animated sprite and one dependant hologram.</summary>
        private static PuzzleHoloProjector Projector(string name, Vector2 at, ObjectSlot slot, SpriteRenderer hologram)
        {
            // Activated last, once the animated sprite child, stacking slot and dependant hologram
            // are in place. A null slot, as projector B in the holo test has, leaves nothing
            // stacked on it.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            Box(go);
            new GameObject(name + "Sprite").AddComponent<AnimatingSprite>().transform.SetParent(go.transform);
            PuzzleHoloProjector projector = go.AddComponent<PuzzleHoloProjector>();
            projector.stackingSlot = slot;
            Set(projector, "dependantHolograms", new List<SpriteRenderer> { hologram });
            go.SetActive(true);
            return projector;
        }

        [Fact]
        public void HoloWallDropsOnlyWhileEveryProjectorIsCovered()
        {
            MakeCharacter(Character.Type.Survivor, new Vector2(-50f, 0f));
            GameData.SetFlagValue(GameData.MainProgressFlag.HologramsEnabled);
            // The slot's object becomes the crate: it is moved onto projector A at (3, 0), given a
            // 2 x 2 box and activated, so A starts covered.
            ObjectSlot slot = FilledSlot("ProjectorSlot");
            GameObject crate = slot.currentObject.gameObject;
            crate.transform.position = new Vector3(3f, 0f, 0f);
            crate.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            crate.SetActive(true);
            SpriteRenderer covered = Sprite("CoveredHologram");
            SpriteRenderer hovered = Sprite("HoveredHologram");
            PuzzleHoloProjector underCrate = Projector("ProjectorA", new Vector2(3f, 0f), slot, covered);
            // Projector B at (-3, 0) has no slot, so only the cursor hovering over it can cover
            // it.
            PuzzleHoloProjector underCursor = Projector("ProjectorB", new Vector2(-3f, 0f), null, hovered);
            GameObject wall = new GameObject("HoloWall");
            SpriteRenderer wallSprite = wall.AddComponent<SpriteRenderer>();
            GameObject passage = new GameObject("Passage");
            passage.SetActive(false);
            Build<HologramPuzzle>("HologramPuzzle", Vector2.zero, "holoWall", wall, "enableOnComplete", passage,
                "projectors", new List<PuzzleHoloProjector> { underCrate, underCursor });
            // With only A covered, the wall stays shown and the passage stays closed.
            Player.Run(3);
            Assert.True(underCrate.Blocked);
            Assert.False(underCursor.Blocked);
            Assert.True(wallSprite.enabled);
            Assert.False(passage.activeSelf);

            // Hovering over B at (-3, 0) covers it too: B's hologram hides, the wall hides and the
            // passage opens.
            Mouse.Position = camera.WorldToScreenPoint(new Vector3(-3f, 0f, 0f));
            Player.Run(20);
            Assert.True(underCursor.Blocked);
            Assert.False(hovered.enabled);
            Assert.False(wallSprite.enabled);
            Assert.True(passage.activeSelf);

            // Moving to (0, 4), over neither projector, uncovers B and undoes all three changes,
            // so the wall stays down only while every projector is covered.
            Mouse.Position = camera.WorldToScreenPoint(new Vector3(0f, 4f, 0f));
            Player.Run(20);
            Assert.True(hovered.enabled);
            Assert.True(wallSprite.enabled);
            Assert.False(passage.activeSelf);
            Assert.Empty(Player.Errors);
        }
    }
}
