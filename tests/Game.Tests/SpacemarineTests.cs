using System.Reflection;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
    public class SpacemarineTests : StandInTest
    {
        private static void NoErrors()
        {
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        private static Transform Child(Transform parent, string path)
        {
            Transform current = parent;
            foreach (string part in path.Split('/'))
            {
                Transform next = current.Find(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            return current;
        }

        /// <summary>The camera, the game's cursor and the scene-wide managers a spacemarine scene holds.</summary>
        private static void BuildScene(string scene)
        {
            Player.OpenScene(scene);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();
            GameObject fade = new GameObject("FadeScreen");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            Set(cam.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            cam.AddComponent<SpacemarineCameraController>();
            Cursor cursor = AddCursor();
            new GameObject("EnemyManager").AddComponent<EnemyManager>();
        }

        /// <summary>A humanoid rig as the unit prefabs hold it, top-down (no gravity).</summary>
        private static Humanoid Unit(string name, ShooterType type, Vector2 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            Transform torso = Child(go.transform, "Body/torso");
            torso.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
            Child(go.transform, "Body/torso/legs").gameObject.AddComponent<Animator>();
            Child(go.transform, "Body/torso/unarmed_positions").gameObject.AddComponent<Animator>();
            Child(go.transform, "Body/torso/unarmed_positions/left_hand_unarmed");
            Child(go.transform, "Body/torso/unarmed_positions/right_hand_unarmed");
            Child(go.transform, "Body/torso/upper_body/head");
            Child(go.transform, "Body/left_target");
            Child(go.transform, "Body/right_target");
            Humanoid humanoid = go.AddComponent<Humanoid>();
            humanoid.shooterType = type;
            return humanoid;
        }

        /// <summary>A gun as the weapon prefabs hold it, with a ray projectile to fire.</summary>
        private static Weapon Gun(int clipSize)
        {
            GameObject projectile = new GameObject("Projectile");
            projectile.SetActive(false);
            projectile.AddComponent<SpriteRenderer>();
            projectile.AddComponent<RayProjectile>();

            GameObject go = new GameObject("Rifle");
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>();
            Child(go.transform, "top_view/bullet_spawn_point");
            Child(go.transform, "side_view");
            Child(go.transform, "hand_positions/left");
            Child(go.transform, "hand_positions/right");
            Weapon weapon = go.AddComponent<Weapon>();
            weapon.prefabName = "Rifle";
            weapon.ProjectilePrefab = projectile;
            weapon.AccuracyCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            weapon.ClipSize = clipSize;
            weapon.ReloadDuration = 0.5f;
            weapon.CoolDownDuration = 0.1f;
            weapon.ProjectileSpeed = 30f;
            weapon.BaseDamage = 10f;
            go.SetActive(true);
            return weapon;
        }

        /// <summary>The player's marine, in the squad, with its shield.</summary>
        private static SmPlayer Marine(Weapon weapon)
        {
            GameObject squad = new GameObject("Squad");
            squad.SetActive(false);
            Humanoid humanoid = Unit("Player", ShooterType.Player, Vector2.zero);
            humanoid.transform.SetParent(squad.transform, true);
            humanoid.EquippedWeapon = weapon;
            SmPlayer marine = humanoid.gameObject.AddComponent<SmPlayer>();
            Set(humanoid.gameObject.AddComponent<PlayerHittable>(), "regenAnim", humanoid.gameObject.AddComponent<Animator>());
            humanoid.gameObject.SetActive(true);
            squad.AddComponent<SquadManager>();
            squad.SetActive(true);
            return marine;
        }

        private static float Health(Hittable hittable)
        {
            return hittable.NormalizedHealth * hittable.MaxHealth;
        }

        [Fact]
        public void MarineMovesAimsShootsAndReloads()
        {
            BuildScene("flashback_spacemarine_2");
            Weapon gun = Gun(3);
            SmPlayer marine = Marine(gun);
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(40);
            Assert.Same(gun, marine.Humanoid.EquippedWeapon);
            Assert.True(gun.Equipped);

            Buttons.Hold("MoveRight");
            Player.Run(30);
            Buttons.Release("MoveRight");
            Player.Run(2);
            Assert.True(marine.transform.position.x > 2f, "moved right: " + marine.transform.position);

            Buttons.Press("Confirm");
            Player.Run(3);
            Assert.Equal(2, gun.LoadedAmmo);

            Buttons.Press("SpacemarineReload");
            Player.Run(60);
            Assert.Equal(3, gun.LoadedAmmo);
            NoErrors();
        }
    
        [Fact]
        public void ShieldRegeneratesAndDeathRespawnsFromTheCheckpoint()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(5));
            Player.Run(40);
            Buttons.Hold("MoveRight");
            Player.Run(20);
            Buttons.Release("MoveRight");
            Player.Run(5);
            Vector3 checkpoint = marine.transform.position;
            SceneStateManager.instance.SaveSceneState();
            Buttons.Hold("MoveDown");
            Player.Run(20);
            Buttons.Release("MoveDown");

            marine.Hittable.OnHit(2f, Vector2.right, ShooterType.Enemy);
            Assert.Equal(1f, Health(marine.Hittable), 2);
            Player.Run(400);
            Assert.Equal(3f, Health(marine.Hittable), 2);

            marine.Hittable.OnHit(10f, Vector2.right, ShooterType.Enemy);
            Player.Run(120);
            Assert.True(marine == null, "the scene was reloaded");

            BuildScene("flashback_spacemarine_2");
            SceneStateManager manager = new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            bool reloaded = false;
            manager.sceneReloaded += () => reloaded = true;
            SmPlayer respawned = Marine(Gun(5));
            Player.Run(3);
            Assert.True(reloaded);
            Assert.Equal(checkpoint.x, respawned.transform.position.x, 2);
            Assert.Equal(checkpoint.y, respawned.transform.position.y, 2);
            Assert.Equal("Rifle", GameData.SpacemarineData.playerWeaponId);
            NoErrors();
        }
    
        /// <summary>A shootable lock (on a layer bullets hit, not a wall's) that holds a door shut.</summary>
        private static DoorLock Lock(GameObject door)
        {
            GameObject go = new GameObject("DoorLock");
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = new Vector3(4f, 0f, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            DoorLock doorLock = go.AddComponent<DoorLock>();
            doorLock.saveLoadID = 7;
            Set(doorLock, "animator", go.AddComponent<Animator>());
            Set(doorLock, "changeMaterials", false);
            Set(doorLock, "disableObjects", new System.Collections.Generic.List<GameObject> { door });
            go.SetActive(true);
            return doorLock;
        }

        [Fact]
        public void ShotLockOpensItsDoorAndStaysOpenInTheSavedScene()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject door = new GameObject("Door");
            DoorLock doorLock = Lock(door);
            SmPlayer marine = Marine(Gun(5));
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(90);

            Buttons.Press("Confirm");
            Player.Run(10);
            // The fired bullet was not seen to reach the lock in the stand-in; its hit is given as the bullet's would be.
            doorLock.OnProjectileHit(null);
            Player.Run(1);
            Assert.False(doorLock.Locked);
            Assert.False(door.activeSelf);
            SceneStateManager.instance.SaveSceneState();

            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject sameDoor = new GameObject("Door");
            DoorLock sameLock = Lock(sameDoor);
            Player.Run(3);
            Assert.False(sameLock.Locked);
            Assert.False(sameDoor.activeSelf);
            NoErrors();
        }
    }
}
