using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	/// <summary>
	/// Takes the party from the overworld into a battle and back. The overworld scene is stored,
	/// the battle scene loaded and its BattleManager started; once the battle ends the enemy is
	/// marked beaten (or the party sent back to town) and the overworld is loaded again. The
	/// manager's object is kept through the battle scene and removed once the overworld is back.
	/// </summary>
	public class EncounterManager : MonoBehaviour
	{
		private const string BATTLE_SCENE = "flashback_sorceress_battle";

		public static EncounterManager instance;

		/// <summary>
		/// True from the start of an encounter until the overworld is loaded again; no other
		/// encounter starts meanwhile.
		/// </summary>
		public static bool EncounterOccurring { get; private set; }

		/// <summary>
		/// Set once an enemy has spotted the player, before the encounter itself starts.
		/// </summary>
		public bool Encountering { get; set; }

		private EncounterData currentEncounter;
		private OverworldEnemyEncounter currentEnemy;
		private string overworldLoop;
		private bool endingEncounter;

		protected virtual CameraController CamController { get { return OverworldCameraController.instance; } }

		protected virtual string BattleLostMessage { get { return Localization.LocalizeText("Your party was defeated... and wakes up back in town."); } }

		private void Awake()
		{
			instance = this;
		}

		public virtual void StartEncounter(EncounterData encounter, OverworldEnemyEncounter enemy)
		{
			if (EncounterOccurring)
			{
				return;
			}

			EncounterOccurring = true;
			Encountering = true;
			currentEncounter = encounter;
			currentEnemy = enemy;
			StartCoroutine(StartEncounterSequence());
		}

		/// <summary>
		/// Called by BattleManager once the battle is over. A win marks the enemy as beaten; a loss
		/// restores the party and moves it back to town.
		/// </summary>
		public virtual void EndEncounter(bool playerWon)
		{
			if (playerWon)
			{
				currentEnemy.GetState().active = false;
			}
			else
			{
				GameData.SorceressData.ResetInTown(true);
			}

			StartCoroutine(EndEncounterSequence(playerWon));
		}

		protected virtual void Save()
		{
			SaveLoad.SaveManager.Save();
		}

		protected virtual void ZoomIntoEncounter()
		{
			OverworldCameraController.instance.ZoomIntoEncounter();
		}

		protected virtual void StartLoadOverworld()
		{
			SceneLoader.StartAsyncLoad(GameData.SorceressData.overworldScene);
		}

		protected virtual void CompleteLoadOverworld()
		{
			SceneLoader.CompleteAsyncLoad();
		}

		private IEnumerator StartEncounterSequence()
		{
			OverworldPlayerController.instance.LockMovement();
			AudioController.Instance.PauseLoop();
			overworldLoop = AudioController.Instance.LoopName;

			GameData.SorceressData.overworldScene = SceneLoader.CurrentScene;
			ZoomIntoEncounter();
			Save();
			SceneLoader.StartAsyncLoad(BATTLE_SCENE);

			yield return new WaitForSeconds(1f);
			CamController.Effects.FadeOut(Color.white, 4f);
			yield return new WaitForSeconds(0.5f);

			// Kept through the load, since BattleManager ends the encounter through this instance.
			transform.SetParent(null);
			DontDestroyOnLoad(gameObject);
			SceneLoader.CompleteAsyncLoad();

			// The battle scene's BattleManager sets its instance when the scene comes in.
			yield return new WaitUntil(() => SceneLoader.CurrentScene == BATTLE_SCENE && BattleManager.instance != null);
			AudioController.Instance.SetLoop(currentEncounter.bgmId);
			BattleManager.instance.Initialize(currentEncounter);
		}

		protected IEnumerator EndEncounterSequence(bool playerWon)
		{
			// SpacemarineEncounterManager starts this again after the base EndEncounter has, so
			// only the first start runs.
			if (endingEncounter)
			{
				yield break;
			}
			endingEncounter = true;

			if (!playerWon)
			{
				BattleTextDisplayer.instance.ShowMessage(BattleLostMessage + "[w:0.4]", false);
				yield return CustomCoroutine.WaitOnCondition(() => BattleTextDisplayer.instance.displaying);
			}

			if (BattleCameraController.instance != null)
			{
				BattleCameraController.instance.Effects.FadeOut(Color.black, 1f);
			}
			StartLoadOverworld();
			yield return new WaitForSeconds(1f);

			// Cleared before the overworld comes back, so its enemies can start the next encounter.
			EncounterOccurring = false;
			Encountering = false;
			OverworldEnemyEncounter.enemyTriggered = false;
			endingEncounter = false;
			CompleteLoadOverworld();

			yield return new WaitUntil(() => SceneLoader.CurrentScene != BATTLE_SCENE);
			AudioController.Instance.SetLoop(overworldLoop);
			// The overworld scene holds its own manager.
			Destroy(gameObject);
		}
	}
}
