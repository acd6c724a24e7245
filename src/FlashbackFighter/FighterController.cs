/*
 * Runs one fighter in a side-on duel, for either the player or the AI. Strike picks an animation,
 * and HitOpponent then delays a call to the opponent's TakeHit. TakeHit checks the defender's
 * crouch, jump or block state against the strike type, and only an unavoided hit reaches OnHit.
 * OnHit subtracts damage, updates the health bar and combo counter, and then either knocks the
 * fighter out or flashes, shakes and knocks it back. Short coroutines share the inputLocked and
 * hitAnimationBlocked flags. SetOpponent must be called on both fighters before most range, damage
 * and facing logic works.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

namespace FlashbackFighter
{
    public class FighterController : MonoBehaviour
    {
        /// <summary>
        /// Unstoppable gets no dodge rule in TakeHit and no defense value in CalculateHitDamage.
        /// Only autoDefend stops it.
        /// </summary>
        public enum StrikeType
        {
            FastHigh,
            FastMid,
            FastLow,
            Unstoppable
        }

        public enum DefenseState
        {
            None,
            Jumping,
            Blocking,
            Crouching
        }

        public bool isPlayer;
        public bool rightSide;
        /// <summary>
        /// Consumed by the next Strike, which clears it and plays the super punch in place of the
        /// normal strike.
        /// </summary>
        [HideInInspector]
        public bool doSuperPunchNext;
        [Header("Character")]
        public string name;
        [Header("References")]
        public Transform highHitMarker;
        public Transform handHitMarker;
        public Transform footHitMarker;
        public Transform blockMarker;
        /// <summary>
        /// Assigned only through SetOpponent. Damage, range, facing and KO checks all read the
        /// opponent's fields.
        /// </summary>
        protected FighterController opponent;
        public Animator anim;
        [SerializeField]
        protected CharacterFace face;
        [Header("Stats")]
        public DamageStats damageStats;
        public float moveSpeed;
        public float attackRange;
        [SerializeField]
        protected float maxHealth;
        protected float currentHealth;
        protected bool hitLastStrike;
        /// <summary>
        /// A single shared flag. It is set by LockInput, by every frame of a knockback, and cleared
        /// by whichever of these finishes first.
        /// </summary>
        protected bool inputLocked;
        protected bool autoDefend;
        /// <summary>
        /// True for 0.30 s after this fighter strikes, so that being hit during its own attack does
        /// not replace the attack animation.
        /// </summary>
        protected bool hitAnimationBlocked;
        [SerializeField]
        protected bool preventAnimationInterruption;
        [SerializeField]
        [ConditionalHide("preventAnimationInterruption")]
        protected bool alwaysPreventAnimInterrupt;
        protected DefenseState defenseState;
        protected CameraController camController;
        public event Action<StrikeType> TakeHitEvent;
        public event Action<DefenseState> DefendEvent;
        public event Action StartSuperPunch;

        public float NormalizedHealth
        {
            get
            {
                return currentHealth / maxHealth;
            }
        }

        public bool KnockedOut
        {
            get
            {
                return currentHealth <= 0f;
            }
        }

        public bool OneHitFromKO
        {
            get
            {
                // Threshold is 1.5 times the opponent's largest attack. For example, a max attack
                // of 10 gives true at 15 health or less. Always false with no opponent.
                return !(opponent == null) && currentHealth <= opponent.damageStats.GetMaxAttackDamage(opponent.isPlayer) * 1.5f;
            }
        }

        public float JumpAirTime
        {
            get
            {
                float num = 1f;
                // The boots patch multiplies the base 0.85 s. A magnitude of 1.2 gives 1.02 s in
                // the air before DoJump ends the jump.
                if (isPlayer && GameData.FighterData.HasPatchOfType(PatchType.SpecialBoots))
                {
                    num = GameData.FighterData.GetPatchMagnitude(PatchType.SpecialBoots);
                }
                return 0.85f * num;
            }
        }

        private CharacterFace.Emotion baseEmotion;
        public CharacterFace.Emotion FaceEmotion
        {
            get
            {
                return baseEmotion;
            }
            set
            {
                // The new emotion is shown only when the face is currently showing the base one,
                // so a temporary emote is not cut short. DoFaceEmote restores baseEmotion
                // afterwards and so picks up the new value. With no face, nothing is stored.
                if (face != null)
                {
                    if (baseEmotion == face.GetEmotion())
                    {
                        face.SetEmotion(value);
                    }
                    baseEmotion = value;
                }
            }
        }

        protected const float HIT_DELAY = 0.06f;
        public const float COMBO_DAMAGE_MODIFIER = 3f;

        private float LeftArenaBound
        {
            get
            {
                // Movement and knockback clamp x between this and RightArenaBound.
                return -7.5f;  
            }
        }

        private float RightArenaBound
        {
            get
            {
                return 7.5f;    
            }
        }

        public bool Crouching
        {
            get
            {
                return defenseState == DefenseState.Crouching;
            }
        }

        public bool Blocking
        {
            get
            {
                return defenseState == DefenseState.Blocking;
            }
        }

        public bool Jumping
        {
            get
            {
                return defenseState == DefenseState.Jumping;
            }
        }

        private void Awake()
        {
            currentHealth = maxHealth;
            camController = FindObjectOfType<CameraController>();
            // Fighters without a separate high marker show high hit effects at the hand marker.
            if (highHitMarker == null)
            {
                highHitMarker = handHitMarker;
            }
        }

        protected virtual void Start()
        {
        }

        private void OnEnable()
        {
            defenseState = DefenseState.None;
        }

        public void UnlockInput()
        {
            inputLocked = false;
        }

        public void RefillHealth()
        {
            currentHealth = maxHealth;
            ShowCurrentHealth();
        }

        public void ResetPosition()
        {
            // Both the rest position and the lerp target are moved to the current spot, so
            // LerpPosition does not pull the fighter back.
            GetComponent<LerpPosition>().originalPos = transform.position;
            GetComponent<LerpPosition>().Position = transform.position;
        }

        public void ChangePosition(Vector2 moveAmount, bool useLocalPosition = false)
        {
            var posLerp = GetComponent<LerpPosition>();
            if (useLocalPosition)
            {
                // Offsets are added to intendedPos, the lerp's target, rather than to the current
                // position. Repeated calls therefore accumulate even before the lerp catches up.
                posLerp.LocalPosition = posLerp.intendedPos + moveAmount;
            }
            else
            {
                posLerp.Position = posLerp.intendedPos + moveAmount;
            }
        }

        public void SetOpponent(FighterController opponent)
        {
            this.opponent = opponent;
        }

        private void CheckEndCombo()
        {
            // A combo is counted only against the non-player, so only its avoided hits end the
            // combo.
            if (!isPlayer)
            {
                if (ComboTextUI.instance != null)
                {
                    ComboTextUI.instance.EndCombo();
                }
            }
        }

        private float CalculateHitDamage(StrikeType strikeType)
        {
            float opponentDefense = 0f;
            // The defense value is read from this fighter's own stats for the zone struck.
            // Unstoppable falls through and keeps 0 defense.
            switch (strikeType)
            {
                case StrikeType.FastHigh:
                    opponentDefense = damageStats.topDefense;
                    break;
                case StrikeType.FastMid:
                    opponentDefense = damageStats.midDefense;
                    break;
                case StrikeType.FastLow:
                    opponentDefense = damageStats.bottomDefense;
                    break;
            }

            if (opponent == null)
            {
                return 0f;
            }
            float comboMod = 1f;
            // The combo multiplier applies only when the attacker is the player.
            if (ComboTextUI.instance != null && ComboTextUI.instance.ReachedComboTier && opponent.isPlayer)
            {
                comboMod = COMBO_DAMAGE_MODIFIER;
            }
            float rawDamage = opponent.damageStats.GetAttackDamage(opponent.isPlayer, strikeType) * comboMod;
            if (opponent == null || rawDamage == 0f)
            {
                return 0f;
            }
            // Example: defense 0.25 and base damage 8 in combo tier gives 8 × 3 = 24. Then (1 −
            // 0.25) × 24 = 18, and the random term adds 0 to 0.5, so 18 to 18.5 is taken from
            // health.
            return (1f - opponentDefense) * rawDamage + (UnityEngine.Random.value * 0.5f);
        }

        public bool TakeHit(StrikeType type, float knockBack = 0f)
        {
            // The checks run in order. Crouch avoids high strikes, jump avoids low ones, and block
            // avoids mid ones. Returns false when the hit is avoided, which tells
            // WaitThenHitOpponent to show no hit effect.
            if (Crouching && type == StrikeType.FastHigh)
            {
                CheckEndCombo();
                if (DefendEvent != null)
                {
                    DefendEvent(DefenseState.Crouching);
                }

                return false;
            }

            if (Jumping && type == StrikeType.FastLow)
            {
                CheckEndCombo();
                if (DefendEvent != null)
                {
                    DefendEvent(DefenseState.Jumping);
                }
                return false;
            }

            // By operator precedence this reads autoDefend || (Blocking && FastMid &&
            // !inputLocked). autoDefend blocks every type, Unstoppable included, even while input
            // is locked.
            if (autoDefend || Blocking && type == StrikeType.FastMid && !inputLocked)
            {
                if (Blocking && !preventAnimationInterruption)
                {
                    anim.SetTrigger("block");
                    // Brief input lock so the block animation plays out before the next action.
                    StartCoroutine(LockInput(0.25f));
                }

                if (blockMarker != null && !preventAnimationInterruption)
                {
                    HitEffect.BlockAt(blockMarker.position, !rightSide);
                }

                CheckEndCombo();
                if (DefendEvent != null)
                {
                    DefendEvent(DefenseState.Blocking);
                }
                return false;
            }
            
            OnHit(type, knockBack);
            return true;
        }

        private Coroutine hitEffectsRoutine;
        public void HitFlashEffect()
        {
            // Restarting stops any flash already running, so a rapid second hit begins a fresh
            // 0.15 s red tint.
            if (hitEffectsRoutine != null)
            {
                StopCoroutine(hitEffectsRoutine);
            }
            hitEffectsRoutine = StartCoroutine(DoHitEffects());
        }

        protected virtual void OnHit(StrikeType type, float knockBack = 0f)
        {
            switch (type)
            {
                case StrikeType.FastHigh:
                    // Hit reactions are skipped while this fighter's own strike is in progress
                    // (see StopHitAnimation).
                    if (!hitAnimationBlocked)
                    {
                        anim.SetTrigger("takehitHigh");
                        anim.Play("takehit high");
                    }
                    break;
                case StrikeType.FastMid:
                    if (!hitAnimationBlocked)
                    {
                        anim.SetTrigger("takehitMid");
                        anim.Play("takehit mid");
                    }
                    break;
                case StrikeType.FastLow:
                    if (!hitAnimationBlocked)
                    {
                        anim.SetTrigger("takehitLow");
                        anim.Play("takehit low");
                    }
                    break;
            }

            if (ComboTextUI.instance)
            {
                // A hit on the AI extends the player's combo at the AI's position. A hit on the
                // player ends it.
                if (!isPlayer)
                {
                    ComboTextUI.instance.IncrementCombo(this.transform.position);
                }
                else
                {
                    ComboTextUI.instance.EndCombo();
                }
            }

            // Health is clamped at zero, so NormalizedHealth stays within 0 to 1 when maxHealth is
            // positive.
            currentHealth = Mathf.Max(currentHealth - CalculateHitDamage(type), 0f);
            ShowCurrentHealth();

            if (currentHealth <= 0f)
            {
                KnockOut();
            }
            else
            {
                HitFlashEffect();
                // A knocked-out fighter gets no flash or knockback. TakeHitEvent below still fires
                // in both cases.
                if (knockBack > 0f)
                {
                    KnockBack(knockBack);
                }
            }

            if (TakeHitEvent != null)
            {
                TakeHitEvent(type);
            }
        }

        protected void ShowCurrentHealth()
        {
            if (HealthBarUI.instance)
            {
                HealthBarUI.instance.SetHealth(!rightSide, currentHealth / maxHealth);
            }
        }

        private void KnockOut()
        {
            if (FightSequencer.instance != null)
            {
                // The argument is true when the non-player was knocked out.
                FightSequencer.instance.EndRound(!isPlayer);
            }
            AudioController.Instance.PlaySound("knockout");

            var headRotator = GetComponentInChildren<HeadRotator>();
            if (headRotator != null)
            {
                headRotator.enabled = false;
            }

            var dialogueSpeaker = GetComponent<DialogueSpeaker>();
            if (dialogueSpeaker != null)
            {
                dialogueSpeaker.Interrupt(false);
            }

            if (face != null)
            {
                face.SetEmotion(CharacterFace.Emotion.Quiet);
                if (face.eyes != null)
                {
                    face.eyes.enabled = false;
                    face.eyes.SetBlinking(true);
                }
            }

            if (opponent != null)
            {
                opponent.FaceEmotion = CharacterFace.Emotion.Calm;
            }

            OnKO();

            anim.SetTrigger("KO");
            // Disabling the component also cancels hits this fighter has already queued, because
            // WaitThenHitOpponent checks this.enabled.
            this.enabled = false;
        }

        protected virtual void OnKO()
        {
        }

        private IEnumerator DoHitEffects()
        {
            var hittable = anim.GetComponent<HittableCharacterAnimationController>();
            if (hittable != null)
            {
                float shakeMagnitude = 0.05f;
                if (!isPlayer && ComboTextUI.instance != null)
                {
                    // Shake grows with the combo. A combo of 2 gives 2/4 × 0.1 = 0.05, 0 gives the
                    // minimum 0.02, and 4 or more gives the cap of 0.1.
                    shakeMagnitude = Mathf.Clamp(ComboTextUI.instance.combo / 4f * 0.1f, 0.02f, 0.1f);
                }
                camController.ShakeCamera(shakeMagnitude, 0.05f, float.MaxValue, 0.1f);
                hittable.SetColorRed();
                yield return new WaitForSeconds(0.15f);
                hittable.SetColorDefault();
            }
            // The angry face runs after the red flash ends, or at once when there is no hittable
            // controller.
            faceEmoteRoutine = StartCoroutine(DoFaceEmote(CharacterFace.Emotion.Angry));

            yield break;
        }

        private Coroutine faceEmoteRoutine;
        private IEnumerator DoFaceEmote(CharacterFace.Emotion emotion)
        {
            if (face != null)
            {
                // Neither step overrides the quiet face set by KnockOut if the fighter is knocked
                // out within the 0.15 s.
                if (!KnockedOut)
                {
                    face.SetEmotion(emotion);
                }
                yield return new WaitForSeconds(0.15f);
                if (!KnockedOut)
                {
                    face.SetEmotion(baseEmotion);
                }
            }
            yield break;
        }

        private Coroutine knockBackRoutine;
        public void KnockBack(float distance)
        {
            // A knockback cut short mid-arc drops the fighter back to its saved ground height
            // before the new one begins.
            if (isKnockingBack && knockBackRoutine != null)
            {
                StopCoroutine(knockBackRoutine);
                transform.position = new Vector3(transform.position.x, preKnockBackY, transform.position.z);
            }
            knockBackRoutine = StartCoroutine(DoKnockBack(distance));
        }

        /// <summary>
        /// Stops a knockback early and restores ground height, input and position lerping, as if it
        /// had ended normally.
        /// </summary>
        protected void InterruptKnockBack()
        {
            if (isKnockingBack && knockBackRoutine != null)
            {
                StopCoroutine(knockBackRoutine);
                EndKnockback();
                isKnockingBack = false;
            }
        }

        private void EndKnockback()
        {
            var pos = GetComponent<LerpPosition>();
            // Returns to the height saved at the start, then re-enables LerpPosition with its
            // target at the current spot so it does not tug the fighter back.
            transform.position = new Vector3(transform.position.x, preKnockBackY, transform.position.z);
            inputLocked = false;
            pos.enabled = true;
            pos.Position = transform.position;
        }

        private bool isKnockingBack = false;
        private float preKnockBackY = 0f;

        private IEnumerator DoKnockBack(float distance)
        {
            isKnockingBack = true;
            var pos = GetComponent<LerpPosition>();
            // LerpPosition is switched off so it does not fight the direct transform moves below.
            pos.enabled = false;
            anim.SetTrigger("takehitMid");
            Vector2 newPosition = transform.position;
            // A right-side fighter is pushed toward +x, away from an opponent on its left. The
            // target is clamped to the arena, so a fighter already at the edge skips the loop
            // entirely.
            newPosition += Vector2.right * distance * (rightSide ? 1 : -1);
            newPosition = new Vector2(Mathf.Clamp(newPosition.x, LeftArenaBound, RightArenaBound), newPosition.y);
            float originalX = transform.position.x;

            preKnockBackY = transform.position.y;
            while ((rightSide && newPosition.x > transform.position.x) || (!rightSide && newPosition.x < transform.position.x))
            {
                inputLocked = true;
                var currentDist = Mathf.Abs(newPosition.x - transform.position.x);
                var fullDist = Mathf.Abs(newPosition.x - originalX);
                // Progress runs from 0 to 1. In the loop fullDist is never zero, because the loop
                // only runs when the target differs from the starting x.
                var normalizedDist = 1 - currentDist/fullDist;
                // move up in a quick arc
                var yAdjust = Mathf.Sin(normalizedDist * Mathf.PI) * 0.5f;
                var xAdjust = Time.deltaTime * 10f * (rightSide ? 1f : -1f);
                transform.position = new Vector3(transform.position.x + xAdjust, preKnockBackY + yAdjust, transform.position.z);
                yield return new WaitForEndOfFrame();
            }
            // Snaps exactly onto the target, because the last frame's step can overshoot it.
            transform.position = newPosition;
            EndKnockback();
            isKnockingBack = false;
            yield break;
        }

        protected virtual void SetDefenseState(DefenseState newState, bool endState = false)
        {
            switch (newState)
            {
                case DefenseState.Blocking:
                    break;
                case DefenseState.Jumping:
                    if (endState)
                    {            
                        anim.SetBool("jumping", false);
                        // DoJump is started by name so that it can be stopped by name here.
                        StopCoroutine("DoJump");
                    }
                    else
                    {
                        if (!preventAnimationInterruption)
                        {
                            anim.SetBool("jumping", true);
                            anim.SetTrigger("jump");

                            AudioController.Instance.PlaySoundAtLimitedFrequency("swish2", 0.1f, 1.25f, (isPlayer ? 0.6f : 0.2f));
                            // DoJump ends the jump after JumpAirTime.
                            StartCoroutine("DoJump");
                        }
                    }
                    break;
                case DefenseState.Crouching:
                    if (endState)
                    {
                        anim.SetBool("crouching", false);
                    }
                    else
                    {
                        if (!preventAnimationInterruption)
                        {
                            anim.SetBool("crouching", true);
                            anim.SetTrigger("crouch");

                            AudioController.Instance.PlaySoundAtLimitedFrequency("swish2", 0.1f, 0.75f, (isPlayer ? 0.6f : 0.2f));
                        }
                    }
                    break;
            }

            
            // Ending a state clears it only if that state is current. So releasing block while
            // crouching leaves the crouch in place.
            if (endState)
            {
                if (defenseState == newState)
                {
                    defenseState = DefenseState.None;
                }
            }
            else
            {
                defenseState = newState;
            }
        }

        private IEnumerator DoJump()
        {
            yield return new WaitForSeconds(JumpAirTime);
            SetDefenseState(DefenseState.Jumping, true);
            yield break;
        }

        protected void SetFacing()
        {
            if (opponent != null)
            {
                // Side is recomputed every call from x positions. Flipping the first child's x
                // scale mirrors the sprite.
                rightSide = transform.position.x > opponent.transform.position.x;
            }
            transform.GetChild(0).localScale = new Vector2(rightSide ? -1f : 1f, 1f);

            var headRotator = GetComponentInChildren<HeadRotator>();
            if (headRotator != null)
            {
                headRotator.facingLeft = rightSide;
            }
        }

        protected void Move(bool moveLeft, bool moveRight, bool useLocalPosition = false)
        {
            // Locked input or crouching stops movement, but the block state and facing below are
            // still updated.
            if (!inputLocked && !Crouching)
            {
                bool opponentKOed = isPlayer && FightSequencer.instance && FightSequencer.instance.MatchIsOver();
                // Casting counts like a finished match. Backward walking is not animated, and
                // retreat is not slowed.
                if (opponent != null && opponent is AIChandrelle && ((AIChandrelle)opponent).Casting)
                {
                    opponentKOed = true;
                }
                if (rightSide)
                {
                    // Forward means toward the opponent. Holding both keys sets neither animation.
                    anim.SetBool("movingforward", !moveRight && moveLeft);
                    anim.SetBool("movingback", !moveLeft && moveRight);
                }
                else
                {
                    anim.SetBool("movingforward", moveRight && !moveLeft);
                    anim.SetBool("movingback", moveLeft && !moveRight);
                }

                if (opponentKOed)
                {
                    anim.SetBool("movingback", false);
                }
                Vector2 movementVector = Vector2.zero;

                float speedMultiplier = 1f;
                // if we have the special boots patch, increase move speed multiplier
                if (isPlayer && GameData.FighterData.HasPatchOfType(PatchType.SpecialBoots))
                {
                    speedMultiplier = GameData.FighterData.GetPatchMagnitude(PatchType.SpecialBoots);
                }

                // Local-position moves ignore the arena bounds.
                if (moveRight && (transform.position.x < RightArenaBound || useLocalPosition))
                {
                    if (!opponentKOed)
                    {
                        // Moving away from the opponent halves speed. For a left-side fighter,
                        // moving left gives 0.5 × moveSpeed, times any boots multiplier. With both
                        // keys held, the two vectors cancel.
                        speedMultiplier *= rightSide ? 0.5f : 1f;
                    }

                    movementVector += Vector2.right * moveSpeed * Time.deltaTime;
                }
                if (moveLeft && (transform.position.x > LeftArenaBound || useLocalPosition))
                {
                    if (!opponentKOed)
                    {
                        speedMultiplier *= rightSide ? 1f : 0.5f;
                    }

                    movementVector += Vector2.left * moveSpeed * Time.deltaTime;
                }

                ChangePosition(movementVector * speedMultiplier, useLocalPosition);
            }
            
            if (IsPerformingBlock(moveLeft, moveRight))
            {
                if (!Crouching && !Jumping)
                {
                    SetDefenseState(DefenseState.Blocking);
                }
            }
            else
            {
                SetDefenseState(DefenseState.Blocking, true);
            }

            SetFacing();
        }

        protected virtual bool IsPerformingBlock(bool moveLeft, bool moveRight)
        {
            // Blocking means holding the direction away from the opponent.
            return (moveLeft && !rightSide) || (moveRight && rightSide);
        }

        protected virtual bool InteractableBlockingStrike()
        {
            // True while the cursor is over an interactable.
            return Cursor.instance.CurrentInteractable != null;
        }

        protected virtual bool Strike(StrikeType type)
        {
            // Fails while input is locked or once the opponent is knocked out. It returns true as
            // soon as a strike starts, even if it is out of range and cannot land.
            if (!inputLocked && (opponent == null || !opponent.KnockedOut))
            {
                if (!Crouching)
                {
                    // A crouching strike keeps the crouch. Any other strike drops jump or block.
                    defenseState = DefenseState.None;
                }
                if (faceEmoteRoutine != null)
                {
                    StopCoroutine(faceEmoteRoutine);
                }
                faceEmoteRoutine = StartCoroutine(DoFaceEmote(CharacterFace.Emotion.Quiet));
                StartCoroutine(LockInput(0.25f));
                StartCoroutine(StopHitAnimation(0.30f));
                if (doSuperPunchNext)
                {
                    doSuperPunchNext = false;
                    anim.SetTrigger("superpunch");
                    // The super punch lands after 0.16 s instead of the normal 0.06 s, with the
                    // strike type it was called with.
                    HitOpponent(type, 0f, 0.16f);
                    StartSuperPunch();
                }
                else
                {
                    // The trigger name is built from the enum name, for example "strikeFastHigh".
                    anim.SetTrigger("strike" + type.ToString());
                    HitOpponent(type, 0f, HIT_DELAY);
                    PlayStrikeSound(type);
                }

                return true;
            }

            return false;
        }

        protected void HitOpponent(StrikeType type, float knockBack = 0f, float hitDelay = HIT_DELAY)
        {
            // Range is judged when the strike starts, not when it lands. InRange dereferences the
            // opponent, so the null check comes first.
            if (opponent != null && InRange(attackRange))
            {
                StartCoroutine(WaitThenHitOpponent(type, knockBack, hitDelay));
            }
        }

        private IEnumerator WaitThenHitOpponent(StrikeType type, float knockBack, float hitDelay)
        {
            yield return new WaitForSeconds(hitDelay);
            if (this.enabled && opponent != null)
            {
                HitEffect hit = null;
                if (opponent.TakeHit(type, knockBack))
                {
                    switch (type)
                    {
                        case StrikeType.FastHigh:
                            // The effect is placed at this fighter's marker for the zone struck.
                            // Unstoppable uses the opponent's position.
                            hit = HitEffect.HitAt(highHitMarker.position, !rightSide);
                            break;
                        case StrikeType.FastMid:
                            hit = HitEffect.HitAt(handHitMarker.position, !rightSide);
                            break;
                        case StrikeType.FastLow:
                            hit = HitEffect.HitAt(footHitMarker.position, !rightSide);
                            break;
                        case StrikeType.Unstoppable:
                            hit = HitEffect.HitAt(opponent.transform.position, !rightSide);
                            break;
                    }
                    hitLastStrike = true;
                }
                else
                {
                    hitLastStrike = false;
                }

                if (isPlayer && ComboTextUI.instance != null && hit != null)
                {
                    // Player hit effects scale with the combo. A combo of 2 gives 0.9 + 2/4 × 0.4
                    // = 1.1, clamped to 0.9–1.3.
                    hit.transform.localScale *= Mathf.Clamp(0.9f + ComboTextUI.instance.combo / 4f * 0.4f, 0.9f, 1.3f);
                }
            }
            yield break;
        }

        public bool InRange(float range)
        {
            return Vector2.Distance(transform.position, opponent.transform.position) < range;
        }

        protected void PlayStrikeSound(StrikeType type)
        {
            switch (type)
            {
                case StrikeType.FastHigh:
                    // Each type gets a pitch band of 0.1 width: high 1.25–1.35, mid 1.0–1.1, low
                    // 0.75–0.85. Unstoppable plays no swish.
                    AudioController.Instance.PlaySoundWithPitch("swish", (1.25f + UnityEngine.Random.value * 0.1f), 1f);
                    break;
                case StrikeType.FastMid:
                    AudioController.Instance.PlaySoundWithPitch("swish", (1f + UnityEngine.Random.value * 0.1f), 1f);
                    break;
                case StrikeType.FastLow:
                    AudioController.Instance.PlaySoundWithPitch("swish", (0.75f + UnityEngine.Random.value * 0.1f), 1f);
                    break;
            }
        }

        private IEnumerator LockInput(float lockTime)
        {
            inputLocked = true;
            yield return new WaitForSeconds(lockTime);
            // Overlapping locks are not counted, so this clears the flag even if another lock is
            // still running.
            inputLocked = false;
            yield break;
        }

        protected IEnumerator StopHitAnimation(float seconds)
        {
            hitAnimationBlocked = true;
            yield return new WaitForSeconds(seconds);
            hitAnimationBlocked = false;
            yield break;
        }
    }
}
