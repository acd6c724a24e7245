using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    /// <summary>
    /// Animation controller of a grid unit's art. It plays the unit's walk, attack, hit and death
    /// animations, tints its sprites, puts the mind-control drone on its head, and tells the Unit
    /// above it when an attack has landed.
    /// </summary>
    public class SurvivorAnimationController : CharacterAnimationController
    {
        /// <summary>
        /// Seconds from the start of a melee attack animation to its hit.
        /// </summary>
        [SerializeField]
        private float meleeAttackLength = 0.5f;
        /// <summary>
        /// Seconds from the start of a ranged attack animation to its hit.
        /// </summary>
        [SerializeField]
        private float rangedAttackLength = 0.5f;
        /// <summary>
        /// Sent upwards to the Unit when the attack lands; the skull's is "OnSkullAttackComplete".
        /// </summary>
        [SerializeField]
        private string attackCompleteMessage = "AttackAnimationComplete";
        /// <summary>
        /// The material of a tint, which overlays the colour on the sprites.
        /// </summary>
        [SerializeField]
        private Material tintMaterial;

        private MindControlDrone drone;

        /// <summary>
        /// Walks or stops at the normal walk speed.
        /// </summary>
        public void SetWalking(bool walking)
        {
            SetWalking(walking, 1f);
        }

        /// <summary>
        /// Colours every sprite of the unit: a tint puts the tint material on them, otherwise they
        /// keep their own material. White without a tint is the unit's own look.
        /// </summary>
        public void SetColor(Color c, bool tint = true)
        {
            MaterialSwapper swapper = GetComponent<MaterialSwapper>();
            swapper.SwapMaterial(tint ? tintMaterial : swapper.OriginalMaterial, c, new List<string>());
        }

        /// <summary>
        /// Faces the target and plays the attack; the "rangedweapon" parameter picks the melee or
        /// ranged animation. When the attack lands, the Unit gets attackCompleteMessage.
        /// </summary>
        public void Attack(GridSpace target, bool ranged)
        {
            if (target.transform.position.x != transform.position.x)
            {
                SetFacing(target.transform.position.x < transform.position.x ? Facing.Left : Facing.Right);
            }
            Anim.SetTrigger("attack");
            StartCoroutine(WaitForAttackToLand(ranged ? rangedAttackLength : meleeAttackLength));
        }

        private IEnumerator WaitForAttackToLand(float length)
        {
            yield return new WaitForSeconds(length);
            SendMessageUpwards(attackCompleteMessage);
        }

        public void TakeHit()
        {
            Anim.SetTrigger("takehit");
        }

        /// <summary>
        /// Plays the death; excessiveGore turns on the gory one.
        /// </summary>
        public void Die(bool excessiveGore)
        {
            if (excessiveGore)
            {
                Anim.SetBool("gorydeath", true);
            }
            Anim.SetTrigger("die");
        }

        /// <summary>
        /// Marks the unit as the drone's target: a drone comes down and hovers over its head.
        /// </summary>
        public void DroneTargeted()
        {
            drone = MindControlDrone.SpawnDrone();
            drone.HoverOverHead(HeadSprite());
        }

        /// <summary>
        /// The hovering drone (or a new one) drops onto the head; once it attaches, the unit is
        /// mind-controlled.
        /// </summary>
        public void DronePossessed()
        {
            if (drone == null)
            {
                MindControlDrone.SpawnDrone().HoverThenAttachToHead(HeadSprite());
            }
            else
            {
                drone.AttachToHead(HeadSprite());
            }
            drone = null;
        }

        /// <summary>
        /// Puts a drone on the head at once and the unit in its mind-controlled animations, for a
        /// possessed unit restored from a saved turn.
        /// </summary>
        public void AddDroneToHead()
        {
            MindControlDrone.SpawnDrone().SpawnDirectlyOnHead(HeadSprite());
            OnMindControlled();
        }

        /// <summary>
        /// Switches to the mind-controlled animations.
        /// </summary>
        public void OnMindControlled()
        {
            Anim.SetBool("mindcontrolled", true);
        }

        private SpriteRenderer HeadSprite()
        {
            return GetComponentInChildren<CharacterFace>().GetComponent<SpriteRenderer>();
        }
    }
}
