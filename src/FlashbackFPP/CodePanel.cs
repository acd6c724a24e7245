/*
 * Hosts the code block panel. It jolts sideways when a block is removed, and Hide hides the
 * console and plays an outro. It also runs the zoom transition between a code block and its node
 * puzzle. The transition grows an overlay from the block toward the panel's parent and opens the
 * puzzle in NodesPanel. Once that panel closes, it stores the puzzle's instructions on the block
 * and shrinks the overlay back.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFPP
{
	public class CodePanel : MonoBehaviour
	{
		public static CodePanel instance;

		public bool CanManipulateBlocks { get { return !transitioningToNodes; } }

		[SerializeField] GameObject codeblockTransition;
		bool transitioningToNodes;

		Vector2 originalPosition;

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			originalPosition = transform.position;
		}

		public void Hide()
		{
			CodeConsole.instance.gameObject.SetActive(false);

			Animation anim = GetComponent<Animation>();
			if (anim != null)
			{
				anim.Play("codepanel_outro");
			}
		}

		public void OnBlockRemoved()
		{
			// A 0.05 nudge from the position captured in Start, undone 0.1 seconds later.
			transform.position = originalPosition + Vector2.right*0.05f;
			CustomCoroutine.WaitThenExecute(0.1f, ResetPosition);
		}

		public void CodeBlockTransition(CodeBlock block)
		{
			if (!transitioningToNodes)
			{
				// Cancels an earlier transition still waiting on its puzzle, since the flag clears
				// as soon as a puzzle opens.
				StopAllCoroutines();
				StartCoroutine(DoCodeBlockTransition(block));
			}
		}

		IEnumerator DoCodeBlockTransition(CodeBlock block)
		{
			transitioningToNodes = true;
			codeblockTransition.SetActive(true);
			codeblockTransition.transform.position = block.transform.position;
			codeblockTransition.GetComponent<LerpPosition>().Position = transform.parent.transform.position;
			codeblockTransition.transform.localScale = Vector2.zero;
			codeblockTransition.GetComponent<LerpScale>().Scale = new Vector2(19, 11);

			yield return new WaitForSeconds(0.5f);

			NodesPanel.instance.ShowPuzzleForBlock(block);
			// Cleared here rather than at the end, so blocks can be handled again while the puzzle
			// is open.
			transitioningToNodes = false;

			yield return new WaitUntil(()=>!NodesPanel.instance.Active);

			block.Instructions = NodesPanel.instance.GetInstructionsForBlock(block);
			codeblockTransition.GetComponent<LerpPosition>().Position = block.transform.position;
			codeblockTransition.GetComponent<LerpScale>().Scale = Vector2.zero;

			yield return new WaitForSeconds(0.5f);

			codeblockTransition.SetActive(false);
		}

		void ResetPosition()
		{
			transform.position = originalPosition;
		}
	}
}
