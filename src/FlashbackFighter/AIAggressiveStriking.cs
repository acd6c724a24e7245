/*
 * An AI fighter that switches between an aggressive phase and a tired phase on one timer. While
 * not tired, it closes to within 3 units and strikes high or mid repeatedly. It answers player
 * strikes within 4 units with a quick matching defense. After 3.25 s (high strikers) or 6.5 s it
 * becomes tired: it jumps back, just blocks, and has auto-defend off. After TiredTime it recovers
 * and jumps back, unless stayTired holds it tired.
 */
using UnityEngine;

namespace FlashbackFighter {
	public class AIAggressiveStriking : AIFighterController {
		
        [SerializeField]
        protected bool strikingHigh;
        [SerializeField]
        private bool stayTired;
        [SerializeField]
        private bool startTired;
        [SerializeField]
        private float jumpBackAmount = 3f;
        protected const float WINDUP_TIME = 0.5f;
        protected const float TIME_TO_TIRED = 6.5f;
        protected float tiredTimer;
        protected bool tired;
        protected float strikeTimer;
        protected float strikeTime;

        protected virtual float TiredTime { get { return 5f; } }


        public bool Tired { get { return tired; } }

        protected override float FightRange { get { return 3f; } }


        protected override void Start() {
            base.Start();
            if (startTired) {
                tired = true;
            }

			HeadRotator rotator = GetComponentInChildren<HeadRotator>();
			rotator.CannotLookBackward = true;
		}

        protected virtual void OnBecomeTired() {
            StopAllCoroutines();
            striking = false;
            hitAnimationBlocked = false;
            tiredTimer = 0f;
            tired = true;
            JumpBack();
        }

        private void JumpBack() {
            if (jumpBackAmount > 0) {
                KnockBack(jumpBackAmount);
            }
        }

        private void StartStrike() {
            // Each strike warns for only 0.2 s and skips the audio warning effect.
            StartCoroutine(WarnThenStrike(strikingHigh ? StrikeType.FastHigh : StrikeType.FastMid, 200f / 1000f, false));
        }

        protected override void OnPlayerStrike(StrikeType type) {
            if (InRange(4f)) {
                if (!tired) {
                    switch(type) {
                        case StrikeType.FastHigh:
                            QuickDefend(DefenseState.Crouching);
                            break;
                        case StrikeType.FastMid:
                            QuickDefend(DefenseState.Blocking);
                            break;
                        case StrikeType.FastLow:
                            QuickDefend(DefenseState.Jumping);
                            break;
                    }
                } else {
                    SetDefenseState(DefenseState.Blocking, true);
                }
            }
        }


        protected virtual void Update() {
            if (InGameOptions.Paused) {
                return;
            }

            SetHeadRotation(strikingHigh ? StrikeType.FastHigh : StrikeType.FastMid);

            // The timer runs in both phases and is reset at each switch, so it measures time spent
            // in the current phase.
            tiredTimer += Time.deltaTime;

            anim.SetBool("tired", tired);
			if (tired) {
                if (face != null && face.eyes != null) {
                    face.eyes.enabled = false;
                    face.eyes.SetBlinking(true);
                    if (stayTired) {
                        // Clearing the eyes reference makes later frames skip this block, so the
                        // eyes stay closed for good.
                        face.eyes = null;
                    }
                }

				if (tiredTimer > TiredTime && !stayTired) {
					tiredTimer = 0f;
					tired = false;
                    if (face != null && face.eyes != null) {
                        face.eyes.enabled = true;
                        face.eyes.SetBlinking(false);
                    }
                    JumpBack();
				}
			} else {
				if (tiredTimer > (strikingHigh ? 3.25f : TIME_TO_TIRED)) {
					OnBecomeTired();
				}

				if (StayInStrikingRange()) {
					if (!striking) {
						strikeTimer += Time.deltaTime;
						// strikeTime starts at 0, so the first strike fires on the first in-range
						// frame with no strike running; after that, strikes are spaced 0.2 s
						// apart.
						if (strikeTimer > strikeTime) {
							StartStrike();
							strikeTimer = 0f;
                            strikeTime = 0.2f;
						}
					}
				}
			}
            autoDefend = !tired;
            preventAnimationInterruption = true;
        }
    }
}
