/*
 * Starts a battle with an overworld enemy. When the player comes within triggerDistance, the enemy
 * shows an alert bubble and freezes, then chases at double speed after timeAfterTrigger. Touching
 * the player starts the encounter through EncounterManager. A static flag shared by every instance
 * stops other enemies from triggering by distance while it is set. Encounters marked
 * externallyActivated ignore touch and are started by a call to StartEncounter instead.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	public class OverworldEnemyEncounter : OverworldSavedObject
	{
		[HeaderAttribute("Encounter")]
		public EncounterData encounter;
		[SerializeField] private float triggerDistance;
		[SerializeField] private bool externallyActivated;

		[HeaderAttribute("References")]
		[SerializeField] private Animation bubbleAnimation;
		[SerializeField] private OverworldCharacterAnim anim;

		public static bool enemyTriggered;

		private bool triggered;
		[SerializeField] private float timeAfterTrigger = 1.0f;
		[SerializeField] private bool freezeAnimOnTrigger = true;

		private void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			// Needs a player controller instance to exist on every unpaused frame.
			if (!triggered && !enemyTriggered && Vector2.Distance(transform.position, OverworldPlayerController.instance.transform.position) < triggerDistance)
			{
				Trigger();
			}
		}

		public void Trigger()
        {
			EncounterManager.instance.Encountering = true;
			OverworldPlayerController.instance.LockMovement();
			StartCoroutine(DoTriggerSequence());
			triggered = true;
			enemyTriggered = true;
		}

		public void StartEncounter()
		{
			EncounterManager.instance.StartEncounter(encounter, this);
		}

        private void OnTriggerEnter2D(Collider2D other)
        {
			if (externallyActivated)
			{
				return;
			}

			if (other.GetComponent<OverworldPlayerController>())
			{
				StartEncounter();
				// Stopping coroutines cancels a pending chase speedup, so an enemy touched during
				// its alert stays frozen instead of doubling its speed.
				StopAllCoroutines();
				Freeze();
			}
		}

		public IEnumerator DoTriggerSequence()
        {
			AudioController.Instance.PauseLoop();
			AudioController.Instance.PlaySound("select");
			bubbleAnimation.Play();

            if (freezeAnimOnTrigger)
            {
				Freeze();
			}

			yield return new WaitForSeconds(timeAfterTrigger);

			OverworldNPCController npc = GetComponent<OverworldNPCController>();
			if (npc != null)
			{
				npc.SetPatrolPattern(OverworldNPCController.PatrolPattern.Homing);
			}

			OverworldMovement movement = GetComponent<OverworldMovement>();
			if (movement != null)
			{
				// Speed is multiplied, not set, so each run of this sequence doubles it again.
				movement.moveSpeed *= 2.0f;
			}

			if (anim != null)
			{
				anim.SetSpeed(2.0f);
			}
		}

		private void Freeze()
        {
			OverworldNPCController npc = GetComponent<OverworldNPCController>();
			if (npc != null)
			{
				npc.SetPatrolPattern(OverworldNPCController.PatrolPattern.Idle);
			}

			if (anim != null)
			{
				anim.SetSpeed(0);
			}
		}
	}
}
