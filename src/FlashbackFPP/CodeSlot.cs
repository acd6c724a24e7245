/*
 * A slot a code block can sit in, tied to one input button. A press reports the slot to
 * InputListener and flashes the slot's sprites green one by one. The block is tinted green if
 * completed, red if not. Occupy and Clear keep slot and block linked to each other and update the
 * border sprite, console log and sound. Every highlight start goes through StopAnimation first, so
 * only one coroutine runs. AI-mapped slots skip input here and are fired by CodeSlotAI.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFPP
{
	public class CodeSlot : MonoBehaviour
	{
		public CodeBlock Block { get { return occupyingBlock; } }

		CodeBlock occupyingBlock;

		[SerializeField] MappedButton mappedButton;
		[SerializeField] InputType inputType;
		[SerializeField] bool noClicksWhileInteracting;

		[Header("Visual")]
		[SerializeField] Sprite openSprite;
		[SerializeField] Sprite closedSprite;

		[Header("Audio")]
		[SerializeField] string placedSoundId;
		[SerializeField] string removedSoundId;

		SpriteRenderer key;
		SpriteRenderer border;

		Coroutine buttonHighlightRoutine;
		bool animating;

		void Awake()
		{
			// The Key child is optional; Border must exist, since ShowOccupied uses it straight
			// away.
			Transform k = transform.Find("Key");
			if (k != null)
			{
				key = k.GetComponent<SpriteRenderer>();
			}
			border = transform.Find("Border").GetComponent<SpriteRenderer>();
			ShowOccupied(false);
		}
			
		public void Occupy(CodeBlock block)
		{
			occupyingBlock = block;
			block.Slot = this;

			ShowOccupied(true);

			CodeConsole.instance.OnSlotOccupied(this);

			AudioController.Instance.PlaySound(placedSoundId);
		}

		public void Clear()
		{
			// Logged first, while the block is still linked, so the console can name it.
			CodeConsole.instance.OnSlotCleared(this);

			StopAnimation();
			// On an empty slot Clear only stops the animation, and no sound plays.
			if (occupyingBlock != null)
			{
				occupyingBlock.Slot = null;
				occupyingBlock = null;
				ShowOccupied(false);
				AudioController.Instance.PlaySound(removedSoundId);
			}
		}

		public void PlayActivatedAnimation(bool loop = false)
		{
			StopAnimation();
			buttonHighlightRoutine = StartCoroutine(ActivatedAnimation(loop));
		}

		public void StopAnimation()
		{
			if (buttonHighlightRoutine != null)
			{
				StopCoroutine(buttonHighlightRoutine);
			}
			SetColorsActivated(false);
			animating = false;
		}

		void ShowOccupied(bool occupied)
		{
			border.sprite = occupied ? closedSprite : openSprite;
		}

		IEnumerator ActivatedAnimation(bool loop)
		{
			animating = true;
			bool oneIteration = false;
			// One pass for a press; with loop set, it repeats until StopAnimation ends the
			// coroutine.
			while (loop || !oneIteration)
			{
				foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
				{
					// The block's own sprites are skipped here and tinted as a whole when the pass
					// reaches the border.
					if (sr.GetComponentInParent<CodeBlock>())
						continue;
					
					sr.color = TextColorUtil.LIGHTGREEN_COLOR;

					if (sr == border)
					{
						SetColorsActivated(true, true);
					}
					yield return new WaitForSeconds(loop ? 0.055f : 0.035f);
					if (sr != key)
					{
						sr.color = Color.white;
					}

					if (sr == border)
					{
						SetColorsActivated(false, true);
					}
				}
				oneIteration = true;
			}

			if (!loop && key != null)
			{
				key.color = Color.white;
			}

			animating = false;
		}

		void SetColorsActivated(bool activated, bool justBlock = false)
		{
			if (Block != null)
			{
				if (!justBlock)
				{
					foreach (SpriteRenderer msr in GetComponentsInChildren<SpriteRenderer>())
					{
						if (activated)
						{
							msr.color = Block.Completed ? TextColorUtil.LIGHTGREEN_COLOR: TextColorUtil.RED_COLOR;
						}
						else
						{
							msr.color = Color.white;
						}
					}
				}

				foreach (SpriteRenderer bsr in Block.GetComponentsInChildren<SpriteRenderer>())
				{
					if (activated)
					{
						bsr.color = Block.Completed ? TextColorUtil.LIGHTGREEN_COLOR: TextColorUtil.RED_COLOR;
					}
					else
					{
						// Back to the block's own base colour, while slot sprites return to white.
						bsr.color = Block.baseColor;
					}
				}
			}
		}

		bool ClickInputBlocked()
		{
			// Blocks only a Confirm slot with this option set, and only while the cursor is over
			// an interactable.
			return noClicksWhileInteracting && mappedButton == MappedButton.Confirm && Cursor.instance.CurrentInteractable != null;
		}

		void Update()
		{
			if (InGameOptions.Paused)
				return;

			if (GamePanel.instance != null && GamePanel.instance.Paused)
			{
				StopAnimation();
				return;
			}
				
			if (ClickInputBlocked())
				return;
			
			if (mappedButton == MappedButton.AI)
				return;
			
			// The enum name serves as the Unity input button name, so each MappedButton needs a
			// matching input entry.
			string buttonKey = mappedButton.ToString();
			switch (inputType)
			{
				case InputType.Down:
					if (Input.GetButtonDown(buttonKey))
					{
						// Reported even when the slot is empty; only the animation needs a block.
						InputListener.instance.OnSlotButtonActivated(this);

						if (Block != null)
						{
							PlayActivatedAnimation();
						}
					}
					break;
				case InputType.Hold:
					// Hold slots report every frame the button is down.
					if (Input.GetButton(buttonKey))
					{
						InputListener.instance.OnSlotButtonActivated(this);
					}
						
					if (Block != null)
					{
						if (Input.GetButtonDown(buttonKey))
						{

							PlayActivatedAnimation(true);
						}
						else if (Input.GetButton(buttonKey) && !animating)
						{
							// Button still held but the loop was stopped, for example by a pause,
							// so it restarts.
							PlayActivatedAnimation(true);
						}
						else if (Input.GetButtonUp(buttonKey))
						{
							StopAnimation();
						}
					}
					break;
				default:
					break;
			}
		}
	}
}
