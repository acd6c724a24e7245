/*
 * Tests the spacemarine's special weapons (weapon swapping, sniper, power sword, frying pan, bomb)
 * and the scripted sequences of the compound raid, the generator, the bureau reveal and the bomb
 * run. A local BuildScene hides the base one and sets up the camera, cursor, crosshair, managers
 * and a radio handler with no transmissions. Factory helpers build guns, squads, guards, locks and
 * a generator the way the prefabs hold them, mostly inactive until fully wired. Sequencer returns
 * an inactive sequencer, so each test can add conditions and set fields before activating it.
 * Tests then aim the mouse through the main camera, press or hold buttons, step frames, and assert
 * on game data, music loops and object state.
 */
using System.Collections.Generic;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;
using Sequence = FlashbackSpacemarine.SpacemarineSequencer.Sequence;
using Result = FlashbackSpacemarine.SpacemarineSequencer.Result;

namespace Game.Tests
{
    /// <summary>The spacemarine's special weapons and the scene sequences from the compound raid to the bomb run.</summary>
    public class SpacemarineSequenceTests : SpacemarineTest
    {
        /// <summary>The camera (with its sniper masks), the game's cursor, the managers and the radio handler of a spacemarine scene.</summary>
        private static new void BuildScene(string scene)
        {
            // The scene is opened before anything is created, and every object below is then built
            // by hand.
            Player.OpenScene(scene);
            GameObject cam = new GameObject("Main Camera");
            // The MainCamera tag is what Camera.main looks for, and Aim depends on Camera.main to
            // turn world points into screen points.
            cam.tag = "MainCamera";
            // The camera sits at z -10, looking at the z 0 play plane.
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();
            GameObject fade = new GameObject("FadeScreen");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            // The fade screen is a child of the camera, and its LinearLerpAlpha is what
            // ScreenEffects uses as fadeScreen.
            Set(cam.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            SpacemarineCameraController controller = cam.AddComponent<SpacemarineCameraController>();
            Set(controller, "topSniperMask", Child(cam.transform, "TopMask").gameObject.AddComponent<LerpPosition>());
            Set(controller, "bottomSniperMask", Child(cam.transform, "BottomMask").gameObject.AddComponent<LerpPosition>());
            Set(controller, "sniperAudio", cam.AddComponent<AudioSource>());
            AddCursor();
            GameObject crosshair = new GameObject("Crosshair");
            crosshair.AddComponent<SpriteRenderer>();
            crosshair.AddComponent<LerpAlpha>();
            crosshair.AddComponent<LerpScale>();
            crosshair.AddComponent<CrosshairUI>();
            new GameObject("EnemyManager").AddComponent<EnemyManager>();
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject handler = new GameObject("DialogueHandler");
            // The radio handler gets an empty transmissions list while inactive, so scenes with
            // radio lines have no panels to show.
            handler.SetActive(false);
            SpacemarineDialogueHandler radio = handler.AddComponent<SpacemarineDialogueHandler>();
            radio.zoomDuringDialogue = false;
            radio.moveDuringDialogue = false;
            Set(radio, "transmissions", new List<RadioTransmission>());
            handler.SetActive(true);
        }

        /// <summary>A gun as the weapon prefabs hold it, with a ray projectile, an animator and a pickup.</summary>
        private static T Gun<T>(string name, int clipSize, Vector2 position) where T : Weapon
        {
            // The projectile template stays inactive, so it never acts in the scene by itself; the
            // weapon is given it as its ProjectilePrefab.
            GameObject projectile = new GameObject("Projectile");
            projectile.SetActive(false);
            projectile.AddComponent<SpriteRenderer>();
            projectile.AddComponent<RayProjectile>().NumRays = 1;

            GameObject go = new GameObject(name);
            // The gun stays inactive until every part and setting below is in place.
            go.SetActive(false);
            go.transform.position = position;
            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            // A thrown weapon slides to a stop within reach.
            body.drag = 5f;
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Animator>();
            // Child builds each path, creating the spawn point, the view and the hand anchor
            // objects the weapon looks up.
            Child(go.transform, "top_view/bullet_spawn_point");
            Child(go.transform, "side_view");
            Child(go.transform, "hand_positions/left");
            Child(go.transform, "hand_positions/right");
            Transform laser = Child(go.transform, "top_view/laser");
            laser.gameObject.AddComponent<LaserSight>();
            Child(laser, "beam").gameObject.AddComponent<SpriteRenderer>();
            T weapon = go.AddComponent<T>();
            weapon.prefabName = name;
            weapon.ProjectilePrefab = projectile;
            // The linear curve runs from (0, 1) to (1, 1), giving accuracy 1 across its whole
            // range.
            weapon.AccuracyCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            weapon.ClipSize = clipSize;
            // Every gun reloads in half a second, cools down for 0.1 s between shots, fires at
            // speed 30 and deals 10 base damage; only the clip size changes per call.
            weapon.ReloadDuration = 0.5f;
            weapon.CoolDownDuration = 0.1f;
            weapon.ProjectileSpeed = 30f;
            weapon.BaseDamage = 10f;
            // WeaponInteractable is what lets the cursor pick the gun up off the floor.
            go.AddComponent<WeaponInteractable>();
            go.SetActive(true);
            return weapon;
        }

        /// <summary>The squad: the player's marine holding the weapon, and allies on nav agents.</summary>
        private static SmPlayer Squad(Weapon weapon, params (string id, Vector2 position)[] allies)
        {
            // The squad parent stays inactive while its members are built under it.
            GameObject squad = new GameObject("Squad");
            squad.SetActive(false);
            Humanoid me = Unit("Player", ShooterType.Player, Vector2.zero);
            me.transform.SetParent(squad.transform, true);
            // The marine is the unit with ShooterType.Player at the origin, holding the given
            // weapon from the start.
            me.EquippedWeapon = weapon;
            SmPlayer marine = me.gameObject.AddComponent<SmPlayer>();
            // The PlayerHittable's regenAnim is an Animator on the marine itself.
            Set(me.gameObject.AddComponent<PlayerHittable>(), "regenAnim", me.gameObject.AddComponent<Animator>());
            me.gameObject.SetActive(true);
            foreach (var (id, position) in allies)
            {
                Humanoid ally = Unit(id, ShooterType.Ally, position);
                ally.transform.SetParent(squad.transform, true);
                // Each ally holds its own 5-round rifle, made at the ally's position.
                ally.EquippedWeapon = Gun<Weapon>(id + "Rifle", 5, position);
                ally.gameObject.AddComponent<PolyNavAgent>();
                ally.gameObject.AddComponent<AllyAI>();
                ally.gameObject.SetActive(true);
            }
            // SquadManager is added only after every member is parented, and then the squad is
            // activated.
            squad.AddComponent<SquadManager>();
            squad.SetActive(true);
            return marine;
        }

        /// <summary>Points the mouse at a world point for some frames, as the player would.</summary>
        private static void Aim(Vector3 world, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // The world point is projected again on every frame, so the aim follows any camera
                // movement during the wait.
                Mouse.Position = Camera.main.WorldToScreenPoint(world);
                Player.Frame();
            }
        }

