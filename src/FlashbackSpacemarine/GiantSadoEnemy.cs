/*
 * Runs a boss fight that takes turns between two attacks, with health shown on a shared health
 * bar. Update calls the Idle and Spiders states each frame, while the hands attack, the belch and
 * death run as coroutines that set the state when they start and end. lastAttackWasBelch picks
 * which attack Idle starts next. rotateArms and shakeScreen, which the coroutines set, drive the
 * per-frame arm sway and camera shake. Hits count down from 1250, and at zero every running
 * sequence is stopped and the death sequence cleans up spiders, arms and the player's frozen
 * movement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class GiantSadoEnemy : MonoBehaviour
    {
        private enum State
        {
            Starting,
            Idle,
            Belching,
            Spiders,
            HandsAttack,
            Dying
        }

        [SerializeField]
        private GameObject spiderSpawnPrefab;

        [SerializeField]
        private Transform spiderSpawnPoint;

        [SerializeField]
        private Transform arms;

        [SerializeField]
        private GiantArmEnemy leftArm;

        [SerializeField]
        private GiantArmEnemy rightArm;

        [SerializeField]
        private Animator headAnim;

        [SerializeField]
        private Animator leftArmAnim;

        [SerializeField]
        private Animator rightArmAnim;

        [SerializeField]
        private AnimatedHit hitEffect;

        [SerializeField]
        private GameObject rootEffect;

        /// <summary>
        /// Starts in Idle; no code in this class sets it to Starting.
        /// </summary>
        private State state = State.Idle;
        private List<SpiderSpawnEnemy> activeSpiders = new List<SpiderSpawnEnemy>();
        private float idleBeforeBelch = 3f;
        private float belchTimer;
        private float idleBeforeHandsAttack = 3.0f;
        private float handsAttackTimer;
        private bool rotateArms = true;
        private float screenShakeTimer;
        private bool shakeScreen;
        private float rotateTimer;
        /// <summary>
        /// Starts true, so the first attack after the opening idle is the hands attack and not the
        /// belch.
        /// </summary>
        private bool lastAttackWasBelch = true;

        private int health = MAX_HEALTH;
        private const int MAX_HEALTH = 1250;

        private void Start()
        {
            CardHealthbar.instance.ShowHealth(1.0f);
        }

        public void HittableHit( SendMessageHittable hittable )
        {
            // Hits during death are ignored so the death coroutine is not started again.
            if (state == State.Dying)
                return;

            health -= 1;
            // Each hit takes one point, so 1250 hits are needed; the health bar gets the remaining
            // fraction, e.g. 1000 health shows 0.8.
            CardHealthbar.instance.ShowHealth(health / (float)MAX_HEALTH);
            hitEffect.Play(true);
            if (health <= 0)
            {
                // Stops any hands or belch sequence still running so it cannot reset state or
                // freeze the player after death starts.
                StopAllCoroutines();
                StartCoroutine(DeathSequence());
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused)
                return;

            switch (state)
            {
                case State.Idle:
                    UpdateIdle();
                    break;
                // Belching and HandsAttack do nothing here because their coroutines move them on.
                case State.Belching:
                    break;
                case State.Spiders:
                    UpdateSpiderState();
                    break;
                case State.HandsAttack:
                    break;
            }

            if (rotateArms)
            {
                UpdateArmRotation();
            }

            if (shakeScreen)
            {
                // Gives a kick of magnitude 0.15 in a random direction every time more than 0.01
                // seconds has built up, so in practice about once per frame.
                UpdateScreenShake( 0.15f, 0.01f );
            }
        }

        private void UpdateScreenShake( float magnitude, float frequency )
        {
            screenShakeTimer += Time.deltaTime;
            if (screenShakeTimer > frequency)
            {
                SpacemarineCameraController.instance.ShakeInDirection(Random.insideUnitCircle.normalized * magnitude);
                screenShakeTimer = 0.0f;
            }
        }

        private void UpdateIdle()
        {
            if (lastAttackWasBelch)
            {
                // Waits idleBeforeHandsAttack (3 s) of idle time before starting the attack; the
                // timer resets so the next idle waits again.
                handsAttackTimer += Time.deltaTime;
                if (handsAttackTimer > idleBeforeHandsAttack)
                {
                    StartCoroutine(HandsAttackSequence());
                    handsAttackTimer = 0.0f;
                }
            }
            else
            {
                belchTimer += Time.deltaTime;
                if (belchTimer > idleBeforeBelch)
                {
                    StartCoroutine(BelchSequence());
                    belchTimer = 0.0f;
                }
            }
        }

        private void UpdateArmRotation()
        {
            rotateTimer += Time.deltaTime;
            // Sways the arms up to 25 degrees each way along a sine with a period of about 6.28
            // seconds, eased with a Lerp.
            float armRot = Mathf.Sin(rotateTimer) * 25.0f;
            Quaternion rot = Quaternion.Euler( 0.0f, 0.0f, armRot );
            arms.rotation = Quaternion.Lerp( arms.rotation, rot, Time.deltaTime * 8.0f );
        }

        private void UpdateSpiderState()
        {
            // Spiders are counted as gone once each entry compares equal to null, as Unity objects
            // do after Destroy. An empty list also passes.
            if (activeSpiders.TrueForAll(x => x == null))
            {
                activeSpiders.Clear();
                state = State.Idle;
                leftArmAnim.SetBool("retracted", false);
                rightArmAnim.SetBool("retracted", false);
            }
        }

        private IEnumerator DeathSequence()
        {
            state = State.Dying;

            CleanupSpiders();

            // Resets the arms and the player freeze in case death comes in the middle of a hands
            // attack.
            leftArm.ClosingIn = rightArm.ClosingIn = false;
            leftArm.SetDeathColliderActive(false);
            rightArm.SetDeathColliderActive(false);
            rotateArms = false;
            Player.instance.Humanoid.UnFreezeMovement();
            rootEffect.SetActive(false);

            leftArmAnim.SetTrigger("dead");
            rightArmAnim.SetTrigger("dead");
            headAnim.SetTrigger("dead");

            shakeScreen = true;

            AudioController.Instance.PlaySound("Raider_Die_HardCore 1");
            // Four white flashes 0.5 s apart, then one more, so about 2 seconds pass before the
            // boss object is destroyed.
            for (int i = 0; i < 4; ++i)
            {
                SpacemarineCameraController.instance.Effects.FadeIn(new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.5f);
                yield return new WaitForSeconds(0.5f);
            }

            SpacemarineCameraController.instance.Effects.FadeIn(new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.5f);
            shakeScreen = false;

            // Hides the shared health bar before the boss object goes away.
            CardHealthbar.instance.gameObject.SetActive(false);

            Destroy( gameObject );
        }

        private IEnumerator HandsAttackSequence()
        {
            state = State.HandsAttack;
            // The attack lasts about 8 seconds in all: 1 s windup, 2 s with the player pulled in
            // and frozen, 1 s pause, then 4 s of closing arms.
            yield return new WaitForSeconds(1.0f);

            leftArm.SetDeathColliderActive(true);
            rightArm.SetDeathColliderActive(true);

            SpacemarineCameraController.instance.Effects.FadeIn(TextColorUtil.PURPLE_COLOR, 0.5f);
            AudioController.Instance.PlaySound("Door_Missing");
            // Pulls the player to the arms' centre and freezes them there, so the arms close on
            // them.
            Player.instance.transform.position = (Vector2)arms.position;
            Player.instance.Humanoid.FreezeMovement();
            rootEffect.SetActive(true);

            yield return new WaitForSeconds(2.0f);

            headAnim.SetBool("handsattack", true);
            AudioController.Instance.PlaySound("rock_thump");

            // The sway stops before the arms close; it starts again only when the attack ends.
            rotateArms = false;

            yield return new WaitForSeconds(1.0f);

            // With 4 seconds of closing and a 2.5 second full close, the arms reach the end unless
            // hits push them back.
            leftArm.ClosingIn = rightArm.ClosingIn = true;
            AudioController.Instance.PlaySound("Sado_HandsIn");
            shakeScreen = true;

            leftArmAnim.SetBool("attacking", true);
            rightArmAnim.SetBool("attacking", true);

            yield return new WaitForSeconds(4.0f);

            AudioController.Instance.PlaySound("guard_break");
            Player.instance.Humanoid.UnFreezeMovement();
            rootEffect.SetActive(false);
            headAnim.SetBool("handsattack", false);
            SpacemarineCameraController.instance.Effects.FadeIn(new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.5f);
            leftArmAnim.SetBool("attacking", false);
            rightArmAnim.SetBool("attacking", false);

            leftArm.ClosingIn = rightArm.ClosingIn = false;
            shakeScreen = false;
            rotateArms = true;

            leftArm.SetDeathColliderActive(false);
            rightArm.SetDeathColliderActive(false);

            // Marks the hands attack as the last one, so the next Idle turn starts a belch.
            lastAttackWasBelch = false;

            state = State.Idle;
        }

        private IEnumerator BelchSequence()
        {
            state = State.Belching;

            // The arms stay retracted until UpdateSpiderState finds all spiders gone.
            leftArmAnim.SetBool("retracted", true);
            rightArmAnim.SetBool("retracted", true);

            yield return new WaitForSeconds(1.0f);
            headAnim.SetTrigger("belch");
            yield return new WaitForSeconds(0.75f);

            AudioController.Instance.PlaySound("Sado_Spiders_Release");
            shakeScreen = true;

            float timer = 0.0f;
            // Spawns one spider every 0.25 s while the timer is below 1.75, giving seven spiders:
            // the timer reads 0, 0.25, ..., 1.5 at each check.
            while (timer < 1.75f)
            {
                yield return new WaitForSeconds(0.25f);
                timer += 0.25f;
                SpawnSpider();
            }

            shakeScreen = false;
            lastAttackWasBelch = true;

            // Leaves the boss in Spiders, where it stays until the spawned spiders are gone.
            state = State.Spiders;
        }

        private void SpawnSpider()
        {
            GameObject spider = Instantiate(spiderSpawnPrefab);
            // The Vector2 cast puts the spider at z = 0.
            spider.transform.position = (Vector2)spiderSpawnPoint.position;
            // Parents the spider to the boss's parent, not to the boss.
            spider.transform.SetParent(transform.parent);

            SpiderSpawnEnemy spawnEnemy = spider.GetComponent<SpiderSpawnEnemy>();
            // Each spider heads for a random point within 7 units of a spot 3 units below the
            // arms.
            Vector2 targetPos = (Vector2)arms.position + (Vector2.down) * 3.0f + Random.insideUnitCircle * 7.0f;
            spawnEnemy.MoveTo( targetPos );

            // Kept in the list so UpdateSpiderState can tell when the wave is over and
            // CleanupSpiders can remove it on death.
            activeSpiders.Add(spawnEnemy);
        }

        private void CleanupSpiders()
        {
            foreach (SpiderSpawnEnemy spider in activeSpiders)
            {
                if (spider != null)
                    Destroy( spider.gameObject );
            }
            activeSpiders.Clear();
        }
    }
}
