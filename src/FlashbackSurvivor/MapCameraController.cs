/*
 * Drives the map camera: each unpaused frame it picks a target and a move speed for the inherited
 * CameraController methods. The target is a fixed focus point if one is set, the player's current
 * node once an encounter starts, or the player's transform otherwise. Vignette, mist alpha on two
 * renderers and dust emission ease toward targets set by SetCameraEffectsParameters, which
 * MapEffectsVolume calls. Awake publishes a static instance so other map scripts can reach it.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace FlashbackSurvivor
{
	public class MapCameraController : CameraController
	{
		public static MapCameraController instance;

		[SerializeField]
		private MeshRenderer mist1;
		[SerializeField]
		private MeshRenderer mist2;

		[SerializeField]
		private ParticleSystem dustParticles;

		[SerializeField]
		private float zoom = 4.75f;
		private float effectsChangeSpeed = 3f;

		private bool encounterStarting;
		private bool focusingOnPoint;
		private Vector2 focusPoint;

		private float intendedVignetting;
		private float intendedDust;
		private float currentMist;
		private float intendedMist;
		
		private void Awake()
		{
			instance = this;
		}

		private void Start()
		{
			// Snaps to the player before the first frame; the entry effect then depends on which
			// scene was loaded last.
			intendedPosition = PlayerMapMovement.instance.transform.position;
			BoundIntendedPosition();
			MoveDirectlyToIntendedPosition();
			if (SceneLoader.LastScene == "flashback_survivor_8")
			{
				GetComponent<Animation>().Play("distortiontransition_2");
			}
			else if (SceneLoader.LastScene == "flashback_text")
			{
				Effects.FadeIn(Color.white, 0.04f, true);
			}
			else
			{
				// Starts at orthographic size 3 before passing the serialized zoom (4.75 by
				// default) to SetZoom.
				GetComponent<Camera>().orthographicSize = 3f;
				SetZoom(zoom, 1f);
				Effects.FadeIn(Color.black, 0.05f, true);
			}
		}

		public override void SetFocusPoint(Vector2 point, float moveSpeed = 0)
		{
			focusingOnPoint = true;
			focusPoint = point;
		}

		public void ClearFocusPoint()
		{
			focusingOnPoint = false;
		}

		public void FadeIntoEncounter()
		{
			SetZoom(3, 0.5f);
			Effects.FadeOut(Color.black, 0.05f);
			// From here Update aims at the player's current node at speed 2.5 instead of following
			// the player at 5.
			encounterStarting = true;
		}

		public void SetCameraEffectsParameters(float vignetting, float dust, float mist, float speed = 3f)
		{
			intendedDust = dust;
			intendedVignetting = vignetting;
			intendedMist = mist;
			effectsChangeSpeed = speed;
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			if (focusingOnPoint)
			{
				intendedPosition = focusPoint;
				moveSpeed = 2.5f;
			}
			else
			{
				intendedPosition = encounterStarting ? PlayerMapMovement.instance.CurrentNode.transform.position : PlayerMapMovement.instance.transform.position;
				moveSpeed = encounterStarting ? 2.5f : 5f;
			}
			BoundIntendedPosition();
			LerpCameraParameters();

			// Post-process
			float t = Time.deltaTime * effectsChangeSpeed;
			// t is deltaTime times effectsChangeSpeed, and Mathf.Lerp clamps it to 0..1, so each
			// frame closes that fraction of the gap: at 60 fps and speed 3, t is about 0.05, while
			// a speed of float.MaxValue gives t of 1 and the values snap.
			VignetteAndChromaticAberration vignette = GetComponent<VignetteAndChromaticAberration>();
			vignette.intensity = Mathf.Lerp(vignette.intensity, intendedVignetting, t);
			currentMist = Mathf.Lerp(currentMist, intendedMist, t);
			mist1.material.SetColor("_TintColor", new Color(1, 1, 1, currentMist));
			mist2.material.SetColor("_TintColor", new Color(1, 1, 1, currentMist));
			ParticleSystem.EmissionModule dust = dustParticles.emission;
			// MinMaxCurve is a struct, so it is copied, changed and assigned back.
			ParticleSystem.MinMaxCurve dustCurve = dust.rateOverTime;
			dustCurve.constant = Mathf.Lerp(dustParticles.emission.rateOverTime.constant, intendedDust, t);
			dust.rateOverTime = dustCurve;
		}
	}
}
