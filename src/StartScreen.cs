/*
 * Drives the title screen: each frame it tests the shared cursor's position against a set of 2D
 * collider boxes, brightening the hovered one and acting when Confirm is pressed over it. Starting
 * or continuing the game runs an asynchronous scene load behind a timed transition; other boxes
 * open credits, toggle the language buttons, or play animations toward the options and
 * chapter-select views. Entering or leaving options swaps the ambient sound between a muffled
 * indoor mix and an open outdoor one. Starting the game or opening credits disables this component
 * so no further input is handled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Utility;
using SaveLoad;

public class StartScreen : MonoBehaviour {

	[SerializeField]
	GameObject weatherParent = null;

	[SerializeField]
	OptionsMenu optionsMenu = null;

	[SerializeField]
	Collider2D mouseControlsBox = null;

	[SerializeField]
	Collider2D optionsBox = null;

	[SerializeField]
	Collider2D optionsReturnBox = null;

	[SerializeField]
	Collider2D chapterSelectBox = null;

	[SerializeField]
	Collider2D chapterSelectReturnBox = null;

	[SerializeField]
	Collider2D closeAppBox = null;

	[SerializeField]
	Collider2D creditsBox = null;

	[SerializeField]
	Collider2D languageBox = null;

	[SerializeField]
	GameObject mainOptionsGroup = null;

	[SerializeField]
	GameObject languageButtonsGroup = null;

	/// <summary>
	/// Sources whose volume and low-pass filter are switched between the indoor and outdoor mixes.
	/// </summary>
	[SerializeField]
	List<AudioSource> weatherAudioSources = new List<AudioSource>();
	
	[SerializeField]
	AudioSource cellarAudio = null;

	[SerializeField]
	Animation frontLight;

	/// <summary>
	/// Optional; hidden when the game starts if assigned.
	/// </summary>
	[SerializeField]
	GameObject betaText = null;
	
	/// <summary>
	/// Start box hover state from the previous frame, so the light animation and sound play only on
	/// entering or leaving it, not every frame.
	/// </summary>
	bool mouseWasHovering;

	bool optionsWasHovering;

	/// <summary>
	/// Chapter select stays hidden until the game is completed; the key chord in Update can reveal
	/// it only until this check runs again the next time the screen starts.
	/// </summary>
	void Start()
	{
		UnityEngine.Cursor.lockState = CursorLockMode.Confined;

		AudioController.Instance.ClearLoopMixing();
		AudioController.Instance.ClearSFXMixing();

		AudioController.Instance.PlaySoundWithPitch( "lightning_clap", 0.95f, 0.6f );

		// don't allow clicking to chapter select until beaten
		chapterSelectBox.gameObject.SetActive( GameData.GameCompleted );
	}

	/// <summary>
	/// Each box is checked independently every frame; hovered ones turn full white, the rest half
	/// alpha (credits and language gray). Nothing runs while paused.
	/// </summary>
	void Update()
	{
		if ( InGameOptions.Paused )
			return;

		if ( mouseControlsBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			if ( !mouseWasHovering )
			{
				frontLight.Play( "outdoors_light_on" );

				AudioController.Instance.PlaySoundAtLimitedFrequency( "Laboratory_Light", 0.05f, 0.9f + Random.value * 0.3f, 0.25f );
			}

			mouseControlsBox.GetComponent<SpriteRenderer>().color = Color.white;
			mouseControlsBox.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;

			// Confirm presses in the first half second after the scene loads are ignored here,
			// though not by the credits and language boxes below.
			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				StartGame();
			}

			mouseWasHovering = true;
		}
		else
		{
			if ( mouseWasHovering )
			{
				frontLight.Play( "outdoors_light_off" );

				AudioController.Instance.PlaySoundAtLimitedFrequency( "Hologram_On", 0.05f, 0.8f + Random.value * 0.3f, 1f, "off" );
			}

			mouseControlsBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
			mouseControlsBox.transform.GetChild( 0 ).GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
			
			mouseWasHovering = false;
		}

		if ( optionsBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			optionsBox.GetComponent<SpriteRenderer>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				AudioController.Instance.PlaySound("select");

				GoToOptionsScreen();
			}
		}
		else
		{
			optionsBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
		}

		if ( optionsReturnBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			optionsReturnBox.GetComponent<SpriteRenderer>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				AudioController.Instance.PlaySound("select");

				ReturnFromOptionsScreen();
			}
		}
		else
		{
			optionsReturnBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
		}

		if ( chapterSelectBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			chapterSelectBox.GetComponent<SpriteRenderer>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				AudioController.Instance.PlaySound("select");

				GoToChapterSelect();
			}
		}
		else
		{
			chapterSelectBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
		}

		if ( chapterSelectReturnBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			chapterSelectReturnBox.GetComponent<SpriteRenderer>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				AudioController.Instance.PlaySound("select");

				ReturnFromChapterSelect();
			}
		}
		else
		{
			chapterSelectReturnBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
		}
		
		if ( closeAppBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			closeAppBox.GetComponent<SpriteRenderer>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) && Time.timeSinceLevelLoad > 0.5f )
			{
				Application.Quit();
			}
		}
		else
		{
			closeAppBox.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0.5f );
		}

		if ( creditsBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			foreach ( SpriteRenderer renderer in creditsBox.GetComponentsInChildren<SpriteRenderer>() )
				renderer.color = Color.white;
			creditsBox.GetComponentInChildren<TMPro.TextMeshPro>().color = Color.white;

			if ( Input.GetButtonDown( "Confirm" ) )
				GoToCredits();
		}
		else
		{
			foreach ( SpriteRenderer renderer in creditsBox.GetComponentsInChildren<SpriteRenderer>() )
				renderer.color = Color.gray;
			creditsBox.GetComponentInChildren<TMPro.TextMeshPro>().color = Color.gray;
		}

		if ( languageBox.OverlapPoint( Cursor.instance.transform.position ) )
		{
			foreach ( SpriteRenderer renderer in languageBox.GetComponentsInChildren<SpriteRenderer>() )
				renderer.color = Color.white;
			languageBox.GetComponentInChildren<TMPro.TextMeshPro>().color = Color.white;

			// Passing the main group's current visibility makes this a toggle: if the main buttons
			// are showing, the language buttons replace them, and vice versa.
			if ( Input.GetButtonDown( "Confirm" ) )
				SetLanguageButtonsShown( mainOptionsGroup.activeSelf );
		}
		else
		{
			foreach ( SpriteRenderer renderer in languageBox.GetComponentsInChildren<SpriteRenderer>() )
				renderer.color = Color.gray;
			languageBox.GetComponentInChildren<TMPro.TextMeshPro>().color = Color.gray;
		}

		// SHHHH
		if ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
		{
			// Holding either Shift together with A and S reveals chapter select regardless of
			// completion.
			if ( Input.GetKey( KeyCode.A ) && Input.GetKey( KeyCode.S ) )
			{
				chapterSelectBox.gameObject.SetActive( true );
			}
		}
	}

	public void StartGame()
	{
		AudioController.Instance.PlaySound("select");

		Cursor.instance.Hide();

		// Disabling stops Update from handling more clicks; the coroutine started next keeps
		// running, since disabling a behaviour does not stop its coroutines.
		enabled = false;

		StartCoroutine( DoStartGame() );
	}

	void GoToCredits()
	{
		AudioController.Instance.PlaySound("select");

		Cursor.instance.Hide();

		enabled = false;

		GetComponent<Animation>().Play( "outdoors_fadeout" );

		CustomCoroutine.WaitThenExecute( 0.5f, () => 
		{
			SceneLoader.Load( "credits_1" );
		}, false );

		// Set immediately, so it is already true when the delayed load half a second later opens
		// the credits scene.
		GameCredits.returnToMainMenuAfter = true;
	}
	
	void SetLanguageButtonsShown( bool shown )
	{
		AudioController.Instance.PlaySound("select");

		// The two groups are always opposite: true hides the main buttons and shows the language
		// buttons.
		mainOptionsGroup.SetActive( !shown );
		languageButtonsGroup.SetActive( shown );

		// workaround for fonts failing to load on other language button press
		creditsBox.GetComponentInChildren<TMPro.TextMeshPro>( true ).gameObject.SetActive( false );
		creditsBox.GetComponentInChildren<TMPro.TextMeshPro>( true ).gameObject.SetActive( true );
		languageBox.GetComponentInChildren<TMPro.TextMeshPro>( true ).gameObject.SetActive( false );
		languageBox.GetComponentInChildren<TMPro.TextMeshPro>( true ).gameObject.SetActive( true );
	}

    IEnumerator DoStartGame()
	{
        if (betaText != null)
        {
            betaText.SetActive(false);
        }
        // With no save file loadScene is null, which also makes sceneIsFlashback false.
        string loadScene = SaveManager.saveFile != null ? SaveManager.saveFile.sceneId : null;
		bool sceneIsFlashback = ScriptDefines.SAVELOAD_ENABLED && !string.IsNullOrEmpty( loadScene ) && loadScene.Contains( "flashback" );

		// A saved scene is used only when save/load is enabled and the id is non-empty; otherwise
		// a new game starts at scene1. Flashback ids are not loaded directly: the id is queued and
		// the flashback_text scene is loaded first.
		if ( SaveManager.saveFile != null 
                && !string.IsNullOrEmpty(SaveManager.saveFile.sceneId)
                && ScriptDefines.SAVELOAD_ENABLED )
		{
			// load the specific scene
			if ( sceneIsFlashback )
			{
				FlashbackManager.queuedScene = loadScene;
				SceneLoader.StartAsyncLoad( "flashback_text" );
			}
			else
			{
				SceneLoader.StartAsyncLoad( loadScene );
			}
		}
		else
		{
			Debug.Log( "No Save File!" );

			// start a new game
			SceneLoader.StartAsyncLoad( "scene1" );
		}
		

		mouseControlsBox.gameObject.SetActive( false );
		optionsBox.gameObject.SetActive( false );
		closeAppBox.gameObject.SetActive( false );
		chapterSelectBox.gameObject.SetActive( false );

		// Picks outdoors_transition, or outdoors_transition_flashback when resuming into a
		// flashback.
		GetComponent<Animation>().Play( "outdoors_transition" + ( sceneIsFlashback ? "_flashback" : "" ) );

        // The async load proceeds during this 3.5 second scaled-time wait, and only afterwards is
        // it completed.
        yield return new WaitForSeconds(3.5f);

		SceneLoader.CompleteAsyncLoad();
	}

	/// <summary>
	/// Hiding the language buttons here means the options view always opens with the main buttons
	/// shown.
	/// </summary>
	void GoToOptionsScreen()
	{
		GetComponent<Animation>().Play( "outdoors_options_transition" );

		optionsMenu.OnOpenMenu();

		SetAudioIndoors();

		SetLanguageButtonsShown( false );
	}

	void ReturnFromOptionsScreen()
	{
		GetComponent<Animation>().Play( "outdoors_options_return" );

		optionsMenu.OnCloseMenu();

		SetAudioOutdoors();
	}

	void GoToChapterSelect()
	{
		GetComponent<Animation>().Play( "outdoors_chapterselect_transition" );
	}

	void ReturnFromChapterSelect()
	{
		GetComponent<Animation>().Play( "outdoors_chapterselect_return" );
	}

	/// <summary>
	/// Outdoor mix: cellar silent, weather at 0.75 with the cutoff raised to 22000 Hz so it is
	/// effectively unfiltered. Each weather source needs an AudioLowPassFilter, or GetComponent
	/// returns null here.
	/// </summary>
	void SetAudioOutdoors()
	{
		cellarAudio.volume = 0;

		foreach ( AudioSource source in weatherAudioSources )
		{
			source.GetComponent<AudioLowPassFilter>().cutoffFrequency = 22000;
			source.volume = 0.75f;
		}
	}

	/// <summary>
	/// Indoor mix used by the options view: cellar at full volume, weather cut to 0.25 and
	/// low-passed at 500 Hz so it sounds muffled.
	/// </summary>
	void SetAudioIndoors()
	{
		cellarAudio.volume = 1;

		foreach ( AudioSource source in weatherAudioSources )
		{
			source.GetComponent<AudioLowPassFilter>().cutoffFrequency = 500;
			source.volume = 0.25f;
		}
	}
}
