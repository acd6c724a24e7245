/*
 * Spawns and runs the visual for a battle move: UseMove plays the move's sound and instantiates
 * its prefab, Execute stores the targets and hit callback and starts the ExecuteMove coroutine,
 * which subclasses override. OnMoveHit fires the callback, from moveHitTimer or from subclass
 * code, and clears casting. Each instance that Execute runs on destroys itself after
 * destroyAfterSeconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress {
public class BattleMoveAnimation : MonoBehaviour {

	[HideInInspector]
	public bool casting;
	public bool variablePosition = true;

	[Header("Move Animation Params")]
	[Tooltip("If the animation doesn't use the OnMoveHit keyframe, how long to wait until this is called automatically. A value of 0 means it wont be called.")]
	public float moveHitTimer;
	[SerializeField] private bool variableSortOrder;
	[SerializeField] private bool endFlagImmediately;
	[SerializeField] private float endFlagTimer;
	[SerializeField] private float destroyAfterSeconds = 10f;

	[Header("Sound Params")]
	[SerializeField] private string soundId;
	[SerializeField] private float soundDelay;
	[SerializeField] private bool randomizeSound;

	protected List<BattleUnit> targets;
	protected BattleUnit caster;

	private System.Action moveHitCallback;

	/// <summary>
	/// With variablePosition and several targets, one more copy is spawned per extra target while
	/// the list is shortened from the front: targets A, B, C are spawned with [A,B,C], [B,C] and
	/// [C], so each copy starts on a different first target. All copies get the same callback.
	/// Returns the first copy, or null without a prefab.
	/// </summary>
	public static BattleMoveAnimation UseMove(BattleMoveData moveData, List<BattleUnit> targets, System.Action callback) {
		//audio
		if (!string.IsNullOrEmpty(moveData.soundEffectId)) {
			AudioController.Instance.PlaySoundDelayed(moveData.soundEffectId, moveData.soundEffectDelay);
		}

		// animation
		if (moveData.animationPrefab != null) {
			var anim = SpawnAnim(moveData, targets, callback);

			//make more copies if there are more targets
			if (anim != null && anim.variablePosition && targets.Count > 1) {
				var newTargets = new List<BattleUnit>(targets);
				for (int i = 1; i < targets.Count; i++) {
					newTargets.RemoveAt(0);
					SpawnAnim(moveData, newTargets, callback);
				}
			}

			return anim;
		}

		return null;
	}

	/// <summary>
	/// Returns null, and skips Execute, if the prefab has no BattleMoveAnimation component.
	/// </summary>
	private static BattleMoveAnimation SpawnAnim(BattleMoveData moveData, List<BattleUnit> targets, System.Action callback) {
		var animGO = Instantiate(moveData.animationPrefab);
		var anim = animGO.GetComponent<BattleMoveAnimation>();
		if (anim != null) {
			anim.Execute(targets, callback);
		}

		return anim;
	}

	public void Execute(List<BattleUnit> targets, System.Action callback) {
		moveHitCallback = callback;
		this.targets = targets;
		this.caster = BattleManager.instance.CurrentPlayerUnit;

		// With no targets the coroutine never starts; only casting is cleared, and the object is
		// still scheduled for destruction below.
		if (targets == null || targets.Count < 1) {
			OnMoveEnd();
		}
		else {
			if (variableSortOrder) {
				// Renderers are lifted 10 above the first target's order, e.g. target order 5 puts
				// every renderer at 15, so the effect draws over that unit.
				var sortingOrder = targets[0].GetComponentInChildren<RecursiveSortingOrder>();
				if (sortingOrder != null) {
					var order = sortingOrder.SortingOrder + 10;
					var animRenderers = GetComponentsInChildren<Renderer>();
					foreach (var renderer in animRenderers) {
						renderer.sortingOrder = order;
					}
				}
			}

			casting = true;
			StartCoroutine(ExecuteMove());

			if (moveHitTimer > 0) {
				CustomCoroutine.WaitThenExecute(moveHitTimer, OnMoveHit);
			}
		}

		// Scheduled on every path, so a subclass coroutine longer than destroyAfterSeconds is cut
		// off.
		Destroy(gameObject, destroyAfterSeconds);
	}

	/// <summary>
	/// Overrides must call base to fire the callback and clear casting.
	/// </summary>
	protected virtual void OnMoveHit() {
		moveHitCallback();
		casting = false;
	}

	private void OnMoveEnd() {
		casting = false;
	}

	/// <summary>
	/// Default behavior: snap to the first target or offset from the battle center, end casting by
	/// flag or timer, then play the sound after soundDelay.
	/// </summary>
	protected virtual IEnumerator ExecuteMove() {
		// override me for custom codey animate animations
		if (variablePosition) {
			transform.position = targets[0].transform.position;
		}
		else {
			transform.position = transform.position + BattleManager.instance.transform.position; // position TO the center, not BY
		}

		if (endFlagImmediately) {
			OnMoveEnd();
		}
		else if (endFlagTimer > 0) {
			CustomCoroutine.WaitThenExecute(endFlagTimer, OnMoveEnd);
		}

		if (!string.IsNullOrEmpty(soundId)) {
			// The wait happens only when a sound is set, so soundDelay has no effect otherwise.
			yield return new WaitForSeconds(soundDelay);
			if (randomizeSound) {
				AudioController.Instance.PlayRandomSound(soundId);
			}
			else {
				AudioController.Instance.PlaySoundAtLimitedFrequency(soundId, 0.1f);
			}
		}
	}
}
}
