/*
 * Scripts a boss battle against a segmented enemy made of head, tail and midriff units. Start
 * hides every enemy with a "hide" trigger and turns off the unit panel. InitialEmergeStart moves
 * friendly units off the emergence spaces, turns off camera controls and raises the tail and the
 * listed midriffs. InitialEmergeEnd sinks and destroys those midriffs, then restores camera
 * controls and the panel, so the two run as a pair. Attacks on the head trigger dialogue that
 * depends on whether the hit would be lethal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class Scene6Sequencer : SceneSequencer
	{
		int hintTextIndex;
		readonly Vector2 START_POS = new Vector2(-2.3f, -1f);
		readonly Vector2 ENEMY_POS = new Vector2(2.2f, 2.7f);
		/// <summary>
		/// Stays hidden from Start until InitialEmergeEnd finishes.
		/// </summary>
		[SerializeField] GameObject unitPanel;
		/// <summary>
		/// Spaces where midriffs surface; any friendly unit standing on one is moved off first.
		/// </summary>
		[SerializeField] List<GridSpace> initialMidriffSpaces;
		[SerializeField] List<VurmMidriffEnemy> initialMidriffs = new List<VurmMidriffEnemy>();

		protected override void Start()
		{
			base.Start();

			ReplaceGoreCheat();

			//Anim transition Start
			camera.GetComponent<Animation>().Play("distortiontransition_2");

			//do setup
			foreach (Unit unit in UnitManager.instance.enemyTeam) {
				unit.anim.GetComponent<Animator> ().SetTrigger ("hide");
			}

			unitPanel.SetActive (false);
		}

		public IEnumerator InitialEmergeStart()
		{
			//move player units off the emergence spaces

			foreach (GridSpace space in initialMidriffSpaces)
			{
				//is there a player unit to move?
				if (space.occupyingUnit != null && space.occupyingUnit.IsFriendly) {
					// The unit goes up when the space above is empty, otherwise down.
					GridSpace up = GridManager.instance.grid [space.x, space.y + 1];
					GridSpace down = GridManager.instance.grid [space.x, space.y - 1];

					space.occupyingUnit.PlaceOnSpace (up.occupyingUnit == null ? up : down);
				}
			}

			//simple explode intro
			AudioController.Instance.PlaySound("Vurm_Buildup");

			// Camera input stays off until InitialEmergeEnd turns it back on.
			SurvivorCameraController.instance.controlsActive = false;

			//animate tail up
			VurmTailEnemy tail = GetTail();
			tail.anim.GetComponent<Animator> ().SetTrigger ("emerge");

			//track camera
			SurvivorCameraController.instance.FocusTarget (tail.transform.position + (Vector3.up));
			yield return new WaitForSeconds (2f);

			//show body parts
			foreach (VurmMidriffEnemy midriff in initialMidriffs)
			{
				// Null entries are skipped, and each midriff shown gets one second of camera
				// focus.
				if (midriff != null) {
					midriff.gameObject.SetActive (true);
					SurvivorCameraController.instance.FocusTarget (midriff.transform.position + (Vector3.up));
					yield return new WaitForSeconds (1f);
				}
			}

			//track camera
			yield return new WaitForSeconds (1f);
			SurvivorCameraController.instance.FocusTarget (GetHead().transform.position + (Vector3.up));

			AudioController.Instance.SetLoop("survivor_bossrush");
		}

		public IEnumerator InitialEmergeEnd()
		{
			//animate emergence parts down
			foreach (VurmMidriffEnemy midriff in initialMidriffs) {
				// Each midriff sinks 0.25 s after the previous one; its object is destroyed one
				// second after the Destroy call, 1.25 s after its hide trigger.
				if (midriff != null) {
					midriff.anim.GetComponent<Animator> ().SetTrigger ("hide");

					yield return new WaitForSeconds (.25f);

					Destroy (midriff.gameObject, 1f);
				}
			}

			yield return new WaitForSeconds (1f);

			//release camera
			SurvivorCameraController.instance.ClearTarget ();
			SurvivorCameraController.instance.controlsActive = true;

			//show UI
			unitPanel.SetActive(true);
		}

		/// <summary>
		/// Shows the enemies, returns to the survivor, then waits for the first speaker's line and
		/// two more seconds.
		/// </summary>
		protected override IEnumerator PreCombatSequence()
		{
			speakers = GetSpeakersFromIds (speakerIds);

			//look on monsters
			camera.MoveTo (ENEMY_POS);

			yield return new WaitForSeconds (2f);

			//back on survivor
			camera.MoveTo (START_POS);
			yield return new WaitForSeconds (1f);

			//survivor talk
			speakers[0].SpeakMessage ("[e:Quiet]It's...[w:0.3] too quiet[e:Calm].");
			yield return new WaitUntil (() => !speakers[0].isSpeaking);

			yield return new WaitForSeconds(2f);
		}

		/// <summary>
		/// Returns at once, so the warning plays without being awaited.
		/// </summary>
		protected override IEnumerator CombatBeginsSequence()
		{
			speakers = GetSpeakersFromIds (speakerIds);

			//rocky warn
			speakers[0].SpeakMessage ("Watch your step Rocky.");

			yield break;
		}

		/// <summary>
		/// Head attacks choose their dialogue by lethality: the hit counts as lethal when the
		/// attacker's damage is at least the head's current health. For example, damage 4 against 4
		/// health is lethal and damage 3 is not.
		/// </summary>
		public override IEnumerator PreUnitAttackSequence (Unit unit, GridSpace space)
		{
			//check for head
			if (space.occupyingUnit != null && space.occupyingUnit is VurmHeadEnemy) {
				VurmHeadEnemy vurm = space.occupyingUnit as VurmHeadEnemy;

				//lethal?
				bool lethal = unit.stats.AttackDamage >= vurm.stats.currentHealth;

				//custom lethal/non-lethal dialogue
				yield return StartCoroutine (vurm.OnTargetedDialogue (lethal));
			}

			yield break;
		}

		protected override IEnumerator PostCombatSequence ()
		{
			speakers = GetSpeakersFromIds (speakerIds);

			// Trims the shared speakers list to its first two entries; a list of two or fewer is
			// left as is.
			if (speakers.Count > 2) {
				speakers.RemoveRange (2, speakers.Count - 2);
			}

			yield return new WaitForSeconds (2.5f);

			AudioController.Instance.CrossFadeLoopIfNotPlaying("wasteland", 1f, 0.5f, 1f);

			yield return new WaitForSeconds (1.5f);

			//post battle banter
			yield return StartCoroutine(StartDialogueAndTrackWithCamera("FlashbackVurmPost"));

			yield return new WaitForSeconds(1f);

			//exit survivor
			MoveOffScreen("Survivor");

			yield return new WaitForSeconds (2.5f);

			//exit rocky
			MoveOffScreen("Rocky");

			yield return new WaitForSeconds (2f);
		}

		/// <summary>
		/// Returns null when the enemy team holds no head.
		/// </summary>
		VurmHeadEnemy GetHead()
		{
			EnemyUnit unit = UnitManager.instance.enemyTeam.Find(x => x != null && x is VurmHeadEnemy);
			if (unit != null) {
				return unit as VurmHeadEnemy;
			}

			return null;
		}

		/// <summary>
		/// Returns null when the enemy team holds no tail.
		/// </summary>
		VurmTailEnemy GetTail()
		{
			EnemyUnit unit = UnitManager.instance.enemyTeam.Find(x => x != null && x is VurmTailEnemy);
			if (unit != null) {
				return unit as VurmTailEnemy;
			}

			return null;
		}
	}
}
