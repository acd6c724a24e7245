/*
 * Shows a modal pop-up alert. ShowAlert pauses the music loop, fills both texts, locks player
 * movement and plays the pop-in. A Confirm press calls HideAlert, which undoes each step. Confirm
 * is ignored for the first half second after the alert appears.
 */
using UnityEngine;
using TMPro;

namespace FlashbackPlatformer
{
	public class UIAlert : MonoBehaviour
	{
		public static UIAlert instance;
		[SerializeField] TextMeshPro titleText, contentText;

		[Header("Sound Effects")]
		[SerializeField] string oopsSound;

		bool showingAlert;
		float showAlertTime;

		private void Awake()
		{
			instance = this;
		}

		public void ShowAlert( string title, string content )
		{
			//Stop other audio
			AudioController.Instance.PauseLoop();

			//Setup Prompt
			titleText.text = title;
			contentText.text = content;

			//Stop the player
			PlatformerController.instance.movementLocked = true;

			//show the prompt
			GetComponent<Animation>().Play( "uialert_popin" );
			AudioController.Instance.PlaySound( oopsSound );
			showingAlert = true;
			showAlertTime = Time.timeSinceLevelLoad;
		}

		public void HideAlert()
		{
			// The flag makes repeat calls do nothing, so the loop resumes and the player unlocks
			// once for each alert shown.
			if ( showingAlert )
			{
				//Resume other audio
				AudioController.Instance.ResumeLoop( float.MaxValue );

				//Unlock the player
				PlatformerController.instance.movementLocked = false;

				//Hide the prompt
				GetComponent<Animation>().Play( "uialert_popout" );
				showingAlert = false;
			}
		}

		void OnConfirmButtonPressed()
		{
			HideAlert();
		}

		private void Update()
		{
			if ( InGameOptions.Paused ) return;

			if ( Input.GetButtonDown( "Confirm" ) && showingAlert && ( Time.timeSinceLevelLoad - showAlertTime ) > 0.5f )
			{
				OnConfirmButtonPressed();
			}
		}
	}
}
