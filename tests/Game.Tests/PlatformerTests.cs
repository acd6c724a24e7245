/*
 * Plays the platformer levels frame by frame with scripted button and mouse input, then checks the
 * resulting game state and that no errors were logged. Every test first builds a floor, camera and
 * player through Level, then adds enemies, lives, UI or level controllers through the other
 * private helpers, and fills their fields by name with Set. Time advances only through Player.Run
 * and Player.RunUntil, so each assertion depends on how many frames ran before it. The constructor
 * resets static game state before every test, and each test ends by requiring Player.Errors to be
 * empty.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackPlatformer;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class PlatformerTests : StandInTest
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so this reset runs before every test and
        /// keeps one test's game over, pause or fight from leaking into the next.
        /// </summary>
        public PlatformerTests()
        {
            // The game's own statics outlive the stand-in's reset.
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            InGameOptions.Paused = false;
            FightableEnemy.fighting = false;
            LivesManager.wasGameOver = false;
            // firstLifeLost is private and static, so it is cleared by reflection; if that field
            // is renamed, GetField returns null and SetValue throws here, failing every test.
            typeof(LivesManager).GetField("firstLifeLost", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Level 1 is the default scene; the level 3 and level 4 tests open their own scene on
            // top of it.
            Player.OpenScene("flashback_platformer_1");
        }

        [Fact]
        public void PlayerRunsJumpsOntoACloudThenStompsAndIsHurtBySideHits()
        {
            // The floor's top is at y 0 and the player's box is 2 tall, so a player standing on
            // the floor has its center at y 1.
            PlatformerController player = Level(0f);
            // The cloud is centered at (5, 1.5) and is 0.5 tall, so its top is at 1.75 and a
            // player standing on it is centered at 2.75.
            CloudPlatform cloud = Solid("Cloud", new Vector2(5f, 1.5f), new Vector2(2f, 0.5f)).gameObject.AddComponent<CloudPlatform>();
            Sprite calm = new Sprite();
            Sprite happy = new Sprite();
            SpriteRenderer face = new GameObject("Face").AddComponent<SpriteRenderer>();
            // The face starts calm; switching to happy is the only signal the test uses to tell
            // that the player has landed on the cloud.
            face.sprite = calm;
            Set(cloud, "face", face);
            Set(cloud, "face1", calm);
            Set(cloud, "face2", happy);
            // Thirty frames let the player fall the short distance onto the floor before Grounded
            // is checked.
            Player.Run(30);
            Assert.True(player.Grounded);

            Buttons.Hold("MoveRight");
            Player.Run(20);
            // The jump is pressed after 20 frames of running right, so it starts left of the cloud
            // and carries the player onto it.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => face.sprite == happy, 120));
            Buttons.Release("MoveRight");
            Player.Run(40);
            Assert.True(player.Grounded);
            // 1.75 cloud top plus half of the 2-unit player height gives 2.75, the expected center
            // inside this range.
            Assert.InRange(player.transform.position.y, 2.7f, 2.8f);

            // Walking off the cloud to the left, back to the ground.
            Buttons.Hold("MoveLeft");
            Assert.True(Player.RunUntil(() => face.sprite == calm, 120));
            Buttons.Release("MoveLeft");
            // Sixty frames let the player land back on the floor before the goomba is placed at
            // its x.
            Player.Run(60);

            // A goomba dropped on from above dies; another walked into from the side hurts.
            Enemy stomped = Goomba(player.transform.position.x, 0f);
            // Lifting the player 4 units makes it fall straight down onto the goomba's head
            // collider rather than touching its body from the side.
            player.transform.position += Vector3.up * 4f;
            Assert.True(Player.RunUntil(() => !stomped.enabled, 120));
            // A standing player is centered at y 1, so a value above 1.5 right after the stomp
            // shows the player is still in the air after the stomp.
            Assert.True(player.transform.position.y > 1.5f);
            Player.Run(120);
            // Lives is created only now, so the stomp above could not have changed any life count;
            // one side hit must take 3 down to x2.
            Lives(3, out TextMeshPro livesText);
            // The goomba is 3 units to the left, so holding left walks the player into its body
            // trigger from the side.
            Enemy side = Goomba(player.transform.position.x - 3f, 0f);
            Buttons.Hold("MoveLeft");
            Assert.True(Player.RunUntil(() => livesText.text == "x2", 120));
            Buttons.Release("MoveLeft");
            Player.Run(10);

            Assert.True(side.enabled);
            // After the hit the side goomba stays enabled and the player must end more than 1 unit
            // to its right, pushed away from it.
            Assert.True(player.transform.position.x > side.transform.position.x + 1f);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void LosingLivesShowsTheAlertThenReloadsLevel3AtItsCheckpoint()
        {
            Player.OpenScene("flashback_platformer_3");
            // This scene is level 3, which the reload at the end of the test must return to.
            PlatformerController player = Level(0f);
            // The spikes sit on the floor 3 units to the right, so holding right walks the player
            // into them.
            Spikes(3f);
            LivesManager lives = Lives(2, out TextMeshPro livesText);
            UIAlert alert = Alert(out TextMeshPro alertTitle);
            Player.Run(10);

            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => livesText.text == "x1", 120));
            // The first lost life must bring up the alert with this title and lock movement until
            // it is dismissed.
            Assert.Equal("WOAH, NOT COOL DUDE...", alertTitle.text);
            Assert.True(player.movementLocked);
            // Forty frames pass before Confirm, and two frames after it the lock must be gone.
            Player.Run(40);
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.False(player.movementLocked);

            // Right stays held, so the unlocked player walks back into the spikes and loses the
            // last life.
            Assert.True(Player.RunUntil(() => livesText.text == "x0", 300));
            Buttons.Release("MoveRight");
            Assert.True(lives.isGameOver);
            // The game over reloads the scene, which destroys the player; Unity's overloaded ==
            // makes the destroyed reference compare equal to null.
            Assert.True(Player.RunUntil(() => player == null, 600));
            Assert.True(LivesManager.wasGameOver);
            // Time.timeScale must be back at 1 once the reload is done.
            Assert.Equal(1f, Time.timeScale);

            // The reloaded scene holds its objects again; the player starts at the checkpoint.
            Assert.Equal("flashback_platformer_3", SceneLoader.CurrentScene);
            // The reload removed every object built for this test, so the floor, camera, player
            // and lives are built again from x 0.
            player = Level(0f);
            Lives(2, out livesText);
            Player.Run(2);
            // The player is built at x 0, so x -28 two frames later shows the checkpoint has moved
            // it.
            Assert.Equal(-28f, player.transform.position.x, 3);
            // After the reload has used it, the game over flag must be cleared and the lives must
            // show 2 again.
            Assert.False(LivesManager.wasGameOver);
            Assert.Equal("x2", livesText.text);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void AHitDuringTheGameOverStartsNoSecondOneAndTheReloadRunsAtFullSpeed()
        {
            PlatformerController player = Level(0f);
            LivesManager lives = Lives(1, out TextMeshPro livesText);
            Player.Run(10);

            // One life only: this first call starts the game over.
            lives.LoseLife();
            Player.Run(10);
            // The second call lands during the game over and must not start a second one; 600
            // frames are allowed for the reload.
            lives.LoseLife();
            Assert.True(Player.RunUntil(() => player == null, 600));
            Player.Run(30);

            // Thirty frames after the reload the time scale must be 1, not left slowed by the game
            // over.
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void MashingConfirmWithinTheTimeBeatsAFightableEnemy()
        {
            PlatformerController player = Level(0f);
            // The brawler stands 3 units to the right, so walking right reaches its body and
            // starts the fight.
            FightableEnemy enemy = Brawler(3f);
            CombatUIButton button = Button();
            Player.Run(10);

            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => FightableEnemy.fighting, 120));
            Buttons.Release("MoveRight");
            Assert.True(player.movementLocked);
            // The combat button's renderer must be visible while the fight runs.
            Assert.True(button.GetComponent<SpriteRenderer>().enabled);

            // Five Confirm presses six frames apart take 30 frames in all, fast enough to win.
            for (int i = 0; i < 5; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(6);
            }

            // Winning disables the enemy, ends the static fight flag, unlocks movement and hides
            // the button.
            Assert.False(enemy.enabled);
            Assert.False(FightableEnemy.fighting);
            Assert.False(player.movementLocked);
            Assert.False(button.GetComponent<SpriteRenderer>().enabled);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void TooFewPunchesInTimeKnockThePlayerBackAndCostALife()
        {
            PlatformerController player = Level(0f);
            FightableEnemy enemy = Brawler(3f);
            Button();
            Lives(3, out TextMeshPro livesText);
            Player.Run(10);

            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => FightableEnemy.fighting, 120));
            Buttons.Release("MoveRight");
            // A single press is too few, so the fight must end on its own timer within 200 frames.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !FightableEnemy.fighting, 200));

            Assert.Equal("x2", livesText.text);
            Assert.True(enemy.enabled);
            Assert.False(player.movementLocked);
            Player.Run(10);
            // The enemy is at x 3, so the player must end left of x 1, knocked back away from it.
            Assert.True(player.transform.position.x < enemy.transform.position.x - 2f);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void BoardingLevelFiresTheCannonDelaysSpawnersAndEndsInTheLaunch()
        {
            Player.OpenScene("flashback_platformer_4");
            PlatformerController player = Level(0f);
            // The player's AudioSource starts disabled; the cannon sequence must enable it.
            AudioSource playerAudio = player.gameObject.AddComponent<AudioSource>();
            playerAudio.enabled = false;
            // This needs Level to have run first so the camera and its controller exist.
            PlatformingCameraController.instance.gameObject.AddComponent<Animation>();

            Cannon cannon = new GameObject("Cannon").AddComponent<Cannon>();
            cannon.gameObject.AddComponent<Animation>();
            Transform muzzle = new GameObject("Muzzle").transform;
            // The muzzle is at (-10, 2), left of the player, so the launch is checked by the
            // player ending above and to the right of it.
            muzzle.position = new Vector3(-10f, 2f, 0f);
            Set(cannon, "muzzle", muzzle);

            Transform spawnPoint = new GameObject("SpawnPoint").transform;
            spawnPoint.position = new Vector3(20f, 1f, 0f);
            GameObject obstacle = new GameObject("Cone");
            // The obstacle template is inactive; Unity names copies made by Instantiate
            // "Cone(Clone)", which is the name looked up later.
            obstacle.SetActive(false);
            RandomObstacleSpawner obstacles = new GameObject("Obstacles").AddComponent<RandomObstacleSpawner>();
            Set(obstacles, "obstacles", new List<GameObject> { obstacle });
            Set(obstacles, "spawnPoint", spawnPoint);
            // After three obstacles the obstacle spawner must report full progress and start the
            // finale.
            Set(obstacles, "obstacleCount", 3);
            RoadsignSpawner signs = new GameObject("Signs").AddComponent<RoadsignSpawner>();
            Set(signs, "roadsigns", new List<GameObject> { new GameObject("Sign") });
            Set(signs, "spawnPoint", spawnPoint);
            CoinSpawner coins = new GameObject("Coins").AddComponent<CoinSpawner>();
            Set(coins, "coinPrefab", new GameObject("CoinPrefab"));
            Set(coins, "spawnPoint", spawnPoint);

            GameObject ground = new GameObject("ScrollingGround");
            ground.AddComponent<SpriteRenderer>();
            GameObject walls = new GameObject("Walls");
            BoardingLevelController level = new GameObject("BoardingLevel").AddComponent<BoardingLevelController>();
            // All three spawners are handed to the level as a list of TimedBehaviour; sign and
            // obstacle spawners are also set as separate fields.
            Set(level, "spawners", new List<TimedBehaviour> { obstacles, signs, coins });
            Set(level, "scrollingGround", ground.AddComponent<ScrollUV>());
            Set(level, "signSpawner", signs);
            Set(level, "objectSpawner", obstacles);
            Set(level, "walls", walls);
            Set(level, "coinSpawner", coins);

            BoardingLevelProgressBar bar = new GameObject("ProgressBar").AddComponent<BoardingLevelProgressBar>();
            bar.gameObject.AddComponent<LerpPosition>();
            Transform pointer = new GameObject("Pointer").transform;
            pointer.SetParent(bar.transform);
            SpriteRenderer barSprite = new GameObject("Bar").AddComponent<SpriteRenderer>();
            Set(bar, "pointer", pointer);
            Set(bar, "bar", barSprite);
            // The progress bar follows the obstacle spawner, the same one whose
            // normalizedProgressValue is checked.
            Set(bar, "spawner", obstacles);

            // Thirty-six frames in, the player must already be in the air after the cannon shot
            // and still locked.
            Player.Run(36);
            Assert.True(player.movementLocked);
            Assert.True(player.transform.position.y > muzzle.position.y);
            Assert.True(player.transform.position.x > muzzle.position.x);

            // By 216 frames the player is free and its audio on, but no sign has spawned and
            // progress is still 0.
            Player.Run(180);
            Assert.False(player.movementLocked);
            Assert.True(playerAudio.enabled);
            Assert.Equal(0f, obstacles.normalizedProgressValue);
            Assert.Null(GameObject.Find("Sign(Clone)"));

            // The spawners start about a second after their 5 s delay.
            Player.Run(150);
            // After 366 frames in all, progress sits near one third, that is one of three
            // obstacles.
            Assert.InRange(obstacles.normalizedProgressValue, 0.3f, 0.4f);
            Assert.NotNull(GameObject.Find("Sign(Clone)"));
            Assert.NotNull(GameObject.Find("CoinPrefab(Clone)"));

            // The third obstacle starts the finale: spawning stops and the player auto-runs.
            Assert.True(Player.RunUntil(() => player.forceMoveRight, 400));
            // The finale ends spawning, removes the walls and the remaining obstacle clones, and
            // makes the player invincible at run speed 12.
            Assert.Equal(1f, obstacles.normalizedProgressValue);
            Assert.False(obstacles.enabled);
            Assert.False(coins.enabled);
            Assert.False(walls.activeSelf);
            Assert.True(player.invincible);
            Assert.Equal(12f, player.runSpeed);
            Assert.Null(GameObject.Find("Cone(Clone)"));

            // The camera animation's event continues the sequence into the launch.
            level.SendMessage("ContinueJumpSequence");
            Player.Run(3);
            // Three frames after the sequence continues, the player must be tilted 20 degrees and
            // above y 1.5.
            Assert.Equal(20f, player.transform.localEulerAngles.z, 3);
            Assert.True(player.transform.position.y > 1.5f);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void CatarinaTakesTheCoinsOnTheSecondTalk()
        {
            // The side quest state is preset to 1; the first talk must leave it at 1 and the
            // second, with enough coins, must raise it to 2.
            GameData.GetSideQuestState("Catarina").intVal = 1;
            PlatformerController player = Level(0f);
            player.gameObject.AddComponent<HumanDialogue>();
            MouseCursor();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            GameObject cat = new GameObject("Catarina");
            cat.transform.position = new Vector3(-4f, 1f, 0f);
            cat.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            cat.AddComponent<HumanDialogue>();
            CatarinaInteractable catarina = cat.AddComponent<CatarinaInteractable>();
            // Two coins are required, matching the two coins placed at x 2 and 3 on the player's
            // path to the right.
            Set(catarina, "coinsRequired", 2);
            Set(catarina, "sideQuestProgression", 2);
            GameObject coinsUI = new GameObject("CoinsUI");
            // The coin counter starts hidden; the first talk must show it.
            coinsUI.SetActive(false);
            Set(catarina, "coinsUI", coinsUI);
            Coin(2f);
            Coin(3f);
            // Thirty frames let the player settle before the first click.
            Player.Run(30);

            // The first talk shows the coin counter.
            ClickAt(cat.transform.position);
            Player.Run(30);
            Assert.True(coinsUI.activeSelf);
            Assert.Equal(1, GameData.GetSideQuestState("Catarina").intVal);

            Buttons.Hold("MoveRight");
            // Walking right over both coins must bring CoinCount to exactly the required 2.
            Assert.True(Player.RunUntil(() => player.CoinCount == 2, 200));
            Buttons.Release("MoveRight");
            // Sixty frames let the player stop before Catarina is clicked again.
            Player.Run(60);

            ClickAt(cat.transform.position);
            Player.Run(30);
            Assert.Equal(2, GameData.GetSideQuestState("Catarina").intVal);
            // Handing over the coins hides the counter, and movement must not stay locked after
            // the talk.
            Assert.False(coinsUI.activeSelf);
            Assert.False(player.movementLocked);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void CursorEasterEggsAndTheHelpfulSpikes()
        {
            PlatformerController player = Level(0f);
            MouseCursor();
            MountainPlatform mountain = new GameObject("Mountain").AddComponent<MountainPlatform>();
            Sprite happy = new Sprite();
            SpriteRenderer face = new GameObject("Face").AddComponent<SpriteRenderer>();
            Set(mountain, "face", face);
            Set(mountain, "face2", happy);
            GameObject chin = new GameObject("Chin");
            // The chin at (-4, 3) is the hover target; (4, 3) is a point away from it.
            chin.transform.position = new Vector3(-4f, 3f, 0f);
            chin.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            MountainChinInteractable tickle = chin.AddComponent<MountainChinInteractable>();
            Set(tickle, "platform", mountain);

            GameObject spikes = new GameObject("ShrewdSpikes");
            spikes.transform.position = new Vector3(3f, 0.5f, 0f);
            BoxCollider2D spikeBox = spikes.AddComponent<BoxCollider2D>();
            spikeBox.isTrigger = true;
            spikes.AddComponent<Animation>();
            // The spikes need the trigger box and an Animation; disabling spikeBox is the test's
            // signal that they reacted.
            spikes.AddComponent<GroundSpikes>();
            Player.Run(10);

            // Nine hovers on and off the chin must not change the face; the tenth, below, must
            // switch it to the happy sprite.
            for (int i = 0; i < 9; i++)
            {
                MoveMouseTo(chin.transform.position);
                Player.Run(3);
                MoveMouseTo(new Vector3(4f, 3f, 0f));
                Player.Run(3);
            }
            Assert.NotSame(happy, face.sprite);
            MoveMouseTo(chin.transform.position);
            Player.Run(3);
            Assert.Same(happy, face.sprite);

            // Before the player reaches the spikes the achievement check must still hold;
            // afterwards it must not.
            Assert.True(AchievementHelper.ShrewdNeverHelpedPlayer());
            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => !spikeBox.enabled, 120));
            Assert.False(AchievementHelper.ShrewdNeverHelpedPlayer());
            Assert.Empty(Player.Errors);
        }

        // ---- helpers ----

        /// <summary>A level: a long floor, a following camera and the player standing at x.</summary>
        private static PlatformerController Level(float x)
        {
            // The floor is 80 wide and 1 tall, centered at y -0.5, so it spans x -40 to 40 with
            // its top at y 0.
            Solid("Ground", new Vector2(0f, -0.5f), new Vector2(80f, 1f));
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            // Tagging the camera MainCamera makes Camera.main return it, which MoveMouseTo and
            // ClickAt depend on.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(x, 3f, -10f);
            camera.gameObject.AddComponent<PlatformingCameraController>();

            GameObject body = new GameObject("Player");
            body.transform.position = new Vector3(x, 1f, 0f);
            body.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            // A mask of ~0 sets every layer bit, so the controller treats every non-trigger
            // collider as ground, including the cloud and the floor.
            body.AddComponent<CharacterController2D>().platformMask = ~0;
            body.AddComponent<Animator>();
            PlatformerController player = body.AddComponent<PlatformerController>();
            GameObject hand = new GameObject("LeftHand");
            // The hand is a child of the player, so it moves with the body; the controller gets it
            // through its leftHand field.
            hand.transform.SetParent(body.transform);
            hand.AddComponent<SpriteRenderer>();
            Set(player, "leftHand", hand.AddComponent<CharacterHand>());
            return player;
        }

        private static BoxCollider2D Solid(string name, Vector2 position, Vector2 size)
        {
            GameObject solid = new GameObject(name);
            // Assigning a Vector2 to position leaves z at 0, on the same plane as the player.
            solid.transform.position = position;
            BoxCollider2D box = solid.AddComponent<BoxCollider2D>();
            box.size = size;
            return box;
        }

        private static BoxCollider2D Trigger(string name, Transform parent, Vector2 position, Vector2 size)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(parent);
            // Position is set in world space after parenting, so the part lands at the given world
            // point whatever the parent's position; a null parent leaves it at the root.
            part.transform.position = position;
            BoxCollider2D box = part.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            return box;
        }

        /// <summary>An enemy standing on the floor at x: a wide body and a narrow head on top.</summary>
        private static Enemy Goomba(float x, float y)
        {
            GameObject root = new GameObject("Goomba");
            root.transform.position = new Vector3(x, y, 0f);
            // The body spans y to y + 1 and is 1.2 wide, so side contact hits it before the head.
            BoxCollider2D body = Trigger("Body", root.transform, new Vector2(x, y + 0.5f), new Vector2(1.2f, 1f));
            // The head spans y + 1 to y + 1.5 and is only 0.4 wide, so mainly a fall from above
            // reaches it.
            BoxCollider2D head = Trigger("Head", root.transform, new Vector2(x, y + 1.25f), new Vector2(0.4f, 0.5f));
            Set(body.gameObject.AddComponent<EnemyCollider>(), "isHead", false);
            Set(head.gameObject.AddComponent<EnemyCollider>(), "isHead", true);
            Enemy enemy = root.AddComponent<Enemy>();
            Set(enemy, "headCollider", head);
            Set(enemy, "bodyCollider", body);
            Set(enemy, "anim", root.AddComponent<Animator>());
            return enemy;
        }

        private static FightableEnemy Brawler(float x)
        {
            GameObject root = new GameObject("Groonda");
            root.transform.position = new Vector3(x, 0f, 0f);
            // The body is 2 tall, spanning y 0 to 2, and the head sits on top from 2 to 2.5.
            BoxCollider2D body = Trigger("Body", root.transform, new Vector2(x, 1f), new Vector2(1f, 2f));
            BoxCollider2D head = Trigger("Head", root.transform, new Vector2(x, 2.25f), new Vector2(0.4f, 0.5f));
            Set(body.gameObject.AddComponent<EnemyCollider>(), "isHead", false);
            Set(head.gameObject.AddComponent<EnemyCollider>(), "isHead", true);
            FightableEnemy enemy = root.AddComponent<FightableEnemy>();
            Set(enemy, "headCollider", head);
            Set(enemy, "bodyCollider", body);
            Set(enemy, "anim", root.AddComponent<Animator>());
            // The tests expect the enemy to end up disabled after a won fight.
            Set(enemy, "turnOffColliderAfterFight", true);
            return enemy;
        }

        private static CombatUIButton Button()
        {
            GameObject button = new GameObject("CombatUIButton");
            // The tests read this SpriteRenderer's enabled flag to see whether the button is
            // showing.
            button.AddComponent<SpriteRenderer>();
            return button.AddComponent<CombatUIButton>();
        }

        private static void Spikes(float x)
        {
            // The spikes are half a unit tall and rest on the floor top, from y 0 to 0.5.
            Trigger("Spikes", null, new Vector2(x, 0.25f), new Vector2(1f, 0.5f)).gameObject.AddComponent<GroundSpikesPart2>();
        }

        private static void Coin(float x)
        {
            // A coin centered at y 1 sits at the walking player's center height, so walking over
            // it touches its trigger.
            Trigger("Coin", null, new Vector2(x, 1f), new Vector2(0.5f, 0.5f)).gameObject.AddComponent<Coin>();
        }

        private static LivesManager Lives(int count, out TextMeshPro livesText)
        {
            GameObject root = new GameObject("Lives");
            livesText = new GameObject("LivesText").AddComponent<TextMeshPro>();
            LivesManager lives = root.AddComponent<LivesManager>();
            // The lives text is returned separately, so tests can wait for values such as x2.
            Set(lives, "numLives", count);
            Set(lives, "livesText", livesText);
            Set(lives, "fade", Fader("Fade"));
            Set(lives, "flash", Fader("Flash"));
            Set(lives, "gameOverText", Fader("GameOverText"));
            return lives;
        }

        private static LerpAlpha Fader(string name)
        {
            GameObject obj = new GameObject(name);
            // Each fader's renderer starts disabled, so the fade, flash and game over text begin
            // hidden.
            obj.AddComponent<SpriteRenderer>().enabled = false;
            return obj.AddComponent<LerpAlpha>();
        }

        private static UIAlert Alert(out TextMeshPro title)
        {
            GameObject root = new GameObject("UIAlert");
            // The alert gets an Animation component; its title is returned so tests can read the
            // text it shows.
            root.AddComponent<Animation>();
            title = new GameObject("Title").AddComponent<TextMeshPro>();
            UIAlert alert = root.AddComponent<UIAlert>();
            Set(alert, "titleText", title);
            Set(alert, "contentText", new GameObject("Content").AddComponent<TextMeshPro>());
            return alert;
        }

        private static Cursor MouseCursor()
        {
            // Callers ignore the returned cursor; adding it is what lets the mouse position drive
            // hovering and clicks.
            Cursor cursor = AddCursor();
            return cursor;
        }

        private static void MoveMouseTo(Vector3 world)
        {
            // Camera.main comes from Level, and the camera follows the player, so the same world
            // point can map to a different screen point later; callers convert again before each
            // move.
            Mouse.Position = Camera.main.WorldToScreenPoint(world);
        }

        private static void ClickAt(Vector3 world)
        {
            MoveMouseTo(world);
            // Three frames let the hover register before Confirm is pressed, and one frame after
            // lets the click be handled.
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(1);
        }
    }
}
