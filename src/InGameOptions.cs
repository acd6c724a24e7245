using UnityEngine;

/// <summary>
/// The pause menu. Escape opens the options menu and pauses the game; Escape again closes it once
/// the options menu allows it. Game scripts skip their updates while Paused is set.
/// </summary>
public class InGameOptions : MonoBehaviour
{
    public static bool Paused;

    public static InGameOptions instance;

    /// <summary>
    /// The camera that draws the menu; the options menu reads the mouse through it.
    /// </summary>
    public Camera menuCam;

    [SerializeField]
    private OptionsMenu optionsMenu;

    private float timeScaleBeforePause = 1f;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!Paused)
            {
                Pause();
            }
            // A pending resolution change keeps the menu open until the screen has resized.
            else if (!optionsMenu.WaitToClose)
            {
                Resume();
            }
        }
    }

    private void Pause()
    {
        Paused = true;
        timeScaleBeforePause = Time.timeScale;
        Time.timeScale = 0f;
        optionsMenu.gameObject.SetActive(true);
    }

    private void Resume()
    {
        optionsMenu.OnCloseMenu();
        optionsMenu.gameObject.SetActive(false);
        Time.timeScale = timeScaleBeforePause;
        Paused = false;
    }

    /// <summary>
    /// Translates the menu's texts again after the language changed.
    /// </summary>
    public void ReLocalize()
    {
        foreach (LocalizeTMPro text in GetComponentsInChildren<LocalizeTMPro>(true))
        {
            text.Localize();
        }

        foreach (LocalizeRegularTextMesh text in GetComponentsInChildren<LocalizeRegularTextMesh>(true))
        {
            text.UpdateLocalization();
        }
    }

    /// <summary>
    /// A scene loaded from the menu (language change, save reset) ends the pause with it.
    /// </summary>
    void OnDestroy()
    {
        if (Paused)
        {
            Paused = false;
            Time.timeScale = timeScaleBeforePause;
        }
    }
}