        /// <summary>
        /// Builds a sequencer of type T with the given sequences; it stays inactive, and the caller
        /// activates it after wiring.
        /// </summary>
        private static T Sequencer<T>(params Sequence[] sequences) where T : SpacemarineSequencer
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T sequencer = go.AddComponent<T>();
            sequencer.sequences = new List<Sequence>(sequences);
            return sequencer;
        }

        private static Sequence Coroutine(string id)
        {
            // The same string serves as the sequence id and as the coroutine id, so
            // SequenceIsCompleted is checked under the coroutine's own name.
            return new Sequence { id = id, result = Result.CustomCoroutine, coroutineId = id };
        }

        /// <summary>A passive guard (sees nothing) on a nav agent, as the enemy prefabs hold it.</summary>
        private static EnemyAI Cowering(Vector2 position)
        {
            Humanoid unit = Unit("Trooper", ShooterType.Enemy, position);
            GameObject go = unit.gameObject;
            // On the Enemy layer, the guard is on the same layer as Lock puts its locks for
            // bullets to hit.
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<PolyNavAgent>();
            go.AddComponent<EnemyHittable>();
            MeleeEnemy guard = go.AddComponent<MeleeEnemy>();
            // A detect range of 0 with line-of-sight alerts off keeps the guard from noticing the
            // squad.
            Set(guard, "movementDetectRange", 0f);
            Set(guard, "alertByLOS", false);
            Set(guard, "armsAnim", Child(go.transform, "Body/torso/arms").gameObject.AddComponent<Animator>());
            // An empty patrol list gives it no patrol points.
            Set(guard, "patrolPattern", new List<Transform>());
            go.SetActive(true);
            return guard;
        }

