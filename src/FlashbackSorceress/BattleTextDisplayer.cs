/*
 * Types battle messages through a SequentialText and plays a voice blip per character. ShowMessage
 * restarts MessageSequence, which clears the text, plays the enter animation, waits 0.25 s, types,
 * lingers 0.5 s and then plays the exit. displaying stays true from the start of the sequence
 * until the exit begins, and callers poll it. When skipping is allowed, Confirm jumps the typing
 * to its end and cuts both waits short.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	public class BattleTextDisplayer : MonoBehaviour
	{
		public static BattleTextDisplayer instance;
		[HideInInspector]
		public bool displaying = false;


		[SerializeField] Animation anim;
		[SerializeField] SequentialText text;
		bool allowSkipping;
		bool withinSkipWindow;
		bool didSkip = false;

		void Awake()
		{
			instance = this;
		}

		private void Start()
		{
			text.DisplayCharacter += OnCharacterDisplayed;
		}

		private void Update()
		{
			if ( InGameOptions.Paused ) return;

			if ( allowSkipping && withinSkipWindow && Input.GetButtonDown( "Confirm" ) )
			{
				text.SkipToEnd();
				didSkip = true;
			}
		}

		void OnCharacterDisplayed( string message, int index )
		{
			// The integer Range excludes 105, so the pitch runs from 0.95 to 1.04.
			float pitch = Random.Range( 95, 105 ) * 0.01f;
			AudioController.Instance.PlaySoundAtLimitedFrequency( "wood_voice", 0.05f, pitch, 0.75f );
		}

		public void ShowMessage( string message, bool allowSkipping = false )
		{
			this.allowSkipping = allowSkipping;
			gameObject.SetActive( true );
			// Cancels any message in progress, so a new message replaces it at once.
			StopAllCoroutines();
			StartCoroutine( MessageSequence( message ) );
		}

		IEnumerator MessageSequence( string message )
		{
			didSkip = false;
			displaying = true;

			text.Clear();
			anim.Play( "battletext_enter" );

			withinSkipWindow = true;

			float waitTimer = 0;
			while ( waitTimer < 0.25f && !didSkip )
			{
				waitTimer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			text.PlayMessage( message );

			while ( text.typing )
			{
				yield return new WaitForEndOfFrame();
			}

			waitTimer = 0;
			while ( waitTimer < 0.5f && !didSkip )
			{
				waitTimer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			withinSkipWindow = false;
			anim.Stop();
			anim.Play( "battletext_exit" );

			displaying = false;
			yield return new WaitForSeconds( 1f );
		}
	}
}
