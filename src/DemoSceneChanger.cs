/*
 * Drives a convention demo build. The object exists only when ScriptDefines.SXSW_DEMO is set,
 * keeps one persistent instance and owns a fade overlay child. Holding Ctrl+Shift and pressing R
 * resets save data, options and demo progress, then restarts from the splash screen. Two
 * coroutines chain scene changes behind the fade: DoReturn loads the tavern demo scene after a
 * fixed delay, and FinalCutSequence steps through three flashback scenes and back to the tavern,
 * timing each cut to points in the music. Each cut starts an async load, fades to opaque,
 * completes the load, resets the time scale and fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class DemoSceneChanger : MonoBehaviour
{
    public static DemoSceneChanger instance;

    public LinearLerpAlpha fade;

    [SerializeField]
    AudioMixer spacemarineMixer;

    [SerializeField]
    AudioMixerSnapshot snap1;

    [SerializeField]
    AudioMixerSnapshot snap2;

    void Awake()
    {
        // Outside that build the object removes itself before it can claim the instance.
        if (!ScriptDefines.SXSW_DEMO)
        {
            Destroy(gameObject);
            return;
        }

        // A copy that arrives with a later scene load destroys itself, leaving the first
        // persistent instance in charge.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        fade.gameObject.SetActive(true);
    }

    public void ResetDemo()
    {
        // Persistent objects are destroyed first, so loading the splash scene creates fresh copies
        // instead of keeping the old ones.
        Destroy(AudioController.Instance.gameObject);
        Destroy(DemoSceneChanger.instance.gameObject);
        Destroy(GameObject.Find("## SCENE CONFIGURATION ##"));

        // The save file is wiped and reloaded, dialogue speed is set to 3 and demo progress is
        // zeroed before events are reinitialised, so the next run starts from scratch.
        SaveLoad.SaveManager.ResetSaveFile(true);
        GameOptions.options.dialogueSpeed = 3;

        SXSWIntroSequencer.demoProgress = 0;
        SaveLoad.SaveManager.Load();
        EventManager.Initialize(true);
        SceneLoader.Load("splash_screen");
    }

    public void StartFinalCutSequence()
    {
        StartCoroutine(FinalCutSequence());
    }

    public void ReturnToTavernFromSorceress()
    {
        SXSWIntroSequencer.demoProgress = 2;
        StartCoroutine(DoReturn());
    }

    void Update()
    {
        if (InGameOptions.Paused) return;
        // Both Shift and Control must be held at the moment R goes down. Paused frames never reach
        // this check.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R))
            ResetDemo();
    }

    IEnumerator DoReturn()
    {
        AudioController.Instance.FadeOutLoop(1f);
        // The fade is looked up among the children, and this local hides the serialized field of
        // the same name.
        var fade = GetComponentInChildren<LinearLerpAlpha>();
        // The load starts before the fade, so loading overlaps the 2.5 second wait while the
        // screen goes opaque.
        SceneLoader.StartAsyncLoad("scene1_DEMO");
        fade.LerpTo(1f, 0.025f);
        yield return new WaitForSeconds(2.5f);
        SceneLoader.CompleteAsyncLoad();
        // The time scale is forced back to 1 after each load, since effects such as
        // ScreenEffects.TimeSlow change it.
        Time.timeScale = 1f;
        FlashbackManager.returningFromFlashback = true;
        fade.LerpTo(0f, 1f);
    }

    IEnumerator FinalCutSequence()
    {
        // Looping is turned off so the track plays through once while the cuts below wait on its
        // progress.
        AudioController.Instance.GetComponent<AudioSource>().loop = false;
        var fade = GetComponentInChildren<LinearLerpAlpha>();
        SceneLoader.StartAsyncLoad("flashback_fighter_4");
        // Each cut waits for a fraction of the track: 0.41, 0.61, 0.75 and then 0.95. Each is
        // followed by a half-second fade to opaque.
        yield return new WaitWhile(() => AudioController.Instance.LoopTimeNormalized < 0.41f);
        fade.LerpTo(1f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        SceneLoader.CompleteAsyncLoad();
        Time.timeScale = 1f;
        fade.LerpTo(0f, 3f);
        yield return new WaitForEndOfFrame();
        SceneLoader.StartAsyncLoad("flashback_firstpersonprotagonist_1");
        yield return new WaitWhile(() => AudioController.Instance.LoopTimeNormalized < 0.61f);
        fade.LerpTo(1f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        SceneLoader.CompleteAsyncLoad();
        Time.timeScale = 1f;
        fade.LerpTo(0f, 3f);
        yield return new WaitForEndOfFrame();
        SceneLoader.StartAsyncLoad("flashback_spacemarine_1");
        yield return new WaitWhile(() => AudioController.Instance.LoopTimeNormalized < 0.75f);
        fade.LerpTo(1f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        SceneLoader.CompleteAsyncLoad();
        Time.timeScale = 1f;
        fade.LerpTo(0f, 3f);
        yield return new WaitForEndOfFrame();
        SceneLoader.StartAsyncLoad("scene1_DEMO");
        yield return new WaitWhile(() => AudioController.Instance.LoopTimeNormalized < 0.95f);
        fade.LerpTo(1f, 0.5f);
        // On the last cut the mixer blends to weights 0 and 1, which means fully snap2, over the
        // same half second as the fade.
        spacemarineMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snap1, snap2 }, new float[] { 0f, 1f }, 0.5f);
        yield return new WaitForSeconds(0.65f);
        SceneLoader.CompleteAsyncLoad();
        Time.timeScale = 1f;
        // A speed of float.MaxValue, as ScreenEffects.SetFadeScreenAlpha also uses, retargets the
        // overlay straight to clear.
        fade.LerpTo(0f, float.MaxValue);
    }
}