        [Fact]
        public void MarineThrowsItsRifleForTheSniperAndPicksTheRifleUpAgain()
        {
            BuildScene("flashback_spacemarine_3");
            // The rifle is made at the origin, where the marine stands.
            Weapon rifle = Gun<Weapon>("Rifle", 5, Vector2.zero);
            SmPlayer marine = Squad(rifle);
            // The sniper rifle lies 2 units right and 1 unit up, inside pickup reach.
            SniperRifleWeapon sniper = Gun<SniperRifleWeapon>("Sniper", 1, new Vector2(2f, 1f));
            // Sixty frames of aiming let the cursor settle on the sniper before Confirm picks it
            // up.
            Aim(sniper.transform.position, 60);
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.Same(sniper, marine.Humanoid.EquippedWeapon);
            Assert.False(rifle.Equipped);
            // Swapping throws the rifle: it is unequipped and unparented from the marine.
            Assert.Null(rifle.transform.parent);

            // The thrown rifle lands nearby; once it has settled it can be picked up again.
            Player.Run(60);
            Aim(rifle.transform.position, 30);
            // After sixty frames the thrown rifle must report CanPickup before the second swap is
            // made.
            Assert.True(rifle.GetComponent<WeaponInteractable>().CanPickup());
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.Same(rifle, marine.Humanoid.EquippedWeapon);
            Assert.True(rifle.Equipped);
            Assert.False(sniper.Equipped);
            // The second swap drops the sniper the same way the rifle was dropped.
            Assert.Null(sniper.transform.parent);
            NoErrors();
        }

