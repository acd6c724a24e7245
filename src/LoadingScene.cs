/*
 * Boots the game's shared systems when the loading scene starts and streams sound assets in the
 * background. When loading reports completion, it fades and switches to either the brightness
 * setup or the splash scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SaveLoad;

public class LoadingScene : MonoBehaviour 
{
    private AsyncOperation loadingOp;

    [SerializeField]
    private AudioVolumeSetter audioData;

    [SerializeField]
    private LerpAlpha fade;

    [SerializeField]
    private GameObject textParent;

    private void Start()
    {
        SceneLoader.Initialize();
        EventManager.Initialize(false);
        SaveManager.Load();
        // Options are loaded before the gamma refresh and volume assignment below, so both use the
        // stored settings rather than defaults.
        SaveManager.LoadGameOptions();
        GammaAdjuster.instance.RefreshGammaLevel();
        AudioListener.volume = GameOptions.options.audioVolume;
        Localization.Initialize();
        FontReplacementData.Initialize();
        textParent.SetActive(true);

        List<string> sounds = new List<string>();
        foreach (AudioVolumeEntry entry in audioData.soundVolumes)
        {
            sounds.Add(entry.fileName);
        }
        List<string> loops = new List<string>();
        foreach (AudioVolumeEntry entry in audioData.loopVolumes)
        {
            loops.Add(entry.fileName);
        }
        // Passes this object and the name of the progress handler below; renaming
        // OnLoadingProgressed would have to be matched in this string.
        StartCoroutine(AudioController.Instance.LoadSoundAsync(gameObject, "OnLoadingProgressed", sounds, loops));

        FlashbackFighter.HitEffect.Initialize();

        Application.targetFrameRate = 60;
    }

    private void OnLoadingProgressed(float amountComplete)
    {
        Debug.Log(amountComplete.ToString("0.00"));
        if (amountComplete >= 1f)
        {
            StartCoroutine(DoEndLoading());
        }
    }

    private IEnumerator DoEndLoading()
    {
        if (GameData.IsFirstPlay())
        {
            loadingOp = SceneManager.LoadSceneAsync("brightness_tuning");
        }
        else
        {
            loadingOp = SceneManager.LoadSceneAsync("splash_screen");
        }
        // Holds the new scene back so the fade can run for one second before it activates.
        loadingOp.allowSceneActivation = false;
        fade.intendedAlpha = 1f;
        yield return new WaitForSeconds(1f);
        loadingOp.allowSceneActivation = true;
    }
}
