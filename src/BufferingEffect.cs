/*
 * Freezes the screen behind a glitch overlay. Show waits for the frame to finish, captures it into
 * a texture, puts that texture on a screen renderer scaled to the screen's aspect ratio, turns the
 * overlay and top camera on and sets the time scale to zero. Hide waits, turns the screen and
 * camera off, plays the distortion-out animation, then turns the parent off. The shown flag makes
 * repeated Show or Hide calls do nothing until the other one runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BufferingEffect : MonoBehaviour {

	public static BufferingEffect instance;

	[SerializeField]
	private GameObject effectParent;
	[SerializeField]
	private Renderer screenRenderer;
	[SerializeField]
	private Animation distortAnim;
	[SerializeField]
	private Camera topCamera;

	private bool shown = false;
	private Texture2D screenshot;

	private void Awake () {
		// Each Awake overwrites the static reference, so it holds the most recently awoken copy.
		instance = this;
	}

	public void Show () {
		if(!shown) {
			shown = true;
			StopAllCoroutines();
			StartCoroutine(DoShowEffect());

			AudioController.Instance.PlaySound("tvglitch");
		}
	}

	public void Hide () {
		if(shown) {
			shown = false;
			// Stops a pending DoShowEffect, so it cannot turn the overlay back on after Hide
			// starts.
			StopAllCoroutines();
			StartCoroutine(HideEffect());
		}
	}

	private IEnumerator DoShowEffect () {
		// ReadPixels reads the current render target, so waiting here lets the finished frame be
		// captured.
		yield return new WaitForEndOfFrame();

		Texture2D texture = GetScreenshot();
		if(screenshot != null) {
			Destroy(screenshot);
		}
		screenshot = texture;

		yield return new WaitForEndOfFrame();

		screenRenderer.material.mainTexture = texture;
		// For a 16:9 screen the ratio is about 1.7777, so the y scale becomes 10; for 4:3 it is
		// about 13.33.
		float aspectRatio = (float)Screen.width/(float)Screen.height;
		screenRenderer.transform.localScale = new Vector3(
			screenRenderer.transform.localScale.x, 17.7777f/aspectRatio, 1
		);
		// Passes a tenth of each screen dimension, for example 192 by 108 on a 1920 by 1080
		// screen.
		TextureScale.Point(
			texture, (int)(Screen.width*0.1f), (int)(Screen.height*0.1f)
		);
		effectParent.SetActive(true);
		topCamera.gameObject.SetActive(true);
		screenRenderer.gameObject.SetActive(true);
		Time.timeScale = 0;
	}

	private IEnumerator HideEffect () {
		yield return new WaitForSeconds(0.2f);
		screenRenderer.gameObject.SetActive(false);
		topCamera.gameObject.SetActive(false);
		distortAnim.Play("loading_cam_distort_out");
		yield return new WaitForSeconds(0.5f);
		effectParent.SetActive(false);
	}

	private Texture2D GetScreenshot () {
		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.filterMode = FilterMode.Point;
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		return tex;
	}
}