        [Fact]
        public void SniperFiresOnReleaseSwordDashesOnAChargeAndPanStrikesInFront()
        {
            BuildScene("flashback_spacemarine_3");
            // A two-round clip makes the single shot visible as a drop from 2 to 1.
            SniperRifleWeapon sniper = Gun<SniperRifleWeapon>("Sniper", 2, Vector2.zero);
            SmPlayer marine = Squad(sniper);
            Aim(new Vector3(5f, 0f, 0f), 60);
            Buttons.Hold("Confirm");
            Player.Run(10);
            // Holding Confirm zooms and locks the marine's movement without firing; the message
            // logs the ammo, the hovered interactable and the log.
            Assert.True(marine.Humanoid.MovementLocked, "zoomed in " + sniper.LoadedAmmo + " " + Cursor.instance.CurrentInteractable + " " + string.Join("\n", Player.Log));
            Assert.Equal(2, sniper.LoadedAmmo);
            Buttons.Release("Confirm");
            Player.Run(3);
            // The release fires the round and ends the zoom.
            Assert.Equal(1, sniper.LoadedAmmo);
            Assert.False(marine.Humanoid.MovementLocked);

            PowerSwordWeapon sword = Gun<PowerSwordWeapon>("PowerSword", 1, new Vector2(0f, 0f));
            // The sword's slice effect is a bare object.
            Set(sword, "swordSliceEffect", new GameObject("Slice"));
            marine.Humanoid.PickupWeapon(sword);
            // The sixty frames after each PickupWeapon let the equip finish before input is given.
            Player.Run(60);
            Buttons.Hold("Confirm");
            Player.Run(20);
            Assert.True(sword.GetComponent<Animator>().GetBool("PrepareStrike"));
            // Twenty held frames fully charge the sword (ChargeProgress 1) and set the
            // PrepareStrike flag.
            Assert.Equal(1f, sword.ChargeProgress);
            Vector3 before = marine.transform.position;
            Buttons.Release("Confirm");
            Player.Run(10);
            Assert.False(sword.GetComponent<Animator>().GetBool("PrepareStrike"));
            // On release the strike flag clears and the marine dashes toward the cursor, more than
            // 1 unit to the right.
            Assert.True(marine.transform.position.x - before.x > 1f, "dashed toward the cursor: " + marine.transform.position);

            FryingPanWeapon pan = Gun<FryingPanWeapon>("FryingPan", 1, Vector2.zero);
            marine.Humanoid.PickupWeapon(pan);
            Player.Run(60);
            // The trooper is placed 1.2 units right of the marine, inside the pan's reach in front
            // of it.
            EnemyAI trooper = Cowering((Vector2)marine.transform.position + new Vector2(1.2f, 0f));
            Hittable hittable = trooper.GetComponent<Hittable>();
            float health = hittable.NormalizedHealth;
            Aim(trooper.transform.position, 30);
            Buttons.Press("Confirm");
            Player.Run(20);
            // A destroyed hittable counts as hit as well as one with lower health.
            Assert.True(hittable == null || hittable.NormalizedHealth < health, "the pan hit the trooper");
            NoErrors();
        }

