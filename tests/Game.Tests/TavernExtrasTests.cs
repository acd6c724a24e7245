/*
 * Builds tavern props from bare GameObjects and drives them with simulated mouse and button input.
 * It then checks object state, names, sprites, sounds, flags and scene changes. The constructor
 * resets save, pause and flashback statics and opens scene1 with a tagged main camera and a
 * cursor, so each test starts from the same point. Build and Clickable create objects inactive so
 * that fields can be set before activation wakes the components. Click turns a world point into a
 * screen point through the camera, then presses Confirm. The lamp test reopens scene1 and builds
 * its props again to check the state that survives the reload.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tavern's extras: the oven's pie, the conditional objects, the cabin computer's sounds.</summary>
    public class TavernExtrasTests : StandInTest
    {
        /// <summary>
        /// Click uses this camera to turn world points into mouse positions.
        /// </summary>
        private readonly Camera camera;

        public TavernExtrasTests()
        {
            // Static state carries over between tests, so save data and the flashback flags are
            // reset before the scene opens.
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            FlashbackManager.queuedScene = null;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.startingFlashback = false;
            Player.OpenScene("scene1");
            camera = Build<Camera>("Main Camera", Vector2.zero);
            // Tagged MainCamera so code that looks up the main camera finds this one.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
        }

        /// <summary>Adds a component to an inactive object, sets its serialized fields, then wakes it as a scene load would.</summary>
        private static T Build<T>(string name, Vector2 at, params object[] fields) where T : Component
        {
            // Kept inactive until every field is set, because Unity delays Awake and OnEnable of a
            // component added to an inactive object until it is activated.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            T component = go.AddComponent<T>();
            // fields holds name and value pairs, so it must have an even length: for example
            // ("powerLight", renderer) sets powerLight.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Left inactive on return so the caller can add its interactable components before
        /// activating it; the 1 by 1 box centred on at is what clicks hit.
        /// </summary>
        private static GameObject Clickable(string name, Vector2 at)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            go.AddComponent<SpriteRenderer>();
            return go;
        }

        private void Click(Vector2 world)
        {
            // A few steps run before Confirm so the hover over the point registers; two more run
            // afterwards to let the press take effect.
            Mouse.Position = camera.WorldToScreenPoint(world);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        [Fact]
        public void CrankedOvenBakesTheUncookedPieThenBurnsIt()
        {
            // Marks the game as started before the props are built.
            GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted);
            // The powered object and the slot sit at (0, -30), away from both click points.
            PoweredObject power = Build<PoweredObject>("OvenPower", new Vector2(0f, -30f), "powerLight", new GameObject("OvenLight").AddComponent<SpriteRenderer>());
            GameObject crank = Clickable("_OvenGenerator", new Vector2(-3f, 2f));
            // The crank lists the oven's PoweredObject, so cranking it is the only thing here that
            // turns the oven's power on.
            Set(crank.AddComponent<PowerGeneratorInteractable>(), "poweredObjects", new List<GameObject> { power.gameObject });
            Set(crank.GetComponent<PowerGeneratorInteractable>(), "powerLight", crank.GetComponent<SpriteRenderer>());
            Set(crank.GetComponent<PowerGeneratorInteractable>(), "primingAnimation", crank.AddComponent<Animation>());
            crank.SetActive(true);

            ObjectSlot slot = Build<ObjectSlot>("OvenSlot", new Vector2(0f, -30f));
            GameObject pie = new GameObject("UncookedPie");
            pie.SetActive(false);
            slot.currentObject = pie.AddComponent<GrabbableObject>();
            Set(slot.currentObject, "sprite", pie.AddComponent<SpriteRenderer>());
            pie.SetActive(true);

            GameObject ovenObject = new GameObject("Oven");
            ovenObject.SetActive(false);
            ovenObject.AddComponent<AudioSource>();
            GameObject button = Clickable("BakeButton", new Vector2(3f, 2f));
            button.AddComponent<AnimatingSprite>();
            // The bake button sends its messages to the oven's GameObject, where the TavernOven
            // component is added below.
            Set(button.AddComponent<GenericButtonInteractable>(), "messageReceiver", ovenObject);
            button.SetActive(true);
            Sprite cooked = new Sprite();
            Sprite burnt = new Sprite();
            // Added while ovenObject is inactive, so all the references below are in place before
            // the oven wakes.
            TavernOven oven = ovenObject.AddComponent<TavernOven>();
            Set(oven, "bakeButton", button.GetComponent<GenericButtonInteractable>());
            Set(oven, "pieSlot", slot);
            Set(oven, "anim", ovenObject.AddComponent<Animator>());
            Set(oven, "doorAnim", ovenObject.AddComponent<Animation>());
            Set(oven, "cookedPieSprite", cooked);
            Set(oven, "burntPieSprite", burnt);
            Set(oven, "powerSource", power);
            ovenObject.SetActive(true);
            Player.Run(2);

            // Pressing bake without power must leave the pie unchanged, so its name is still
            // UncookedPie.
            Click(new Vector2(3f, 2f));
            Player.Run(150);
            Assert.Equal("UncookedPie", pie.name);

            // The crank at (-3, 2) gets 90 steps to finish powering up before PoweredOn is
            // checked.
            Click(new Vector2(-3f, 2f));
            Player.Run(90);
            Assert.True(power.PoweredOn);
            Click(new Vector2(3f, 2f));
            Player.Run(150);
            // A powered bake renames the pie and swaps in the exact cooked sprite instance;
            // Assert.Same checks it is the same object.
            Assert.Equal("CookedPie", pie.name);
            Assert.Same(cooked, pie.GetComponent<SpriteRenderer>().sprite);

            // A second bake on the cooked pie burns it, with the burnt name and sprite.
            Click(new Vector2(3f, 2f));
            Player.Run(150);
            Assert.Equal("BurntPie", pie.name);
            Assert.Same(burnt, pie.GetComponent<SpriteRenderer>().sprite);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void ConditionalHiddenObjectsShowOnAStartedGameAndFollowTheSelectedCharacter()
        {
            GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted);
            // Two walkable characters: the Sorceress at x 0 and the Fighter at x 5.
            List<Character> characters = WalkableTavern(camera.gameObject, null, (Character.Type.Sorceress, 0f), (Character.Type.Fighter, 5f));
            GameObject hidden = new GameObject("Hidden");
            hidden.SetActive(false);
            // No character restriction, so this object only needs the started game to show.
            Build<ConditionalHiddenObject>("Conditional", Vector2.zero, "hiddenObject", hidden);
            GameObject sorceressOnly = new GameObject("SorceressOnly");
            // Limited to the Sorceress, with characterProgressMax set to 1.
            Build<ConditionalHiddenObject>("ForSorceress", Vector2.zero, "hiddenObject", sorceressOnly, "characterRestriction", Character.Type.Sorceress, "characterProgressMax", 1);
            Player.Run(2);

            Assert.True(hidden.activeSelf);
            Assert.True(sorceressOnly.activeSelf);
            // No frames run between selecting and asserting, so the show and hide must happen
            // inside SelectCharacter.
            CharacterSelector.instance.SelectCharacter(characters[1]);
            Assert.False(sorceressOnly.activeSelf);
            CharacterSelector.instance.SelectCharacter(characters[0]);
            Assert.True(sorceressOnly.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void CharacterBehindTheSelectedOneShrinksAndGrowsBackWhenOneElsewhereIsSelected()
        {
            // The Sorceress and Fighter are 0.5 apart so they overlap; the Platformer at x 10 is
            // clear of both.
            List<Character> characters = WalkableTavern(camera.gameObject, null, (Character.Type.Sorceress, 0f), (Character.Type.Fighter, 0.5f), (Character.Type.Platformer, 10f));
            foreach (Character character in characters)
            {
                // Trigger colliders report the overlap without pushing the characters apart.
                character.GetComponent<BoxCollider2D>().isTrigger = true;
            }
            // The Fighter, second in the list, is the one expected to shrink behind the selected
            // character.
            CharacterOverlapEffect behind = characters[1].GetComponent<CharacterOverlapEffect>();
            Player.Run(3);
            Assert.True(behind.IsScaledDown);

            // Selecting the far Platformer takes the selection away from the overlapping pair, so
            // the Fighter grows back.
            CharacterSelector.instance.SelectCharacter(characters[2]);
            Player.Run(2);
            Assert.False(behind.IsScaledDown);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void CabinComputerPlaysItsSwitchSoundWhenPoweredOff()
        {
            CabinPoweredNode computer = Build<CabinPoweredNode>("ComputerNode", Vector2.zero);
            GameObject screenPC = new GameObject("ScreenPC");
            // The cabin gets a separate fireplace node, the computer node, the PC screen and both
            // lamp states.
            Build<Cabin>("Cabin", Vector2.zero, "fireplaceNode", Build<CabinPoweredNode>("FireplaceNode", Vector2.zero), "computerNode", computer,
                "screenPC", screenPC, "lampOn", new GameObject("LampOn"), "lampOff", new GameObject("LampOff"));
            // The computer is powered for 90 steps before it is switched off, so the check covers
            // a real on-to-off switch.
            computer.Powered = true;
            Player.Run(90);
            computer.Powered = false;
            Player.Run(2);

            Assert.False(screenPC.activeSelf);
            // Passes if any playing AudioSource has a clip whose name ends with the switch sound's
            // name.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name.EndsWith("Breaker_Flip 2"));
        }

        [Fact]
        public void FillingTheCauldronLetsTheSorceressLieOnTheLabBenchAndStartsHerFlashback()
        {
            GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted);
            // Only the Sorceress is in the tavern.
            Character sorceress = WalkableTavern(camera.gameObject, null, (Character.Type.Sorceress, 0f))[0];

            GameObject cauldronObject = new GameObject("LabCauldron");
            cauldronObject.SetActive(false);
            cauldronObject.AddComponent<AudioSource>();
            GameObject riserObject = Child(cauldronObject, "Riser");
            riserObject.SetActive(false);
            GameObject shape = Child(riserObject, "Shape");
            shape.AddComponent<SpriteRenderer>();
            GameObject fill = Child(riserObject, "Fill");
            fill.AddComponent<SpriteRenderer>();
            ShapeRiser riser = riserObject.AddComponent<ShapeRiser>();
            Set(riser, "shape", shape.transform);
            Set(riser, "fill", fill.transform);
            // Four tiers, i from 0 to 3: shape heights 0, 0.1, 0.2, 0.3 and fill scales 0, 1, 2,
            // 3.
            var tiers = new List<ShapeRiser.Tier>();
            for (int i = 0; i < 4; i++)
            {
                tiers.Add(new ShapeRiser.Tier { shapeHeight = 0.1f * i, fillScale = i });
            }
            Set(riser, "tiers", tiers);
            riserObject.SetActive(true);
            // The power button sends OnPowerButton to the cauldron when the button comes back up.
            GameObject power = Clickable("PowerButton", new Vector2(-3f, 5f));
            Set(power.AddComponent<SendMessageButton>(), "messageTarget", cauldronObject);
            Set(power.GetComponent<SendMessageButton>(), "buttonUpMessage", "OnPowerButton");
            power.SetActive(true);
            // The fill button sends one message on press and another on release, so holding
            // Confirm over it keeps filling.
            GameObject fillButton = Clickable("FillButton", new Vector2(3f, 5f));
            SendMessageButton fillSend = fillButton.AddComponent<SendMessageButton>();
            Set(fillSend, "messageTarget", cauldronObject);
            Set(fillSend, "buttonDownMessage", "OnFillButtonDown");
            Set(fillSend, "buttonUpMessage", "OnFillButtonUp");
            fillButton.SetActive(true);
            GameObject screen = Child(cauldronObject, "Screen");
            screen.AddComponent<SpriteRenderer>();
            // The pipe joint at (0, 8) is clicked between fills to change the pipe layout.
            GameObject pipeObject = Clickable("PipeJoint", new Vector2(0f, 8f));
            pipeObject.AddComponent<Animation>();
            PipeJointInteractable pipe = pipeObject.AddComponent<PipeJointInteractable>();
            Set(pipe, "rotator", Child(pipeObject, "Rotator").transform);
            pipeObject.SetActive(true);
            var configs = new List<LabCauldron.PipeConfig>();
            var vats = new List<Transform>();
            // One config and one vat per Reagent value; each config needs the same pipe at a
            // quadrant equal to the reagent's number, so reagent 2 needs quadrant 2.
            foreach (LabCauldron.Reagent reagent in Enum.GetValues(typeof(LabCauldron.Reagent)))
            {
                configs.Add(new LabCauldron.PipeConfig { reagent = reagent, configuration = new List<LabCauldron.PipeConfig.Config> { new LabCauldron.PipeConfig.Config { pipe = pipe, quadrant = (int)reagent } } });
                vats.Add(Child(cauldronObject, "Vat" + reagent).transform);
            }
            // Starts inactive; the test later checks it was switched on when the cauldron
            // finished.
            GameObject benchLight = new GameObject("BenchLight");
            benchLight.SetActive(false);
            LabCauldron cauldron = cauldronObject.AddComponent<LabCauldron>();
            Set(cauldron, "vatLiquids", vats);
            Set(cauldron, "correctConfigs", configs);
            Set(cauldron, "screen", screen);
            Set(cauldron, "screenText", Child(cauldronObject, "ScreenText").AddComponent<TMPro.TextMeshPro>());
            Set(cauldron, "liquidRiser", riser);
            Set(cauldron, "fillButton", fillSend);
            Set(cauldron, "anim", cauldronObject.AddComponent<Animator>());
            Set(cauldron, "secondaryAudio", Child(cauldronObject, "SecondaryAudio").AddComponent<AudioSource>());
            Set(cauldron, "benchLights", new List<GameObject> { benchLight });
            cauldronObject.SetActive(true);

            // The bench is a 3 by 4 trigger, and the sorceress starts inside it at x 0.
            GameObject benchObject = new GameObject("LabBench");
            benchObject.SetActive(false);
            BoxCollider2D trigger = benchObject.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(3f, 4f);
            trigger.isTrigger = true;
            benchObject.AddComponent<AudioSource>();
            SpriteRenderer helmet = new GameObject("Helmet").AddComponent<SpriteRenderer>();
            Child(helmet.gameObject, "cap").AddComponent<SpriteRenderer>();
            var smoke = new List<ParticleSystem>();
            for (int i = 0; i < 4; i++)
            {
                smoke.Add(Child(benchObject, "Smoke" + i).AddComponent<ParticleSystem>());
            }
            LabBenchVolume bench = benchObject.AddComponent<LabBenchVolume>();
            Set(bench, "cauldron", cauldron);
            Set(bench, "helmet", helmet);
            Set(bench, "marker", Child(benchObject, "Marker", 1f).transform);
            Set(bench, "fanJoint", benchObject.AddComponent<Animator>());
            Set(bench, "pipes", Child(benchObject, "Pipes").AddComponent<Animator>());
            Set(bench, "darkMask", Child(benchObject, "DarkMask"));
            Set(bench, "sparks", Child(benchObject, "Sparks").AddComponent<ParticleSystem>());
            Set(bench, "smokeParticles", smoke);
            Set(bench, "lightningAnim", benchObject.AddComponent<Animation>());
            Set(bench, "l1", Child(benchObject, "L1").AddComponent<SpriteRenderer>());
            Set(bench, "l2", Child(benchObject, "L2").AddComponent<SpriteRenderer>());
            Set(bench, "vallamir", new GameObject("Vallamir"));
            Set(bench, "lightSwitches", new List<LabLightInteractable>());
            benchObject.SetActive(true);
            Player.Run(30);

            // Before the cauldron is filled, pressing EnterDoor must leave the bench trigger
            // disabled.
            Buttons.Press("EnterDoor");
            Player.Run(5);
            Assert.False(trigger.enabled);

            Click(new Vector2(-3f, 5f));
            Assert.True(cauldron.poweredOn);
            // Hovers over the fill button so the holds below act on it.
            Mouse.Position = camera.WorldToScreenPoint(new Vector2(3f, 5f));
            Player.Run(3);
            // Fills three reagents in turn, clicking the pipe once before each one after the
            // first.
            for (int reagent = 0; reagent < 3; reagent++)
            {
                if (reagent > 0)
                {
                    Click(new Vector2(0f, 8f));
                    Player.Run(40);
                    Mouse.Position = camera.WorldToScreenPoint(new Vector2(3f, 5f));
                    Player.Run(3);
                }
                Buttons.Hold("Confirm");
                // A fill is done once currentReagent moves past this index, or the cauldron
                // reports completed; the wait is limited to 600 steps.
                Assert.True(Player.RunUntil(() => (int)cauldron.currentReagent > reagent || cauldron.completed, 600));
                Buttons.Release("Confirm");
                Player.Run(30);
            }
            Assert.True(cauldron.completed);
            Assert.True(benchLight.activeSelf);
            // The cauldron's environment state holds 3, one count per reagent filled.
            Assert.Equal(3, GameData.GetEnvironmentState("LabCauldron").intVal);

            Player.Run(5);
            // The finished cauldron turns the bench trigger back on, so EnterDoor now starts the
            // Sorceress flashback through flashback_text.
            Assert.True(trigger.enabled);
            Buttons.Press("EnterDoor");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 3000));
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted));
            Assert.StartsWith("flashback_sorceress", FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }

        /// <summary>The lamp puzzle's secret slot above two lamps: the left one to turn on, the right one to turn off.</summary>
        private static LampPuzzleSecretSlot MakeLampSlot(out GameObject door, out GameObject contents)
        {
            // Builds a clickable lamp with a given starting state and a Light child.
            TavernLampInteractable Lamp(string name, float x, bool on)
            {
                GameObject go = Clickable(name, new Vector2(x, 0f));
                TavernLampInteractable lamp = go.AddComponent<TavernLampInteractable>();
                lamp.on = on;
                Set(lamp, "lampLight", Child(go, "Light"));
                go.SetActive(true);
                return lamp;
            }
            // The left lamp starts off and the right one on; the slot wants left on and right off,
            // so each lamp needs one click.
            TavernLampInteractable left = Lamp("LampLeft", -3f, false);
            TavernLampInteractable right = Lamp("LampRight", 3f, true);
            // The slot at (0, 4) has Door and Contents children that the assertions watch.
            GameObject slot = Clickable("LampSecretSlot", new Vector2(0f, 4f));
            door = Child(slot, "Door");
            contents = Child(slot, "Contents");
            LampPuzzleSecretSlot secret = slot.AddComponent<LampPuzzleSecretSlot>();
            Set(secret, "door", door);
            Set(secret, "contents", contents);
            Set(secret, "anim", slot.AddComponent<Animation>());
            Set(secret, "onLamps", new List<TavernLampInteractable> { left });
            Set(secret, "offLamps", new List<TavernLampInteractable> { right });
            slot.SetActive(true);
            return secret;
        }

        [Fact]
        public void SwitchingTheLampsRightOpensTheSecretSlotWhichStaysOpenAfterAReload()
        {
            MakeLampSlot(out GameObject door, out GameObject contents);
            Player.Run(5);
            Assert.False(contents.activeSelf);

            // Switching only the left lamp leaves the slot shut.
            Click(new Vector2(-3f, 0f));
            Player.Run(5);
            Assert.False(contents.activeSelf);
            // Switching the right lamp too solves the puzzle: the contents and door show, and the
            // door-open clip plays.
            Click(new Vector2(3f, 0f));
            Player.Run(5);
            Assert.True(contents.activeSelf);
            Assert.True(door.activeSelf);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name.EndsWith("PieMachine_DoorOpen"));

            // Reopens scene1 and builds the same props again, to check what the opened slot keeps
            // after the scene reloads.
            Player.OpenScene("scene1");
            MakeLampSlot(out door, out contents);
            Player.Run(2);
            // After the reload the contents show at once, but the door stays hidden.
            Assert.True(contents.activeSelf);
            Assert.False(door.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void NewGameIntroHasTheBarkeepAnswerThePhoneThenHandsControlToThePlatformer()
        {
            // Set up first, so the two phone-call dialogue events below can be added to its list.
            EventManager.Initialize();
            GameObject wheelchair = new GameObject("Wheelchair");
            wheelchair.AddComponent<AudioSource>();
            Character barkeepCharacter = MakeCharacter(Character.Type.Other, true);
            barkeepCharacter.transform.position = new Vector3(0f, 2.25f, 0f);
            // Reuses a BarkeepNPC the character already has, or adds one.
            BarkeepNPC barkeep = barkeepCharacter.GetComponent<BarkeepNPC>() ?? barkeepCharacter.gameObject.AddComponent<BarkeepNPC>();
            Set(barkeep, "animController", barkeepCharacter.animationController);
            Set(barkeep, "wheelchairAudio", wheelchair.AddComponent<RoomAudioSource>());
            // The barkeep is passed into the tavern with the Platformer at x 6 and the Fighter at
            // x 10; characters[0] is the Platformer.
            List<Character> characters = WalkableTavern(camera.gameObject, new[] { barkeepCharacter }, (Character.Type.Platformer, 6f), (Character.Type.Fighter, 10f));
            Character platformer = characters[0];
            // Both ids get a dialogue event with the Barkeep as actor and one short line.
            foreach (string id in new[] { "BarkeepIntroPhonecall", "BarkeepIntroPhonecall2" })
            {
                DialogueEvent call = new DialogueEvent { id = id };
                call.conditions.actorIds.Add("Barkeep");
                call.mainLines.Add(new DialogueEvent.Line("Barkeep", "[w:0.5]"));
                EventManager.dialogueEvents.Add(call);
            }
            GameObject world = WorldManager.instance.gameObject;
            // Props are placed under the first child of the world object, used here as the floor.
            Transform floor = world.transform.GetChild(0);

            GameObject slotObject = Child(floor.gameObject, "PhoneSlot", -4f, 1f);
            slotObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            ObjectSlot phoneSlot = slotObject.AddComponent<ObjectSlot>();
            // The phone sits just above the slot at x -4, with its base point 0.2 below it.
            GameObject phoneObject = Child(floor.gameObject, "Telephone", -4f, 1.2f);
            phoneObject.SetActive(false);
            phoneObject.AddComponent<SpriteRenderer>();
            phoneObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            AudioSource ringing = phoneObject.AddComponent<AudioSource>();
            TelephoneGrabbable phone = phoneObject.AddComponent<TelephoneGrabbable>();
            phone.basePoint = Child(phoneObject, "Base", 0f, -0.2f).transform;
            Set(phone, "grabParticles", Child(phoneObject, "GrabParticles").AddComponent<ParticleSystem>());
            Set(phone, "onPickupDialogueId", "BarkeepIntroPhonecall");
            Set(phone, "anim", Child(phoneObject, "Shaker").AddComponent<Animator>());
            Set(phone, "ringingSource", ringing);
            phoneObject.SetActive(true);
            world.AddComponent<ItemManager>();
            GameObject receiver = Child(floor.gameObject, "PhoneReceiver", -4f, 1f);
            receiver.SetActive(false);
            receiver.AddComponent<BoxCollider2D>();
            GameObject gramophoneObject = Clickable("Gramophone", new Vector2(12f, 1f));
            gramophoneObject.AddComponent<Animator>().enabled = false;
            GameObject music = new GameObject("GramophoneMusic");
            music.AddComponent<AudioSource>();
            GramophoneInteractable gramophone = gramophoneObject.AddComponent<GramophoneInteractable>();
            Set(gramophone, "audioSource", music.AddComponent<RoomAudioSource>());
            gramophoneObject.SetActive(true);
            // The stop volume at x 15 must be destroyed once the intro ends.
            GameObject stopObject = Child(floor.gameObject, "StopMovement", 15f);
            stopObject.AddComponent<BoxCollider2D>().isTrigger = true;
            stopObject.AddComponent<StopMovementVolume>();
            Camera uiCamera = new GameObject("UICamera").AddComponent<Camera>();
            GameObject hint = new GameObject("MoveHint");

            // All of the sequencer's references are set before it wakes through Build.
            IntroSequencer intro = Build<IntroSequencer>("IntroSequencer", Vector2.zero, "barkeep", barkeep, "initialCharacter", platformer,
                "UICamera", uiCamera, "stopVolumes", new List<StopMovementVolume> { stopObject.GetComponent<StopMovementVolume>() },
                "phoneSlot", phoneSlot, "phoneAnim", phoneObject.AddComponent<Animator>(), "phoneAudio", ringing, "phoneReceiver", receiver,
                "gramophone", gramophone, "moveHint", hint.AddComponent<ControlsHint>());
            // After 90 steps the intro is running, the barkeep is the active character and the UI
            // camera size is 4.
            Player.Run(90);
            Assert.True(IntroSequencer.isIntro);
            Assert.Same(barkeepCharacter, CharacterSelector.instance.currentCharacter);
            Assert.Equal(4f, uiCamera.orthographicSize);

            // Walking left for 120 steps brings the barkeep from x 0 to the phone at x -4, so the
            // click can pick it up.
            Buttons.Hold("MoveLeft");
            Player.Run(120);
            Buttons.Release("MoveLeft");
            Assert.True(barkeepCharacter.transform.position.x < -0.5f);
            Click(phoneObject.transform.position);
            Assert.Same(phone, barkeepCharacter.heldObject);
            // Picking up the phone starts the call, and the intro ends by setting GameStarted.
            Assert.True(Player.RunUntil(() => GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted), 3000));
            Player.Run(5);

            Assert.False(IntroSequencer.isIntro);
            // After the intro the phone is back in its slot, control has moved to the Platformer
            // and the barkeep is no longer selectable.
            Assert.Same(phone, phoneSlot.currentObject);
            Assert.Same(platformer, CharacterSelector.instance.currentCharacter);
            Assert.DoesNotContain(CharacterSelector.instance.Characters, c => c != null && c.name == "Barkeep");
            Assert.NotNull(barkeep.GetComponent<NPCInteractable>());
            // Unity's overloaded == returns true for a destroyed object, so this checks that the
            // stop volume was removed.
            Assert.True(stopObject == null);
            Assert.Equal(5f, uiCamera.orthographicSize);
            Assert.Empty(Player.Errors);
        }
    }
}
