/*
 * Static helpers for secret and side-quest achievements. A ten-key sequence typed during fighter
 * scenes unlocks an achievement, swaps every sprite for one image, freezes time and quits after a
 * delay. It also records helper assistance as a flashback state and unlocks two achievements as
 * distinct vending machines are cracked.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementHelper
{
	static string SHREWD_ID = "ShrewdHelped";

	static readonly List<KeyCode> KONAMI_CODE = new List< KeyCode >()
	{
		KeyCode.UpArrow, KeyCode.UpArrow,
		KeyCode.DownArrow, KeyCode.DownArrow,
		KeyCode.LeftArrow, KeyCode.RightArrow,
		KeyCode.LeftArrow, KeyCode.RightArrow,
		KeyCode.B, KeyCode.A
	};

	/// <summary>
	/// Index of the next expected key in KONAMI_CODE; a wrong key resets it to 0, so Up, Up, Up
	/// leaves it at 0 rather than 1.
	/// </summary>
	static int codeProgress = 0;

	public static void CheckForKonamiCode()
	{
		if ( SceneLoader.CurrentScene.Contains( "fighter" ) && SceneLoader.CurrentScene != "flashback_fighter_5" )
		{
			KeyCode key = KeyCode.None;

			InitializeKeyCodes();
			
			// If several keys go down in the same frame, the one latest in enum order is kept.
			foreach ( KeyCode k in allKeyCodes )
			{
				if ( Input.GetKeyDown( k ) )
					key = k;
			}

			if ( key != KeyCode.None )
			{
				if ( key == KONAMI_CODE[codeProgress] )
				{
					codeProgress++;

					if ( codeProgress > KONAMI_CODE.Count - 1 )
					{
						codeProgress = 0;

						CrashAchievement( Achievement.ACH_SUPERSECRET_2, 3f );

						var newsSprite = Resources.Load<Sprite>( "Art/Rips/NewsArticles/screenshot_sado" );
						var spriteRenderers = Object.FindObjectsOfType<SpriteRenderer>();
						foreach ( var renderer in spriteRenderers )
						{
							renderer.sprite = newsSprite;
						}

						AudioController.Instance.SetLoop( "broken_hum" );
						Time.timeScale = 0;
					}
				}
				else
				{
					codeProgress = 0;
				}
			}
		}
	}

	static void InitializeKeyCodes()
	{
		if ( allKeyCodes == null )
		{
			allKeyCodes = new List< KeyCode >();

			foreach ( KeyCode k in System.Enum.GetValues( typeof( KeyCode ) ) )
				allKeyCodes.Add( k );
		}
	}

	public static void SetShrewdHelpedPlayer()
	{
		if ( GameData.GetFlashbackState( SHREWD_ID ) == null )
			GameData.CreateFlashbackState( SHREWD_ID );
		GameData.GetFlashbackState( SHREWD_ID ).boolVal = false;
	}

	/// <summary>
	/// The stored flag is true when the player was never helped, and a missing state also counts as
	/// never helped.
	/// </summary>
	public static bool ShrewdNeverHelpedPlayer()
	{
		if ( GameData.GetFlashbackState( SHREWD_ID ) == null )
			return true;

		return GameData.GetFlashbackState( SHREWD_ID ).boolVal;
	}

	public static void OnVendingMachineCracked( string saveid )
	{
		if ( !SaveLoad.SaveManager.saveFile.machinesCracked.Contains( saveid ) )
		{
			// Counted before the Add, so the first new machine unlocks tier 1 and the third
			// distinct one tier 2; repeated ids change nothing.
			if ( SaveLoad.SaveManager.saveFile.machinesCracked.Count == 0 )
				AchievementManager.Unlock( Achievement.ACH_TOKENS_1 );
			else if ( SaveLoad.SaveManager.saveFile.machinesCracked.Count == 2 )
				AchievementManager.Unlock( Achievement.ACH_TOKENS_2 );
			SaveLoad.SaveManager.saveFile.machinesCracked.Add( saveid );
		}

	}

	public static void CrashAchievement( Achievement achievement, float timeUntilCrash )
	{
		AchievementManager.Unlock( achievement );
		CustomCoroutine.WaitThenExecute(timeUntilCrash, FakeCrashGame, true);
	}

	private static void FakeCrashGame()
	{
		Application.Quit();
	}

	static List<KeyCode> allKeyCodes;
}