        [Fact]
        public void CompoundRaidHandsOverTheShotgunAndIsClearedWhenTheCoweringTroopersAreDead()
        {
            BuildScene("flashback_spacemarine_2");
            // Moji stands at (-1, 0), where the shotgun is also made, inactive, for the sequence
            // to reveal.
            SmPlayer marine = Squad(Gun<Weapon>("Rifle", 5, Vector2.zero), ("MojiSon", new Vector2(-1f, 0f)));
            Weapon shotgun = Gun<Weapon>("Shotgun", 4, new Vector2(-1f, 0f));
            shotgun.gameObject.SetActive(false);
            EnemyAI trooper = Cowering(new Vector2(5f, 0f));
            GameObject teleport = new GameObject("TeleportTrigger");
            teleport.SetActive(false);

            Scene2Sequence sequence = Sequencer<Scene2Sequence>(Coroutine("ShotgunEvent"), Coroutine("ClosetMassacre"));
            // ClosetMassacre is held back until ShotgunEvent has completed.
            sequence.sequences[1].condition = SpacemarineSequencer.ConditionType.PreviousEventCompleted;
            Transform dropGun = new GameObject("DropGun").transform;
            // The gun is dropped 1.5 units above the marine.
            dropGun.position = new Vector3(0f, 1.5f, 0f);
            Set(sequence, "dropGunPosition", dropGun);
            Set(sequence, "shotgun", shotgun);
            Set(sequence, "mojiKillPosition", new GameObject("MojiKill").transform);
            Set(sequence, "coweringEnemies", new List<EnemyAI> { trooper });
            Set(sequence, "teleportTrigger", teleport);
            sequence.gameObject.SetActive(true);

            // Moji walks over and throws the shotgun down; the player picks it up.
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("ShotgunEvent"), 600), string.Join("\n", Player.Errors));
            // Forty frames let the thrown shotgun settle before it is aimed at and picked up.
            Player.Run(40);
            Aim(shotgun.transform.position, 30);
            Buttons.Press("Confirm");
            Player.Run(3);
            Assert.Same(shotgun, marine.Humanoid.EquippedWeapon);
            // Picking up the shotgun switches the music loop.
            Assert.Equal("spacemarine shotgun_1", AudioController.Instance.LoopName);

            // Aims at the trooper every frame for up to 900 frames, pressing Confirm on every
            // tenth (0, 10, 20 and so on) so that each press is a fresh shot.
            for (int i = 0; i < 900 && trooper != null && !trooper.IsDead; i++)
            {
                Mouse.Position = Camera.main.WorldToScreenPoint(trooper.transform.position);
                if (i % 10 == 0) Buttons.Press("Confirm");
                Player.Frame();
            }
            Assert.True(trooper == null || trooper.IsDead, "the trooper went down");
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("ClosetMassacre"), 600), string.Join("\n", Player.Errors));
            // Clearing the compound sets the CompoundCleared flag, saves this scene's state and
            // shows the teleport trigger.
            Assert.True(GameData.SpacemarineData.HasFlag("CompoundCleared"));
            Assert.Contains(GameData.SpacemarineData.sceneStates, state => state.sceneId == "flashback_spacemarine_2");
            Assert.True(teleport.activeSelf);
            NoErrors();
        }

        /// <summary>A shootable lock (on a layer bullets hit) at the given point.</summary>
        private static DoorLock Lock(Vector2 position)
        {
            GameObject go = new GameObject("DoorLock");
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            DoorLock doorLock = go.AddComponent<DoorLock>();
            // A fixed save id; saveLoadID is a public field.
            doorLock.saveLoadID = 7;
            Set(doorLock, "animator", go.AddComponent<Animator>());
            // changeMaterials is turned off for this lock.
            Set(doorLock, "changeMaterials", false);
            go.SetActive(true);
            return doorLock;
        }

        /// <summary>The generator as the scene holds it: its glow, screen, hacking parts, one light and a cord.</summary>
        private static Generator Generator(Vector2 position, out SpriteRenderer light)
        {
            GameObject go = new GameObject("Generator");
            go.transform.position = position;
            Generator generator = go.AddComponent<Generator>();
            Set(generator, "glow", Child(go.transform, "Glow").gameObject);
            Set(generator, "screen", Child(go.transform, "Screen").gameObject);
            Set(generator, "hackingParent", Child(go.transform, "Hacking").gameObject);
            Set(generator, "notHackingParent", Child(go.transform, "NotHacking").gameObject);
            Set(generator, "caseLights", Child(go.transform, "CaseLights").gameObject);
            light = Child(go.transform, "Light").gameObject.AddComponent<SpriteRenderer>();
            Set(generator, "lights", new List<SpriteRenderer> { light });
            // A 1×1 sprite from a blank texture is enough for the red-light sprite the lights are
            // later given.
            Set(generator, "redLightSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            Set(generator, "columns3D", new List<GameObject> { Child(go.transform, "Column").gameObject });
            Child(go.transform, "Cords/Cord").gameObject.AddComponent<SpriteRenderer>();
            Set(generator, "cordsParent", Child(go.transform, "Cords"));
            // Screen, Hacking and CaseLights start hidden; the hacking step is expected to bring
            // them up.
            foreach (string hidden in new[] { "Screen", "Hacking", "CaseLights" }) go.transform.Find(hidden).gameObject.SetActive(false);
            return generator;
        }

        [Fact]
        public void SniperOpensTheLockedDoorAndTheJanitorHacksTheGenerator()
        {
            BuildScene("flashback_spacemarine_3");
            SniperRifleWeapon sniper = Gun<SniperRifleWeapon>("Sniper", 2, Vector2.zero);
            SmPlayer marine = Squad(sniper, ("Janitor", new Vector2(-1f, 0f)));
            // The janitor's own rifle, made by Squad, serves as the sequence's hack device.
            Humanoid janitor = SquadManager.instance.Allies[0].Humanoid;
            Weapon hackDevice = janitor.EquippedWeapon;
            DoorLock doorLock = Lock(new Vector2(4f, 0f));
            GameObject door = new GameObject("Door");
            door.SetActive(false);
            // The door sits 3 units below the marine; its 2×1 trigger spans y -3.5 to -2.5, so the
            // marine has to walk down into it.
            door.transform.position = new Vector3(0f, -3f, 0f);
            door.AddComponent<BoxCollider2D>().isTrigger = true;
            door.GetComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            door.AddComponent<Animator>();
            SpacemarineDoor spacemarineDoor = door.AddComponent<SpacemarineDoor>();
            GameObject barrier = Child(door.transform, "Barrier").gameObject;
            // The barrier is the door's child collider, which must stay up until someone reaches
            // the door.
            Set(spacemarineDoor, "barrierCollider", barrier.AddComponent<BoxCollider2D>());
            Set(spacemarineDoor, "locks", new List<DoorLock> { doorLock });
            door.SetActive(true);
            Generator generator = Generator(new Vector2(-1f, 4f), out SpriteRenderer light);
            Waypoint waypoint = new GameObject("GeneratorWaypoint").AddComponent<Waypoint>();
            // The waypoint's Janitor child marks where the janitor goes, 1 unit below the
            // generator.
            Child(waypoint.transform, "Janitor").position = new Vector3(-1f, 3f, 0f);
            GameObject tutorialTrigger = new GameObject("TutorialTrigger");
            GameObject teleport = new GameObject("TeleportTrigger");
            teleport.SetActive(false);

            Scene3Sequence sequence = Sequencer<Scene3Sequence>(Coroutine("SniperTutorial"),
                new Sequence { id = "ToGenerator", result = Result.AlliesToWaypoint, waypoint = waypoint, condition = SpacemarineSequencer.ConditionType.PreviousEventCompleted },
                Coroutine("GeneratorSequence"));
            // GeneratorSequence in turn waits for ToGenerator.
            sequence.sequences[2].condition = SpacemarineSequencer.ConditionType.PreviousEventCompleted;
            Set(sequence, "hackDevice", hackDevice);
            Set(sequence, "tutorialTrigger", tutorialTrigger);
            Set(sequence, "teleportTrigger", teleport);
            sequence.gameObject.SetActive(true);

            // Zoom on the lock with Confirm held, fire on release: the lock opens, the tutorial ends.
            Aim(doorLock.transform.position, 90);
            Buttons.Hold("Confirm");
            Aim(doorLock.transform.position, 20);
            Buttons.Release("Confirm");
            Player.Run(10);
            Assert.False(doorLock.Locked);
            Assert.False(tutorialTrigger.activeSelf);
            Assert.Equal("spacemarine sniper_1", AudioController.Instance.LoopName);
            // Opening the lock does not lower the barrier by itself.
            Assert.True(barrier.activeSelf, "the door waits for someone at it");
            Buttons.Hold("MoveDown");
            Assert.True(Player.RunUntil(() => !barrier.activeSelf, 300), "the door opened: " + marine.transform.position);
            Buttons.Release("MoveDown");

            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("SniperTutorial"), 120));
            // Hacking begins within 900 frames: the hack device is hidden and the janitor's hands
            // are empty.
            Assert.True(Player.RunUntil(() => generator.transform.Find("Hacking").gameObject.activeSelf, 900), string.Join("\n", Player.Errors));
            Assert.False(hackDevice.gameObject.activeSelf);
            Assert.Null(janitor.EquippedWeapon);
            // GeneratorDown switches the music to the cellar ambience, gives the light its red
            // sprite, hides the glow and blackens the cord.
            Assert.True(Player.RunUntil(() => GameData.SpacemarineData.HasFlag("GeneratorDown"), 900), string.Join("\n", Player.Errors));
            Assert.Equal("Cellar_Ambience", AudioController.Instance.LoopName);
            Assert.NotNull(light.sprite);
            Assert.False(generator.transform.Find("Glow").gameObject.activeSelf);
            Assert.Equal(Color.black, generator.transform.Find("Cords/Cord").GetComponent<SpriteRenderer>().color);
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("GeneratorSequence"), 300));
            Assert.True(teleport.activeSelf);
            NoErrors();
        }

        [Fact]
        public void BureauRevealSwapsTheSetAndCorpsesThenShakesIntoTheBombRun()
        {
            BuildScene("flashback_spacemarine_bureau");
            new GameObject("FlashbackManager").AddComponent<FlashbackManager>();
            SmPlayer marine = Squad(Gun<Weapon>("Rifle", 5, Vector2.zero), ("Butler", new Vector2(-1f, 0f)));
            GameObject compound = new GameObject("Compound");
            GameObject bureau = new GameObject("Bureau");
            var bodies = new List<GameObject>();
            // Two permanent DeadBody objects at (±3, 2) play the compound's bodies, which the
            // reveal must hide.
            foreach (Vector2 at in new[] { new Vector2(3f, 2f), new Vector2(-3f, 2f) })
            {
                GameObject body = new GameObject("DeadBody");
                body.transform.position = at;
                body.AddComponent<DeadBody>().permanent = true;
                bodies.Add(body);
            }
            Transform corpse1 = new GameObject("BureauCorpse1").transform, corpse2 = new GameObject("BureauCorpse2").transform;
            // The bureau corpses start hidden.
            corpse1.gameObject.SetActive(false);
            corpse2.gameObject.SetActive(false);
            Humanoid irving = Unit("Irving", ShooterType.Enemy, new Vector2(0f, 5f));
            irving.gameObject.SetActive(true);
            GameObject head = Child(irving.transform, "Head").gameObject;
            GameObject talkingHead = Child(irving.transform, "IrvingTalking").gameObject;
            // IrvingTalking starts hidden and Head is visible; the monologue swaps the two.
            talkingHead.SetActive(false);
            Waypoint waypoint = new GameObject("Waypoint").AddComponent<Waypoint>();
            Child(waypoint.transform, "Butler").position = new Vector3(-1f, 2f, 0f);

            BureauSceneSequence sequence = Sequencer<BureauSceneSequence>(Coroutine("MainScene"));
            Set(sequence, "compoundObjects", new List<GameObject> { compound });
            Set(sequence, "bureauObjects", new List<GameObject> { bureau });
            Set(sequence, "corpse1", corpse1);
            Set(sequence, "corpse2", corpse2);
            Set(sequence, "irving", irving);
            Set(sequence, "waypoint", waypoint);
            Set(sequence, "irvingHead", head);
            FlashbackDialogue voice = talkingHead.AddComponent<FlashbackDialogue>();
            voice.face = Child(talkingHead.transform, "Face").gameObject.AddComponent<CharacterFace>();
            voice.mouth = Child(talkingHead.transform, "Mouth").gameObject.AddComponent<CharacterMouth>();
            voice.face.mouth = voice.mouth;
            Set(sequence, "irvingDialogue", voice);
            sequence.gameObject.SetActive(true);
            Player.Run(2);
            // Once the sequence starts, the marine's weapon is in its idle pose.
            Assert.True(marine.Humanoid.weaponIdle);

            // The first radio line (none in the data here) ends at once and the bureau replaces the compound.
            Assert.True(Player.RunUntil(() => bureau.activeSelf, 120), string.Join("\n", Player.Errors));
            Assert.False(compound.activeSelf);
            Assert.True(corpse1.gameObject.activeSelf && corpse2.gameObject.activeSelf);
            // corpse1 ends at y 2, the same height as the compound bodies, checked to 3 decimal
            // places.
            Assert.Equal(2f, corpse1.position.y, 3);
            Assert.False(bodies[0].activeSelf || bodies[1].activeSelf);

            // Irving's monologue: the player reads each line on through with Confirm.
            Assert.True(Player.RunUntil(() => talkingHead.activeSelf, 600), string.Join("\n", Player.Errors));
            Assert.False(head.activeSelf);
            // Presses Confirm every 20 frames, for at most 6000 frames, while the talking head is
            // shown.
            int frames = 0;
            while (talkingHead.activeSelf && frames++ < 6000)
            {
                if (frames % 20 == 0) Buttons.Press("Confirm");
                Player.Frame();
            }
            Assert.True(head.activeSelf, "the monologue ended");
            // Seven lines are counted under the speaker id "IrvingTalking", the same string as the
            // talking head's object name.
            Assert.Equal(7, GameData.DialogueHistory.Lines.FindAll(l => l.speakerId == "IrvingTalking").Count);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 600), string.Join("\n", Player.Errors));
            // The text scene is loaded with the bomb run queued as the next scene.
            Assert.Equal("flashback_spacemarine_bombrun", FlashbackManager.queuedScene);
            NoErrors();
        }

        [Fact]
        public void BombIsPlantedOnTheSecondClickOfAColumnAndTheCountdownEndsTheScene()
        {
            BuildScene("flashback_spacemarine_bombrun");
            BombWeapon bomb = Gun<BombWeapon>("Bomb", 1, Vector2.zero);
            SmPlayer marine = Squad(bomb);
            // The area's 2×2 trigger, centered at (3, 0), spans x 2 to 4, so walking right from
            // the origin enters it.
            BoxCollider2D area = new GameObject("Column1Area").AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            area.transform.position = new Vector3(3f, 0f, 0f);
            area.size = new Vector2(2f, 2f);
            GameObject planted = new GameObject("PlantedBomb1");
            GameObject beeper = Child(planted.transform, "Beeper").gameObject;
            beeper.AddComponent<SpriteRenderer>();
            AnimatingSprite blink = beeper.AddComponent<AnimatingSprite>();
            // The planted bomb and the explosion mask start hidden.
            planted.SetActive(false);
            GameObject mask = new GameObject("ExplosionMask");
            mask.SetActive(false);

            BombRunSceneSequence sequence = Sequencer<BombRunSceneSequence>(Coroutine("Column1Reached"));
            // Column1Reached fires when the marine enters the area instead of on a condition.
            sequence.sequences[0].trigger = SpacemarineSequencer.TriggerType.AreaReached;
            sequence.sequences[0].areaToReach = area;
            // The column is clicked through a child of the sequencer, which its message goes up to.
            GameObject column = Child(sequence.transform, "Column1").gameObject;
            // The column is 1.5 units above the area's center, where the marine can aim at it.
            column.transform.position = new Vector3(3f, 1.5f, 0f);
            column.AddComponent<BoxCollider2D>().isTrigger = true;
            SendMessageUpInteractable click = column.AddComponent<SendMessageUpInteractable>();
            // The suffix "Column1" names the message sent up to the sequencer.
            Set(click, "messageSuffix", "Column1");
            Set(sequence, "plantedBomb1", planted);
            Set(sequence, "columnInteractables", new List<InteractableObject> { click });
            Set(sequence, "triggerVolumes", new List<Collider2D> { area });
            Set(sequence, "explosionMask", mask);
            sequence.gameObject.SetActive(true);

            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("Column1Reached"), 300), "reached the column: " + marine.transform.position);
            Buttons.Release("MoveRight");
            Aim(column.transform.position, 20);
            // The cursor must be over the column's interactable before Confirm.
            Assert.Same(click, Cursor.instance.CurrentInteractable);
            Buttons.Press("Confirm");
            Player.Run(10);
            // After the first click the bomb is not planted and the marine still holds it.
            Assert.False(planted.activeSelf, "the first click only asks");
            Assert.Same(bomb, marine.Humanoid.EquippedWeapon);

            Buttons.Press("Confirm");
            Player.Run(5);
            // The second click plants it: the carried bomb is destroyed, and the column's
            // interactable and the area trigger are disabled.
            Assert.True(planted.activeSelf);
            Assert.True(bomb == null, "the carried bomb is gone");
            Assert.False(click.enabled);
            Assert.False(area.enabled);
            Player.Run(5);
            // A few frames after planting, the beeper blinks at animSpeed 0.1.
            Assert.Equal(0.1f, blink.animSpeed, 3);
            // The scene is still the bomb run right after planting; the countdown moves to
            // flashback_spacemarine_rnd within 300 frames.
            Assert.Equal("flashback_spacemarine_bombrun", SceneLoader.CurrentScene);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_spacemarine_rnd", 300), string.Join("\n", Player.Errors));
            NoErrors();
        }
    }
}
