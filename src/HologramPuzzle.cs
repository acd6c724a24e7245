/*
 * Shows a holo wall until every listed projector is blocked, then hides it and swaps the two
 * completion objects. Each projector's block or unblock event briefly flickers the wall. Update
 * recomputes the all-blocked state every frame but leaves the wall's visibility alone while a
 * flicker coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HologramPuzzle : MonoBehaviour {
	[SerializeField]
	private GameObject holoWall;
	[SerializeField]
	private GameObject enableOnComplete;
	[SerializeField]
	private GameObject disableOnComplete;

	[SerializeField]
	private List<PuzzleHoloProjector> projectors;

	private bool flickering;
	private bool wallWasDisabled;

	private void Start(){
		foreach (PuzzleHoloProjector projector in projectors){
			projector.BecomeBlocked += OnProjectorBlocked;
			projector.BecomeUnblocked += OnProjectorUnblocked;
		}
	}

	private void OnProjectorBlocked(){
		// Stopping other coroutines first keeps a single flicker running at a time.
		StopAllCoroutines();
		StartCoroutine(Flicker(true));
	}
	
	private void OnProjectorUnblocked(){
		StopAllCoroutines();
		StartCoroutine(Flicker(false));
	}

	/// <summary>
	/// A single flash shows the wall for 0.05 seconds. Passing true adds a 0.05-second gap and a
	/// second 0.05-second flash, about 0.15 seconds in all.
	/// </summary>
	private IEnumerator Flicker(bool twice){
		flickering = true;
		holoWall.GetComponent<SpriteRenderer>().enabled = true;
		yield return  new WaitForSeconds(0.05f);
		holoWall.GetComponent<SpriteRenderer>().enabled = false;
		if (twice){
			yield return new WaitForSeconds(0.05f);
			holoWall.GetComponent<SpriteRenderer>().enabled = true;
			yield return new WaitForSeconds(0.05f);
			holoWall.GetComponent<SpriteRenderer>().enabled = false;
		}
		flickering = false;
	}

	private void Update(){
        if(InGameOptions.Paused) {  return;  }

        
        // An empty projector list counts as all blocked.
        bool allBlocked = true;
		foreach (PuzzleHoloProjector projector in projectors){
			if (!projector.Blocked){
				allBlocked = false;
				break;
			}
		}

		// Flickers on the frame the set first becomes fully blocked, because wallWasDisabled still
		// holds the previous frame's result.
		if (allBlocked && !wallWasDisabled){
			StopAllCoroutines();
			StartCoroutine(Flicker(true));
		}
		
		// During a flicker the coroutine controls the wall; afterwards the wall is shown exactly
		// while some projector is unblocked.
		if (!flickering){
			holoWall.GetComponent<SpriteRenderer>().enabled = !allBlocked;
		}

		if (enableOnComplete != null){
			enableOnComplete.SetActive(allBlocked);
		}

		if (disableOnComplete != null){
			disableOnComplete.SetActive(!allBlocked);
		}

		wallWasDisabled = allBlocked;
	}
}
