/*
 * Polls a bomb code puzzle each frame until every slot is filled and every block is completed. It
 * then locks the puzzle, hides the close button, blinks the bomb icon and, after two seconds,
 * reports completion to PuzzleScene.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{

public class BombPuzzleSequencer : NoGamePanelSequencer
{
	[Header("Bomb Puzzle")]
	[SerializeField] private GameObject closeButton;
	[SerializeField] private SpriteRenderer bombIcon;



	/// <summary>
	/// Set at the very start of CompletedSequence, before its first yield, so the next Update stops
	/// polling and the sequence starts only once.
	/// </summary>
	private bool completedSequenceRunning;

	protected override void Update()
	{
		if (InGameOptions.Paused)
		{
			return;
		}
		
		base.Update();

		if (!completedSequenceRunning)
		{
			CheckForPuzzleComplete();
		}
	}

	private void CheckForPuzzleComplete()
	{
		bool complete = CodeBlocksManager.instance.AllSlotsFilled && CodeBlocksManager.instance.AllBlocksCompleted;

		if (complete)
		{
			StartCoroutine(CompletedSequence());
		}
	}

	private IEnumerator CompletedSequence()
	{
		completedSequenceRunning = true;
		NodesPanel.instance.PuzzlesAllowed = false;
		
		// disable dragging
		CodeBlocksManager.instance.DisableAllBlocksAndSlots();

		// disable close button
		closeButton.SetActive(false);

		// blink icon
		StartCoroutine(BlinkIcon());

		// Only FPPScene6 plays the bomb sound; other scenes skip it.
		if (FPPScene.instance != null && FPPScene.instance is FPPScene6)
		{
			(FPPScene.instance as FPPScene6).StartBombSound();
		}
		
		yield return new WaitForSeconds(2f);

		ResetAudioMixing();
		
		PuzzleScene.instance.SetPuzzleCompleted();
	}

	/// <summary>
	/// Loops with no exit, alternating gold and white every 0.5 s until Unity stops the coroutine
	/// with its object.
	/// </summary>
	private IEnumerator BlinkIcon()
	{
		while (true)
		{
			bombIcon.color = TextColorUtil.GOLD_COLOR;
			yield return new WaitForSeconds(0.5f);
			bombIcon.color = Color.white;
			yield return new WaitForSeconds(0.5f);
		}
	}
	
}

}
