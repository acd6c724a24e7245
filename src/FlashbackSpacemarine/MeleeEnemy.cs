/*
 * A close-combat enemy that chases its target once alerted and otherwise leaves behaviour to the
 * base class idle logic. Within meleeRange it switches the arms Animator to attacking. Between
 * that and 3 units it moves at double its cached base speed, and farther out at base speed. The
 * left and right hit handlers apply the melee hit to the target's Hittable and puff blood from
 * that hand for 0.1 seconds. Movement and look are pushed to the nav layer on every unpaused
 * frame, whichever branch ran.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class MeleeEnemy : EnemyAI
    {
        [Header("MeleeEnemy")]
        [SerializeField]
        private float meleeDamage;

        [SerializeField]
        private float meleeRange;

        [SerializeField]
        private Animator armsAnim;

        [SerializeField]
        private ParticleSystem leftHandBlood;
        [SerializeField]
        private ParticleSystem rightHandBlood;

        /// <summary>
        /// Inside this distance but outside meleeRange the enemy moves at double speed.
        /// </summary>
        private const float LUNGE_RANGE = 3.0f;

        private float baseMoveSpeed;

        public float MeleeDamage { get { return meleeDamage; } }

        protected override void Start()
        {
            base.Start();
            // Cached after base.Start so speed changes can always go back to the original value.
            baseMoveSpeed = humanoid.MoveSpeed;
        }

        private void OnAttackHitLeft()
        {
            AttackHit(true);
        }

        private void OnAttackHitRight()
        {
            AttackHit(false);
        }

        private void AttackHit(bool leftHand)
        {
            // Hits whatever Target is at the moment of the hit; no range check is made here.
            Hittable target = Target.GetComponent<Hittable>();
            if (target != null)
            {
                target.OnMeleeHit( this );
            }

            if (leftHand)
            {
                if (leftHandBlood != null)
                {
                    StartCoroutine(EmitForSeconds(leftHandBlood, 0.1f));
                }
            }
            else
            {
                if (rightHandBlood != null)
                {
                    StartCoroutine(EmitForSeconds(rightHandBlood, 0.1f));
                }
            }
        }

        private IEnumerator EmitForSeconds( ParticleSystem p, float seconds )
        {
            // Plays the particles for a short burst and then stops them.
            p.Play();
            yield return new WaitForSeconds(seconds);
            p.Stop();
        }

        private void Update()
        {
            if( InGameOptions.Paused )
                return;

            if (alerted && humanoidTarget != null)
            {
                // A target that is inactive in the hierarchy is not chased. In pixel mode, when
                // the overworld player controller exists, the enemy goes after that controller
                // instead.
                if (!humanoidTarget.gameObject.activeInHierarchy)
                {
                    if( SpacemarineRPGManager.IsPixelMode && FlashbackSorceress.OverworldPlayerController.instance )
                    {
                        moveTarget = FlashbackSorceress.OverworldPlayerController.instance.transform.position;
                        // Blends a point one unit along its velocity with the unit direction to
                        // the target, so it faces between where it moves and where it heads.
                        lookTarget = VelocityTarget + (moveTarget - (Vector2) transform.position).normalized;
                    }
                }
                else
                {
                    Vector2 targetPos = humanoidTarget.transform.position;
                    float distance = Vector2.Distance(targetPos, transform.position);
                    if (distance < meleeRange)
                    {
                        // Inside melee range moveTarget is left unchanged, and the enemy faces the
                        // player instance rather than humanoidTarget.
                        armsAnim.SetBool("Attacking", true);
                        lookTarget = Player.instance.transform.position;
                    }
                    else
                    {
                        if (distance < LUNGE_RANGE)
                        {
                            // With meleeRange 1.5, a target at 2.5 units gives double speed and
                            // one at 4 units gives base speed.
                            humanoid.MoveSpeed = baseMoveSpeed * 2.0f;
                        }
                        else
                        {
                            humanoid.MoveSpeed = baseMoveSpeed;
                        }
                        armsAnim.SetBool("Attacking", false);
                        moveTarget = targetPos;
                        lookTarget = VelocityTarget + (moveTarget - (Vector2)transform.position).normalized;
                    }
                }
            }
            else
            {
                UpdateIdleState();
            }

            // Runs on every unpaused frame, so moveTarget and lookTarget set above take effect in
            // this frame.
            UpdateMoveAndLook();
        }
    }
}
