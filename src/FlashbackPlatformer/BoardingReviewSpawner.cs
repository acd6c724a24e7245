/*
 * Each time the TimedBehaviour timer fires, restarts the animation, hides the current review and
 * shows the next one in the list, wrapping at the end. Four seconds later it flips the
 * platformer's face between Happy and Angry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace FlashbackPlatformer {
	public class BoardingReviewSpawner : TimedBehaviour {
		[Header("Review Spawner")]
		[SerializeField] private Animation anim;
		[SerializeField] private List<GameObject> reviews = new List<GameObject>();

		private GameObject currentReview;
		private bool positive;

		protected override void OnTimerReached() {
			anim.Stop();
			anim.Play();
			// The first trigger shows reviews[0], and an empty list throws here. For example, with
			// 3 reviews, index 2 advances to 3 and wraps to 0.
			if (currentReview == null) {
				currentReview = reviews[0];
			} else {
				currentReview.SetActive(false);
				int currentIndex = reviews.IndexOf(currentReview);
				currentIndex++;
				if (currentIndex >= reviews.Count) {
					currentIndex = 0;
				}
				currentReview = reviews[currentIndex];
			}
			currentReview.SetActive(true);

			// positive starts false, so the delayed flips give Happy, Angry, Happy and so on
			// across triggers.
			CustomCoroutine.WaitThenExecute(4f, ChangeFace);
		}

		private void ChangeFace() {
			positive = !positive;
			if (PlatformerController.instance != null) {
				CharacterFace face = PlatformerController.instance.GetComponentInChildren<CharacterFace>();
		        if (face != null) {
		            face.SetEmotion(positive ? CharacterFace.Emotion.Happy : CharacterFace.Emotion.Angry);
		        }
			}
		}
	}
}
