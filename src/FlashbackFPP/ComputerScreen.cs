/*
 * Runs a puzzle session from a 3D screen. Clicking it locks the player, moves the camera in front
 * of the screen, fades the background music and loads each entry of puzzlesToLoad in turn through
 * PuzzleScene. The coroutine waits for each puzzle to report completion, then closes the screen,
 * returns the camera, restores mixer routing, music and movement, and queues any voice lines.
 * inPuzzle and completed block re-entry and outline highlighting while a session runs and after it
 * ends. Subclasses change the session through OnBeginPuzzleSequence, OpenScreen, CloseScreen and
 * EndPuzzle.
 */
using FlashbackSurvivor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace FlashbackFPP
{
    public class ComputerScreen : Outlined3DInteractable
    {
        [Header("Parameters")]
        [SerializeField]
        private List<string> puzzlesToLoad = new List<string>();
        [SerializeField]
        private AnimationCurve cameraMoveCurve;
        [SerializeField]
        private float viewDistance = 1.5f;
        [SerializeField]
        private bool endImmediately;
        [SerializeField]
        private FirstPersonController.MovementMode movementModeAfter;
        [SerializeField]
        private bool doNotCloseScreen;
        [SerializeField]
        private bool canReopen;

        [Header("References")]
        [SerializeField]
        private Animation screenAnim;
        [SerializeField]
        private Material placeholderMat;
        [SerializeField]
        private Material screenMat;
        [SerializeField]
        private Renderer screenRenderer;

        [Header("Voice Over")]
        [SerializeField]
        private string onStartTriggerVO;
        [SerializeField]
        private bool VOHasPriority = true;
        [SerializeField]
        private string onCompleteTriggerVO;

        [Header("Audio")]
        [SerializeField]
        private bool dontFadeOutMusic;
        [SerializeField]
        private bool resumeMusicAfter;
        [SerializeField, ConditionalHide("resumeMusicAfter")]
        private bool resumeAtSameTime = true;

        /// <summary>
        /// Set by EndPuzzle and cleared by the unload callback. The puzzle loop waits on it before
        /// loading the next scene.
        /// </summary>
        private bool waitingForSceneToUnload;

        private bool inPuzzle;
        public bool InPuzzle => inPuzzle;

        protected bool completed;

        protected override Color InteractColor => TextColorUtil.BLUE_COLOR;

        public override void OnCursorSelectStart()
        {
            if (!completed && !inPuzzle)
            {
                if (!string.IsNullOrEmpty(onStartTriggerVO))
                {
                    VoiceLogManager.instance.QueueVO(onStartTriggerVO, VOHasPriority);
                }
                StartCoroutine(PuzzleSequence());
            }
        }

        public override void OnCursorEnter()
        {
            if (!completed && !inPuzzle)
            {
                base.OnCursorEnter();
            }
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            if (!completed && !inPuzzle)
            {
                base.OnCursorExit(wasDragOff);
            }
        }

        private void StartPuzzle(string puzzleId)
        {
            PuzzleScene.LoadPuzzle(puzzleId);
        }

        /// <summary>
        /// Unloading finishes later through the callback, so callers must wait for
        /// waitingForSceneToUnload to go false before loading another puzzle.
        /// </summary>
        protected virtual void EndPuzzle()
        {
            waitingForSceneToUnload = true;
            SceneLoader.UnloadAdditiveScene(() => waitingForSceneToUnload = false);
        }

        protected virtual void OnBeginPuzzleSequence() { }

        private IEnumerator PuzzleSequence()
        {
            AudioController.Instance.PlaySound("FPP_Open_CodeBlock");

            inPuzzle = true;
            OnBeginPuzzleSequence();
            FPPScene.instance.OnScreenStarted(this);
            // Clears the hover outline by hand, because OnCursorExit is ignored once inPuzzle is
            // set.
            SetColor(Color.black);

            if (!dontFadeOutMusic)
            {
                StartCoroutine(AudioController.Instance.FadeMixerParameter("FPPAudioMixer", "Main BGM", "Main BGM Volume", -80f, 3f));
            }

            Cursor3D.instance.visibleCursor.Hide(false);
            FPPCameraController.instance.OffsetToPosition(transform.position + transform.forward * viewDistance, transform.position, 1f, cameraMoveCurve, false);

            FirstPersonController.instance.LookLocked = true;
            FirstPersonController.instance.SetMoveMode(FirstPersonController.MovementMode.Locked);

            // Gives the 1 s camera move time to finish before the puzzle loads.
            yield return new WaitForSeconds(1f);

            StartPuzzle(puzzlesToLoad[0]);

            AudioController.Instance.SetSFXMixing("FPPAudioMixer", "Screen SFX");

            yield return new WaitForSeconds(0.1f);

            OpenScreen();

            // The loop name and position are read before StopLoop, so resumeMusicAfter can restart
            // the same track, optionally from the same point.
            string cachedLoopId = AudioController.Instance.LoopName;
            float cachedLoopTime = AudioController.Instance.LoopTimeNormalized;
            if (!dontFadeOutMusic)
            {
                AudioController.Instance.StopLoop();
            }

            // Continues when the loaded puzzle reports completion or the debug skip key is held.
            // While PuzzleScene.instance is still null, it keeps waiting.
            yield return new WaitUntil(() => (PuzzleScene.instance != null && PuzzleScene.instance.Completed) || S6Debug.AltSkipKeyHeld());

            if (puzzlesToLoad.Count > 1)
            {
                for (int i = 1; i < puzzlesToLoad.Count; i++)
                {
                    yield return new WaitForEndOfFrame();
                    // The cursor position is saved across the scene swap and restored one frame
                    // after the next puzzle loads.
                    var cursorPos = Cursor.instance.GetInputPosition();

                    // The render texture reference is released before the scene holding it
                    // unloads, and screenMat is put back on the screen after the new puzzle loads.
                    PuzzleScene.instance.DereferenceRenderTexture();

                    EndPuzzle();

                    yield return new WaitUntil(() => waitingForSceneToUnload == false);

                    StartPuzzle(puzzlesToLoad[i]);

                    yield return new WaitForEndOfFrame();
                    Cursor.instance.SetInputPosition(cursorPos);

                    screenRenderer.material = screenMat;

                    yield return new WaitUntil(() => (PuzzleScene.instance != null && PuzzleScene.instance.Completed) || S6Debug.AltSkipKeyHeld());
                }
            }

            if (!doNotCloseScreen)
            {
                yield return StartCoroutine(CloseScreen());
                Cursor3D.instance.visibleCursor.Show();
                EndPuzzle();
            }

            // Runs even when doNotCloseScreen is set; in that case the screen, camera and cursor
            // stay as they are.
            FPPScene.instance.OnScreenCompleted(this);
            if (!doNotCloseScreen)
            {
                FPPCameraController.instance.ReturnToCenter(2, endImmediately);
            }

            AudioController.Instance.SetLoopMixing("FPPAudioMixer", "Main BGM");
            AudioController.Instance.SetSFXMixing("FPPAudioMixer", "Main SFX");

            bool hasOnCompleteVO = !string.IsNullOrEmpty(onCompleteTriggerVO);
            if (hasOnCompleteVO)
            {
                VoiceLogManager.instance.QueueVO(onCompleteTriggerVO, false);
            }

            AudioMixerGroup mainBGM = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Main BGM");
            // The earlier fade to -80 leaves the volume parameter low, so it is set back to 0 here
            // before any music resumes.
            mainBGM.audioMixer.SetFloat("Main BGM Volume", 0f);

            if (resumeMusicAfter)
            {
                AudioController.Instance.SetLoop(cachedLoopId);
                if (resumeAtSameTime)
                {
                    AudioController.Instance.SetLoopTimeNormalized(cachedLoopTime);
                }
                AudioController.Instance.SetLoopVolume(0f, false);

                // The loop starts at zero volume and fades in, with 0.25 instead of 1 as the
                // second argument when a completion voice line was queued.
                AudioController.Instance.FadeInLoop(0.15f, hasOnCompleteVO ? 0.25f : 1f);
            }

            if (!endImmediately)
            {
                yield return new WaitForSeconds(0.55f);
            }
            
            if (!doNotCloseScreen)
            {
                FirstPersonController.instance.LookLocked = false;
            }
            // The movement mode is replaced only if it is still locked, so a mode set elsewhere
            // during the session is kept.
            if (FirstPersonController.instance.MoveLocked)
            {
                FirstPersonController.instance.SetMoveMode(movementModeAfter);
            }
            // With doNotCloseScreen, inPuzzle stays true and look stays locked, so the screen
            // cannot be clicked again. Otherwise canReopen decides whether completed is set.
            if (!doNotCloseScreen)
            {
                inPuzzle = false;
                if (!canReopen)
                {
                    completed = true;
                }
            }
        }

        private void CaptureRenderTexture()
        {
            var rt = screenRenderer.material.mainTexture as RenderTexture;
            if (rt != null)
            {
                placeholderMat.mainTexture = GetRTPixels(rt);
            }
        }

        /// <summary>
        /// ReadPixels copies from RenderTexture.active, so the target is made active for the copy
        /// and the previous active texture is restored afterwards. The result is point-filtered.
        /// </summary>
        private Texture2D GetRTPixels(RenderTexture rt)
        {
            RenderTexture currentActiveRT = RenderTexture.active;
            RenderTexture.active = rt;

            Texture2D tex = new Texture2D(rt.width, rt.height);
            tex.ReadPixels(new Rect(0f, 0f, tex.width, tex.height), 0, 0);
            tex.filterMode = FilterMode.Point;
            tex.Apply();

            RenderTexture.active = currentActiveRT;
            return tex;
        }

        protected virtual void OpenScreen()
        {
            if (screenAnim != null)
            {
                screenAnim.Play("screen_open");
            }
        }

        /// <summary>
        /// With endImmediately, the screen is hidden at once by zero scale and its child light is
        /// switched off, with no wait. Otherwise the close animation gets 0.25 s before the
        /// sequence continues.
        /// </summary>
        protected virtual IEnumerator CloseScreen()
        {
            if (endImmediately)
            {
                screenAnim.transform.localScale = Vector2.zero;
                GetComponentInChildren<Light>().enabled = false;
            }
            else
            {
                if (screenAnim != null)
                {
                    screenAnim.Play("screen_close");
                }

                yield return new WaitForSeconds(0.25f);
            }
        }
    }
}
