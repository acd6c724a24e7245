/*
 * Builds in code the scene objects the spacemarine tests drive: a tagged main camera with screen
 * effects, cursor and enemy manager, player and unit hierarchies, shootable locks and hit parts,
 * the giant boss with its healthbar, and guns. Most builders create their object inactive, fill in
 * its components and references, then activate it, so the components' Awake and OnEnable run only
 * once those references are in place. Child lays out the named child transforms the other builders
 * need. BuildScene has to run before AimAt, which looks up the main camera.
 */
using System.Collections.Generic;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
    /// <summary>The spacemarine scenes' objects as the spacemarine tests build them (its RPG section on the sorceress battle).</summary>
    public abstract class SpacemarineTest : SorceressTest
    {
        /// <summary>No dialogue data here: every radio event id is unknown and the sequences go on at once.</summary>
        protected SpacemarineTest()
        {
            EventManager.Initialize(true);
        }

        /// <summary>
        /// Walks the slash-separated path one name at a time. It reuses a direct child of that name
        /// when Find returns one, and otherwise creates it under the current transform with its
        /// local values kept. Overlapping paths share their common part: after "Body/torso", a call
        /// for "Body/torso/legs" adds only legs. The deepest transform is returned.
        /// </summary>
        protected static Transform Child(Transform parent, string path)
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

        protected static void NoErrors()
        {
            // The message lists every collected error on its own line.
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        protected static void AimAt(Vector3 world)
        {
            // Camera.main is the camera tagged MainCamera, so this needs a scene from BuildScene.
            Mouse.Position = Camera.main.WorldToScreenPoint(world);
        }

        /// <summary>
        /// Save id and position come from the caller. The lock is on the Enemy layer with a unit
        /// box collider and an empty list of objects to disable.
        /// </summary>
        protected static DoorLock CellLock(int id, Vector2 position)
        {
            GameObject go = new GameObject("CellLock" + id);
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            DoorLock doorLock = go.AddComponent<DoorLock>();
            doorLock.saveLoadID = id;
            Set(doorLock, "animator", go.AddComponent<Animator>());
            Set(doorLock, "changeMaterials", false);
            Set(doorLock, "disableObjects", new List<GameObject>());
            go.SetActive(true);
            return doorLock;
        }

        /// <summary>
        /// The position is local to parent. Calling it twice with one name reuses the object
        /// through Child but adds a second collider and hittable.
        /// </summary>
        protected static GameObject HitPart(Transform parent, string name, Vector2 localPosition, Vector2 size)
        {
            GameObject go = Child(parent, name).gameObject;
            go.transform.localPosition = localPosition;
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<BoxCollider2D>().size = size;
            go.AddComponent<SendMessageHittable>();
            return go;
        }

        /// <summary>
        /// The unit is activated inside the still-inactive Squad, so nothing in the hierarchy wakes
        /// until the squad, with its SquadManager added, is activated at the end. SetParent keeps
        /// the world position, so the marine stands at position, and weapon may be null.
        /// </summary>
        protected static SmPlayer Marine(Weapon weapon, Vector2 position = default)
        {
            GameObject squad = new GameObject("Squad");
            squad.SetActive(false);
            Humanoid humanoid = Unit("Player", ShooterType.Player, position);
            humanoid.gameObject.layer = LayerMask.NameToLayer("Player");
            humanoid.transform.SetParent(squad.transform, true);
            humanoid.EquippedWeapon = weapon;
            SmPlayer marine = humanoid.gameObject.AddComponent<SmPlayer>();
            Set(humanoid.gameObject.AddComponent<PlayerHittable>(), "regenAnim", humanoid.gameObject.AddComponent<Animator>());
            humanoid.gameObject.SetActive(true);
            squad.AddComponent<SquadManager>();
            squad.SetActive(true);
            return marine;
        }

        /// <summary>
        /// Builds an inactive unit with no gravity, a 0.8-unit root collider, a 0.6-unit torso
        /// collider and the named body parts below it. The caller sets the layer and activates it,
        /// and the name doubles as the speaker id.
        /// </summary>
        protected static Humanoid Unit(string name, ShooterType type, Vector2 position)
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
            Child(go.transform, "Body/torso/left_arm/bicep/fore/hand/hand_sprite").gameObject.AddComponent<SpriteRenderer>();
            Child(go.transform, "Body/torso/right_arm/bicep/fore/hand/hand_sprite").gameObject.AddComponent<SpriteRenderer>();
            Humanoid humanoid = go.AddComponent<Humanoid>();
            humanoid.shooterType = type;
            humanoid.speakerId = name;
            return humanoid;
        }

        protected static ScreenEffects BuildScene(string scene)
        {
            // The camera sits at z = -10, so objects at z = 0 lie in front of it. Its fade
            // sprite's LinearLerpAlpha is handed to the returned ScreenEffects.
            Player.OpenScene(scene);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();
            GameObject fade = new GameObject("FadeScreen");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            ScreenEffects effects = cam.AddComponent<ScreenEffects>();
            Set(effects, "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            cam.AddComponent<SpacemarineCameraController>();
            AddCursor();
            new GameObject("EnemyManager").AddComponent<EnemyManager>();
            return effects;
        }

        /// <summary>The giant boss, held inactive until its phase, with its card healthbar (its Awake hides the bar).</summary>
        protected static (GiantSadoEnemy giant, GameObject head, GameObject bar) Giant(Vector2 position)
        {
            // Five cards 0.5 units apart are set while the bar is still inactive, before its Awake
            // runs.
            GameObject bar = new GameObject("CardHealthbar");
            bar.SetActive(false);
            Set(bar.AddComponent<CardHealthbar>(), "cardObj", Child(bar.transform, "Card").gameObject);
            Set(bar.GetComponent<CardHealthbar>(), "numCards", 5);
            Set(bar.GetComponent<CardHealthbar>(), "cardSpacing", 0.5f);
            bar.SetActive(true);

            GameObject boss = new GameObject("GiantSado");
            // The boss object is left inactive, so none of its components run until a test
            // activates it.
            boss.SetActive(false);
            boss.transform.position = position;
            GiantSadoEnemy giant = boss.AddComponent<GiantSadoEnemy>();
            GameObject head = HitPart(boss.transform, "Head", new Vector2(0f, 5f), new Vector2(3f, 2f));
            head.AddComponent<Animator>();
            head.AddComponent<MaterialSwapper>();
            Transform arms = Child(boss.transform, "Arms");
            GiantArmEnemy[] sides = new GiantArmEnemy[2];
            for (int i = 0; i < 2; i++)
            {
                // i = 0 is the left arm (sign -1) and i = 1 the right. The left arm sits at x = -6
                // with moveStart -6 and moveEnd -1, mirrored on the right.
                float sign = i == 0 ? -1f : 1f;
                Transform arm = Child(arms, i == 0 ? "LeftArm" : "RightArm");
                arm.localPosition = new Vector2(6f * sign, 0f);
                sides[i] = arm.gameObject.AddComponent<GiantArmEnemy>();
                Set(sides[i], "moveStart", 6f * sign);
                Set(sides[i], "moveEnd", 1f * sign);
                Set(sides[i], "defaultArm", Child(arm, "Default").gameObject);
                Set(sides[i], "deathArm", Child(arm, "Death").gameObject);
                Set(sides[i], "deathCollider", Child(arm, "DeathCollider").gameObject);
                HitPart(arm, "Hit", Vector2.zero, new Vector2(1f, 1f));
            }
            Set(giant, "spiderSpawnPoint", head.transform);
            Set(giant, "arms", arms);
            Set(giant, "leftArm", sides[0]);
            Set(giant, "rightArm", sides[1]);
            Set(giant, "headAnim", head.GetComponent<Animator>());
            Set(giant, "leftArmAnim", sides[0].gameObject.AddComponent<Animator>());
            Set(giant, "rightArmAnim", sides[1].gameObject.AddComponent<Animator>());
            Set(giant, "hitEffect", head.AddComponent<AnimatedHit>());
            GameObject root = Child(boss.transform, "RootEffect").gameObject;
            root.SetActive(false);
            Set(giant, "rootEffect", root);
            return (giant, head, bar);
        }

        /// <summary>An automatic shotgun-like gun as the weapon prefabs hold it, with a ray projectile.</summary>
        protected static Weapon Gun(int clipSize, int shotsPerRound)
        {
            return Gun<Weapon>(clipSize, shotsPerRound);
        }

        protected static T Gun<T>(int clipSize, int shotsPerRound) where T : Weapon
        {
            // Gives the gun an inactive one-ray projectile template, a flat accuracy of 1, a 0.5 s
            // reload, a 0.1 s cooldown, speed 30, damage 10 and automatic fire. The views and hand
            // positions exist as children before the component is added.
            GameObject projectile = new GameObject("Projectile");
            projectile.SetActive(false);
            projectile.AddComponent<SpriteRenderer>();
            projectile.AddComponent<RayProjectile>().NumRays = 1;
            GameObject go = new GameObject("Gun");
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>();
            Child(go.transform, "top_view/bullet_spawn_point");
            Child(go.transform, "side_view");
            Child(go.transform, "hand_positions/left");
            Child(go.transform, "hand_positions/right");
            T weapon = go.AddComponent<T>();
            weapon.prefabName = "Gun";
            weapon.ProjectilePrefab = projectile;
            weapon.AccuracyCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            weapon.ClipSize = clipSize;
            weapon.ShotsPerRound = shotsPerRound;
            weapon.AutoFire = true;
            weapon.ReloadDuration = 0.5f;
            weapon.CoolDownDuration = 0.1f;
            weapon.ProjectileSpeed = 30f;
            weapon.BaseDamage = 10f;
            go.SetActive(true);
            return weapon;
        }
    }
}
