/*
 * Keeps the served and wasted pie counts in a scene-wide singleton, set in Awake, and flashes the
 * latest count on a display that otherwise shows a pixel animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackFighter
{
	public class CookingScoreboard : MonoBehaviour
	{
		public static CookingScoreboard instance;
		[SerializeField] private TextMeshPro titleText;
		[SerializeField] private TextMeshPro numericText;
		[SerializeField] private AnimatingSprite pixelAnim;
		private int numPies;
		private int numWaste;

		public int NumPies
		{
			get { return numPies; }
		}

		public int NumWaste
		{
			get { return numWaste; }
		}

		public float WasteRatio
		{
			// Cumulative over the whole scene; with 2 wasted and 6 served it gives 2 / 8 = 0.25.
			get { return (float)numWaste / TotalThrown; }
		}

		public int TotalThrown
		{
			get { return numPies + numWaste; }
		}

		private void Awake()
		{
			instance = this;
		}

		public void IncrementPies()
		{
			numPies++;
			// Cancels any pending display so an older UpdateText cannot hide this newer count
			// early; only the last increment's text is shown.
			StopAllCoroutines();
			StartCoroutine(UpdateText(Localization.LocalizeText("CUSTOMERS SERVED") + ":", numPies.ToString()));
		}

		public void IncrementWaste()
		{
			numWaste++;
			StopAllCoroutines();
			StartCoroutine(UpdateText(Localization.LocalizeText("PIES WASTED") + ":", numWaste.ToString()));
		}

		/// <summary>
		/// Blanks everything for 0.3 seconds, shows the title and number for 2 seconds, then
		/// returns to the pixel animation.
		/// </summary>
		private IEnumerator UpdateText(string title, string numeric)
		{
			pixelAnim.gameObject.SetActive(false);
			titleText.gameObject.SetActive(false);
			numericText.gameObject.SetActive(false);

			yield return new WaitForSeconds(0.3f);
			titleText.gameObject.SetActive(true);
			numericText.gameObject.SetActive(true);
			titleText.SetText(title);
			numericText.SetText(numeric);

			yield return new WaitForSeconds(2f);
			titleText.gameObject.SetActive(false);
			numericText.gameObject.SetActive(false);
			pixelAnim.gameObject.SetActive(true);
		}
	}
}
