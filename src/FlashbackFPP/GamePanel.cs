/*
 * A singleton for the in-game screen that gathers the GameEntity objects under it on Awake and
 * routes code instructions to them by id. Paused is derived from a forced flag, the cursor
 * dropping below the edge marker, or NodesPanel being active, and CanPause false overrides all of
 * these. Update spots changes in Paused and calls SetPaused, which pauses entities, shows the
 * pause UI, beeps and pauses music. Update also eases the old-TV static toward its target.
 * InitialSequence is the intro coroutine, and pause detection is held off while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlashbackFighter;

namespace FlashbackFPP
{
    public class GamePanel : MonoBehaviour
    {
        public static GamePanel instance;

        [SerializeField]
        private Transform panelEdgeMarker;

        /// <summary>
        /// The world Y of the marker. A cursor below this line counts as paused.
        /// </summary>
        public float Edge
        {
            get
            {
                return panelEdgeMarker.transform.position.y;
            }
        }

        private const float PAUSED_SCREEN_DISTORT = 0.05f;

        private float intendedScreenDistort = 0.0f;
        private OLDTVScreen screenEffect;
        private float extraDistortion = 0.0f;

        private List<GameEntity> entities = new List<GameEntity>();

        private bool canPause = true;
        public bool CanPause
        {
            get { return canPause; }
            set { canPause = value; }
        }

        private bool forcedPaused = false;

        public bool Paused
        {
            get
            {
                // For example, with CanPause true, Edge at -1 and the cursor at Y -2, this is true
                // without any forced pause.
                return !CanPause ? false : (forcedPaused || Cursor.instance.transform.position.y < Edge || NodesPanel.instance.Active);
            }
        }

        /// <summary>
        /// The last Paused value handled, so SetPaused only runs on transitions.
        /// </summary>
        private bool wasPaused = false;

        public List<GameEntity> Entities
        {
            get
            {
                return entities;
            }
        }

        [Header("Visual Effects")]
        [SerializeField]
        private LerpAlpha screenFlash;

        [SerializeField]
        private GameObject loadingUI;

        [SerializeField]
        private Animator pauseUI;

        [Header("Spawn Effect")]
        [SerializeField]
        private GameObject spawnEffectPrefab;

        [SerializeField]
        private List<SpriteRenderer> backgroundSpawnedSprites = new List<SpriteRenderer>();

        [SerializeField]
        private float timeBetweenSpawns = 0.25f;

        [Header("Audio")]
        [SerializeField]
        private string bgmId;

        private bool loadingAnimation = false;

        private void Awake()
        {
            instance = this;

            FindEntities();
        }

        private void Start()
        {
            this.screenEffect = FPPGameCameraController.instance.GetComponent<OLDTVScreen>();
            this.pauseUI.gameObject.SetActive(false);
        }

        public void ForcePaused(bool paused)
        {
            this.forcedPaused = paused;
        }

        public void PlayCompletedSequence()
        {
            FPPGameCameraController.instance.WipeAnimation(true);
        }

        public GameEntity GetEntity(string id)
        {
            // Returns the first entity with a matching id, or null. With duplicate ids, later
            // entities can't be reached.
            return entities.Find(x => x.id == id);
        }

        public void ProcessInstruction(CodeInstruction instruction)
        {
            // Instructions for unknown ids are silently ignored.
            GameEntity entity = GetEntity(instruction.entity.id);
            if(entity != null)
            {
                entity.ProcessInstruction(instruction);
            }
        }

        public void OnBlockPlaced()
        {
            // Sets the flash to 25% white and its target alpha to 0.
            this.screenFlash.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.25f));
            this.screenFlash.intendedAlpha = 0.0f;
        }

        public void DistortionFlash()
        {
            // A spike of 1 that Update decays back toward zero.
            this.extraDistortion = 1.0f;
        }

        public void OnBlockRemoved()
        {
            // Writes the static level directly. Update then eases it back toward the intended
            // value.
            this.screenEffect.staticMagnetude = 0.2f;
        }

        private void Update()
        {
            // With options paused, both edge detection and static easing stop. A pause change made
            // then is picked up on the first frame after options close.
            if (InGameOptions.Paused) //don't pause mid pause
                return;

            if (!loadingAnimation)
            {
                // Equivalent to Paused differing from wasPaused.
                if ((this.Paused && !wasPaused) || (!this.Paused && wasPaused))
                {
                    SetPaused(this.Paused);
                }

                // wasPaused is frozen during the intro, so a pause change during it is applied on
                // the first frame afterwards.
                wasPaused = Paused;
            }

            if(this.screenEffect != null)
            {
                // Each frame keeps (1 - 10*deltaTime) of the spike, about 83% at 60 fps. Lerp
                // clamps t, so at a deltaTime of 0.1 or more it drops straight to zero.
                this.extraDistortion = Mathf.Lerp(this.extraDistortion, 0.0f, Time.deltaTime * 10.0f);
                // An active NodesPanel targets zero static, even though it also counts as paused.
                float intended = NodesPanel.instance.Active ? 0.0f : (this.intendedScreenDistort + this.extraDistortion);
                this.screenEffect.staticMagnetude = Mathf.Lerp(this.screenEffect.staticMagnetude, intended, Time.deltaTime * 10.0f);
            }
        }

        private void SetPaused(bool paused)
        {
            intendedScreenDistort = paused ? PAUSED_SCREEN_DISTORT : 0.0f;

            foreach (GameEntity entity in this.entities)
            {
                entity.SetPaused(paused);
            }

            // Only the first call activates the pause UI and fires "start". Later calls only
            // toggle the "paused" bool.
            if (!pauseUI.gameObject.activeSelf)
            {
                pauseUI.gameObject.SetActive(true);
                pauseUI.SetTrigger("start");
            }
            // The UI doesn't show the paused state for forced pauses.
            pauseUI.SetBool("paused", paused && !forcedPaused);

            //don't play sound if we're just doing an ending voting animation
            bool playSound = !NodesPanel.instance.Active && !forcedPaused;

            if (paused)
            {
                // Music is only paused or resumed when this panel has its own bgmId.
                if(!string.IsNullOrEmpty(bgmId))
                {
                    AudioController.Instance.PauseLoop();
                }

                if (playSound)
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("GamePanel_Pause_Beep", 0.25f, 1f, 0.25f);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(bgmId))
                {
                    AudioController.Instance.ResumeLoop();
                }

                if (playSound)
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("GamePanel_Resume_Beep", 0.25f, 1f, 0.25f);
                }
            }
        }

        public IEnumerator InitialSequence()
        {
            //make sure everything is inactive while we do the intro
            loadingAnimation = true;

            List<GameEntity> visibleEntities = new List<GameEntity>();

            foreach (GameEntity entity in this.entities)
            {
                // Only entities inside the camera frame take part in the intro. Ones flagged
                // doNotSetInactiveIntro stay visible but are still re-activated in turn.
                if (FPPGameCameraController.instance.PointIsWithinFrame(entity.transform.position))
                {
                    visibleEntities.Add(entity);

                    if (!entity.doNotSetInactiveIntro)
                    {
                        entity.gameObject.SetActive(false);
                    }
                }
            }

            this.loadingUI.SetActive(true);

            // The steps run one after another. For example, three visible entities with
            // timeBetweenSpawns 0.25 add 0.5 s each, so 1.5 s follow the background effect, plus a
            // 0.5 s hold.
            yield return StartCoroutine(BackgroundSpritesSpawnEffect());
            yield return StartCoroutine(ShowEntities(visibleEntities));
            yield return new WaitForSeconds(0.5f);

            this.loadingUI.SetActive(false);

            StartScreenBGM();

            loadingAnimation = false;
        }

        private void StartScreenBGM()
        {
            AudioController.Instance.SetLoopMixing("FPPAudioMixer", "Screen BGM");
            AudioController.Instance.CrossFadeLoopIfNotPlaying(bgmId);
        }

        private void FindEntities()
        {
            // Runs in Awake. GetComponentsInChildren skips inactive objects by default, and
            // entities created later are never added.
            this.entities = new List<GameEntity>(this.GetComponentsInChildren<GameEntity>());
        }

        private IEnumerator ShowEntities(List<GameEntity> showEntities)
        {
            foreach (GameEntity entity in showEntities)
            {
                yield return new WaitForSeconds(this.timeBetweenSpawns * 2.0f);

                entity.gameObject.SetActive(true);
            }

            yield break;
        }

        private IEnumerator BackgroundSpritesSpawnEffect()
        {
            foreach (SpriteRenderer sr in backgroundSpawnedSprites)
            {
                if (sr != null)
                    sr.enabled = false;
            }

            foreach (SpriteRenderer sprite in backgroundSpawnedSprites)
            {
                if (sprite != null)
                {
                    LerpAlpha lerpAlpha = sprite.GetComponent<LerpAlpha>();
                    // Sprites with a LerpAlpha start fading in from transparent at once, with no
                    // wait. Any other sprite waits timeBetweenSpawns and gets a copied effect
                    // sprite sorted one above it, which is destroyed after 1.25 s. For example,
                    // four such sprites at 0.25 take 1 s.
                    if(lerpAlpha != null)
                    {
                        lerpAlpha.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
                        lerpAlpha.intendedAlpha = 1.0f;
                    }
                    else
                    {
                        yield return new WaitForSeconds(this.timeBetweenSpawns);

                        GameObject effect = Instantiate(this.spawnEffectPrefab);

                        effect.transform.SetParent(sprite.transform.parent);
                        effect.transform.position = sprite.transform.position;
                        effect.transform.localScale = sprite.transform.localScale;
                        effect.transform.rotation = sprite.transform.rotation;

                        SpriteRenderer effectSR = effect.GetComponent<SpriteRenderer>();
                        effectSR.sortingLayerName = sprite.sortingLayerName;
                        effectSR.sortingOrder = sprite.sortingOrder + 1;
                        effectSR.sprite = sprite.sprite;
                        effectSR.flipX = sprite.flipX;
                        effectSR.flipY = sprite.flipY;

                        Destroy(effect, 1.25f);
                    }

                    // Each sprite is shown only after its own fade or effect has started.
                    sprite.enabled = true;
                }
            }

            yield break;
        }
    }
}
