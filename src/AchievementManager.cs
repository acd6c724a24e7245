using System;
using System.IO;
using UnityEngine;
using Steamworks;

/// <summary>
/// Only registers itself as the shared instance on Steam builds, so Unlock is a no-op elsewhere.
/// </summary>
class AchievementManager : MonoBehaviour
{
    void Awake()
    {
        if (ScriptDefines.STEAM_BUILD)
        {
            instance = this;
            Initialize();
        }
    }

    private void Initialize()
    {
        // Without an initialized Steam client no callbacks are registered and the stats flags keep
        // their defaults.
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Cache the GameID for use in the Callbacks
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        m_bRequestedStats = false;
        m_bStatsValid = false;
    }

    void Update()
    {
		if ( InGameOptions.Paused )
			return;

        if (ScriptDefines.STEAM_BUILD)
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // Stats are requested until the request call succeeds; after that, nothing happens
            // until OnUserStatsReceived marks them valid.
            if (!m_bRequestedStats)
            {
                // Is Steam Loaded? if no, can't get stats, done
                if (!SteamManager.Initialized)
                {
                    m_bRequestedStats = true;
                    return;
                }

                // If yes, request our stats
                bool bSuccess = SteamUserStats.RequestCurrentStats();

                // This function should only return false if we weren't logged in, and we already checked that.
                // But handle it being false again anyway, just ask again later.
                m_bRequestedStats = bSuccess;
            }

            if (!m_bStatsValid)
            {
                return;
            }

            // Stores are batched: unlocks only raise the flag, and the store is retried next frame
            // if it fails.
            if (m_bStoreStats)
            {
                bool bSuccess = SteamUserStats.StoreStats();
                // If this failed, we never sent anything to the server, try
                // again later.
                m_bStoreStats = !bSuccess;
            }

            // reset stats on shift + r + s + 0
            if ( Input.GetKey( KeyCode.LeftShift ) && Input.GetKey( KeyCode.R ) && Input.GetKey( KeyCode.S ) && Input.GetKeyDown( KeyCode.Alpha0 ) )
			{
                SteamUserStats.ResetAllStats( true );
                Debug.Log( "RESET STATS" );
			}
        }
    }
    
    public static void Unlock(Achievement achievementID)
    {        
        // Silently drops unlocks when no instance exists, such as on non-Steam builds.
        if (instance != null)
        {
            instance.UnlockAchievement(achievementID);
        }
    }

    public void UnlockAchievement(Achievement achievementID)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // The enum value is used as an array index, so the order of AchievementsList must match
        // the Achievement enum exactly.
        if (AchievementsList.m_Achievements.Length > (int)achievementID)
        {
            Achievement_t achievement = AchievementsList.m_Achievements[(int)achievementID];

            // An already achieved entry is never sent again, so repeated unlocks cost nothing.
            if (achievement.m_bAchieved == false)
            {
                achievement.m_bAchieved = true;

                // mark it down
                SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

                // Store stats end of frame
                m_bStoreStats = true;
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                // Valid stats are what let Update start storing pending unlocks.
                m_bStatsValid = true;

                // load achievements
                foreach (Achievement_t ach in AchievementsList.m_Achievements)
                {
                    // Overwrites local achieved flags and display text with Steam's values.
                    bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                    if (ret)
                    {
                        ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
                        ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID )
        {
            if ( EResult.k_EResultOK == pCallback.m_eResult )
			{
                Debug.Log( "StoreStats - success" );
            }
            else if ( EResult.k_EResultInvalidParam == pCallback.m_eResult )
			{
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");

                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
			{
                Debug.Log( "StoreStats - failed, " + pCallback.m_eResult );
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // A max progress of 0 means a real unlock rather than a progress update.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
	Steamworks.CGameID m_GameID;

	bool m_bRequestedStats;
	bool m_bStatsValid;
	bool m_bStoreStats;

	protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_UserStatsReceived;
	protected Steamworks.Callback<Steamworks.UserStatsStored_t> m_UserStatsStored;
	protected Steamworks.Callback<Steamworks.UserAchievementStored_t> m_UserAchievementStored;

	public static AchievementManager instance;
}


/// <summary>
/// Local mirror of one achievement; the enum name is used as the Steam API name.
/// </summary>
public class Achievement_t
{
    public Achievement m_eAchievementID;
    public string m_strName;
    public string m_strDescription;
	public bool m_bAchieved;

    /// <summary>
    /// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/480
    /// </summary>
    /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
    /// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
    /// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
    public Achievement_t(Achievement achievementID, string name, string desc)
    {
        m_eAchievementID = achievementID;
        // Name and description are localized at construction, then replaced by Steam's display
        // text once stats arrive.
        m_strName = Localization.LocalizeText( name, false );
        m_strDescription = Localization.LocalizeText( desc, false );
        m_bAchieved = false;
    }
}
