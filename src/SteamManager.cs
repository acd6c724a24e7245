/*
 * Keeps one persistent SteamManager that starts the Steamworks API on Steam builds, pumps its
 * callbacks each frame and shuts it down when destroyed. The static Instance getter creates the
 * manager on first use, so reading Initialized is enough to bring Steam up. Awake runs the checks
 * and SteamAPI.Init, OnEnable hooks Steam's warning text into the Unity log, Update calls
 * RunCallbacks, and OnDestroy calls Shutdown. When ScriptDefines.STEAM_BUILD is false, every
 * lifecycle method does nothing and Initialized stays false.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using Steamworks;

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour
{
    /// <summary>
    /// Holds the manager that owns the Steam session; later copies see it set and destroy
    /// themselves.
    /// </summary>
    private static SteamManager s_instance;
    /// <summary>
    /// Static, so it survives the destruction of the instance and stays set for the rest of the
    /// session.
    /// </summary>
    private static bool s_EverInialized;

    private bool m_bInitialized = false;
    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    private static SteamManager Instance
    {
        get {

            // AddComponent runs Awake at once, so the new component has already tried to
            // initialise Steam before it is returned.
            if (s_instance is null)
                return new GameObject("SteamManager").AddComponent<SteamManager>();
            else
                return s_instance;
        }
    }
    public static bool Initialized
    {
        get {
            return Instance.m_bInitialized;
        }
    }
    void Awake()
    {

        if (ScriptDefines.STEAM_BUILD)
        {
       DontDestroyOnLoad(gameObject);
        // A second manager, for example one placed in a scene that loads later, removes itself
        // here, before any Steam call is made.
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;

        if (s_EverInialized)
        {
            throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
        }


        DontDestroyOnLoad(gameObject);

        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            // When this returns true, Steam relaunches the game through its client, so this copy
            // exits without initialising.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(510420)))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
            return;
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            return;
        }
            // Set only after a successful Init, so a failed Init does not trigger the
            // double-initialise exception.
            s_EverInialized = true;
        }
    }

    // This should only ever actually be called once, but we'll allow for
    // multiple Awake()s to be called before any Update()s
    void OnEnable()
    {

        if (ScriptDefines.STEAM_BUILD)
        {
        // Covers the case where OnEnable runs before any Awake has registered an instance.
        if (s_instance == null)
        {
            s_instance = this;
        }

        if (!m_bInitialized)
            return;

        // The delegate is kept in a field so it stays referenced for as long as Steam can call it.
        if (m_SteamAPIWarningMessageHook is null)
        {
            // Set up our callback to receive warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to receive warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }
        }
    }

    void OnDestroy()
    {

        if (ScriptDefines.STEAM_BUILD)
        {
        // Duplicates destroyed in Awake return here, so only the owning instance calls Shutdown.
        if (s_instance != this)
            return;

        s_instance = null;

        if (!m_bInitialized)
            return;

        SteamAPI.Shutdown();
        }
    }

    void Update()
    {
        // While the game is paused, RunCallbacks is not called, so Steam callbacks wait until play
        // resumes.
        if (InGameOptions.Paused) { return; }

        if (ScriptDefines.STEAM_BUILD)
        {
        if (!m_bInitialized)
            return;

        // Run Steam client callbacks
        SteamAPI.RunCallbacks();
        }
    }
}
