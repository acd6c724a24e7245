/*
 * Animates a room assembling and coming apart. FoldUp hides every piece, then raises floors,
 * swings walls to upright, drops objects 50 units down into place and lowers ceilings, staggering
 * pieces with short waits; FoldDown reverses this. A room can hold phases, each with its own
 * falling objects and active objects; NewPhase lifts the current phase's objects away, switches to
 * the next phase, drops its objects in and saves the phase index. Start must run before any fold,
 * since it records the resting positions every animation returns to. Folding is set while a fold
 * or phase coroutine runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class FPPRoom : MonoBehaviour
	{
		/// <summary>
		/// Both curves are sampled with a time running from just above 0 to just past 1, and give
		/// the fraction of the way from start pose to end pose.
		/// </summary>
		[SerializeField]
		private AnimationCurve foldUpCurve;
		
		[SerializeField]
		private AnimationCurve foldDownCurve;

		[Header("Phases")]
		[SerializeField]
		private List<Phase> roomPhases = new List<Phase>();
		
		[Header("Folding Animation")]
		[SerializeField]
		private List<Transform> fallingObjects = new List<Transform>();
		
		[SerializeField]
		private List<Transform> walls = new List<Transform>();
		
		[SerializeField]
		private List<Transform> floors = new List<Transform>();
		
		[SerializeField]
		private List<Transform> ceilings = new List<Transform>();
		
		/// <summary>
		/// Hidden when fold up or fold down begins, switched on when fold up finishes or
		/// SetPhaseImmediate runs.
		/// </summary>
		[SerializeField]
		private List<GameObject> activateWhenFolded = new List<GameObject>();
		
		/// <summary>
		/// Entry i is the local position of fallingObjects[i] at Start, looked up through IndexOf,
		/// so the two lists must keep the same order.
		/// </summary>
		private List<Vector3> fallingObjectStartPositions = new List<Vector3>();
		
		/// <summary>
		/// Only the first ceiling's and first floor's local y are recorded, and every ceiling and
		/// floor returns to that shared height; an empty list leaves 0.
		/// </summary>
		private float ceilingStartPosY, floorStartPosY;
		
		private bool folding = false;
		public bool Folding
		{
			get { return folding; }
		}
		
		/// <summary>
		/// Index into roomPhases of the active phase; SavePhase writes it to the save data.
		/// </summary>
		private int phaseIndex = 0;
		
		[Header("Sound")]
		[SerializeField]
		private string onFoldUpVO;
		
		[SerializeField]
		private float foldVOdelay;
		
		void Start()
		{
			// Register start Y positions for floors and ceilings
			if(ceilings.Count > 0)
				ceilingStartPosY = ceilings[0].transform.localPosition.y;
			
			if(floors.Count > 0)
				floorStartPosY = floors[0].transform.localPosition.y;
			
			foreach (Phase phase in roomPhases)
				phase.RegisterStartPositions();
			
			foreach (Transform t in fallingObjects)
				fallingObjectStartPositions.Add(t.transform.localPosition);
		}
		
		/// <summary>
		/// Initializes the folding segment.
		/// </summary>
		private void Initialize()
		{
			// Hides every piece so fold up can reveal them one by one; a Phase hides only its
			// falling objects here, not its active objects.
			foreach (Phase phase in roomPhases)
				phase.Initialize();
			
			foreach (Transform t in walls)
				t.gameObject.SetActive(false);
			
			foreach (Transform t in fallingObjects)
				t.gameObject.SetActive(false);
			
			foreach (Transform t in ceilings)
				t.gameObject.SetActive(false);
			
			foreach (Transform t in floors)
				t.gameObject.SetActive(false);
			
			foreach (GameObject go in activateWhenFolded)
				go.SetActive(false);
		}
		
		/// <summary>
		/// Folds this room up. Make sure to call this after any setup you would like to display
		/// while the folding animation is playing. This prepares the room for the animation.
		/// </summary>
		public virtual void FoldUp()
		{
			// Activated first because Unity cannot start coroutines on an inactive GameObject.
			gameObject.SetActive(true);
			StartCoroutine(FoldUpAnimation());

			// A positive delay queues the VO later through CustomCoroutine; zero or negative
			// queues it at once.
			if (foldVOdelay > 0)
			{
				CustomCoroutine.WaitThenExecute(foldVOdelay, PlayVO);
			}
			else
			{
				PlayVO();
			}

			// Runs only when a VO is configured, since the wait on IsPlaying needs a line to play.
			if (!string.IsNullOrEmpty(onFoldUpVO))
				StartCoroutine(CursorWaitForVO());
		}

		private void PlayVO()
		{
			// A null or empty id queues nothing.
			if(!string.IsNullOrEmpty(onFoldUpVO))
			{
				VoiceLogManager.instance.QueueVO(onFoldUpVO);
			}
		}
		
		/// <summary>
		/// Folds this room down. Make sure to call this after any teardown of the room. This is so you have
		/// the ability to run any of that teardown while the folding animation is playing. 
		/// After the folding animation triggers, the room should be sufficiently complete to throw
		/// away.
		/// </summary>
		public virtual void FoldDown()
		{			
			StartCoroutine(FoldDownAnimation());
		}
		
		/// <summary>
		/// Sets the active phase.
		/// </summary>
		/// <param name="phase">Phase.</param>
		public void SetPhaseImmediate(int phase)
		{
			// Turns off the active objects of every phase before the requested one; phases at or
			// after it are untouched. Example: phase 2 of 4 turns off phases 0 and 1, then phase 2
			// is turned on below.
			foreach (Phase p in roomPhases)
			{
				if (phase > roomPhases.IndexOf(p))
					p.SetActive(false);
			}
			
			// An index past the end skips this block, but the loops around it still run.
			if (roomPhases.Count > phase)
			{
				phaseIndex = phase;
				roomPhases[phaseIndex].SetActive(true);
				
				// Check to see if we need to move the player
				Transform moveTo = roomPhases[phaseIndex].playerStartPosition;
				if (moveTo != null)
				{
					// Only x and z come from the start marker; the player's height is kept.
					FirstPersonController.instance.transform.position = new Vector3(moveTo.position.x, FirstPersonController.instance.transform.position.y, moveTo.position.z);
				}
			}
			
			foreach (GameObject go in activateWhenFolded)
				go.SetActive(true);
		}
		
		/// <summary>
		/// Saves the active phase into the game data.
		/// </summary>
		public void SavePhase()
		{
			// set the current phase in game data
			GameData.FPPData.GetCurrentSceneState().phaseIndex = phaseIndex;

			// save the game
			SaveLoad.SaveManager.Save();
		}
		
		/// <summary>
		/// Move onto a new phase in the room.
		/// </summary>
		public void NewPhase()
		{
			// Returns at once; the phase change runs as a coroutine.
			StartCoroutine(NewPhaseAnimation());
		}
		
		private IEnumerator NewPhaseAnimation()
		{
			folding = true;
			
			// On the last phase nothing animates, but Folding is still cleared and the phase still
			// saved.
			if (roomPhases.Count > phaseIndex + 1)
			{
				// The one-second pause before and two-second pause after only happen when the
				// current phase has falling objects.
				if (roomPhases[phaseIndex].fallingObjects.Count > 0)
				{
					yield return new WaitForSeconds(1f);
				}
				
				// Lower the current phase out of the level
				foreach (Transform t in roomPhases[phaseIndex].fallingObjects)
				{
					// Each object rises 50 units from its recorded spot and is hidden by
					// PlaceObject, starting 0.25 s after the previous one.
					StartCoroutine(PlaceObject(t, roomPhases[phaseIndex].GetStartPosition(t), false));
					yield return new WaitForSeconds(0.25f);
				}
				
				if (roomPhases[phaseIndex].fallingObjects.Count > 0)
				{
					yield return new WaitForSeconds(2f);
				}

				// Update the phase
				roomPhases[phaseIndex].SetActive(false);
				phaseIndex++;
				
				// Hides the new phase's falling objects so PlaceObject can reveal them one by one.
				roomPhases[phaseIndex].Initialize();
				roomPhases[phaseIndex].SetActive(true);
				
				// Unfold the next phase in the level
				foreach (Transform t in roomPhases[phaseIndex].fallingObjects)
				{
					StartCoroutine(PlaceObject(t, roomPhases[phaseIndex].GetStartPosition(t), true));
					yield return new WaitForSeconds(0.25f);
				}
			}
			
			folding = false;
			
			SavePhase();
		}
		
		private IEnumerator FoldUpAnimation()
		{
			folding = true;
			
			// Everything is hidden first so each piece appears only when its own animation starts.
			Initialize();
			
			yield return new WaitForSeconds(0.1f);
			
			foreach (Transform t in floors)
			{
				t.gameObject.SetActive(true);
				StartCoroutine(PlaceFloorOrCeiling(t, true, true));
				yield return new WaitForSeconds(0.25f);
			}
			
			// With the 0.25 s wait after it, about one second passes after the last floor starts,
			// the length of each floor's move, before walls begin.
			yield return new WaitForSeconds(0.75f);
			
			foreach (Transform t in walls)
			{
				StartCoroutine(FoldWall(t, true));
				yield return new WaitForSeconds(0.25f);
			}
			
			foreach (Transform t in fallingObjects)
			{
				StartCoroutine(PlaceObject(t, fallingObjectStartPositions[fallingObjects.IndexOf(t)], true));
				yield return new WaitForSeconds(0.25f);
			}
			
			// Run the FallingObjects in the FPPRoom.Phase
			if (roomPhases.Count > 0)
			{
				// Only the first phase's objects drop in during fold up; later phases arrive
				// through NewPhase.
				foreach (Transform t in roomPhases[0].fallingObjects)
				{
					StartCoroutine(PlaceObject(t, roomPhases[0].GetStartPosition(t), true));
					yield return new WaitForSeconds(0.25f);
				}
			}
			
			foreach (Transform t in ceilings)
			{
				t.gameObject.SetActive(true);
				StartCoroutine(PlaceFloorOrCeiling(t, false, true));
				yield return new WaitForSeconds(0.15f);
			}
			
			// These turn on and Folding clears as the last ceiling starts moving, not when it
			// lands, since ceiling coroutines are not awaited.
			foreach (GameObject go in activateWhenFolded)
				go.SetActive(true);
			
			folding = false;
		}
		
		
		private IEnumerator FoldDownAnimation()
		{
			folding = true;
			
			// Turn off anything activated when folded
			foreach (GameObject go in activateWhenFolded)
				go.SetActive(false);
			
			// Remove the ceiling
			foreach (Transform t in ceilings)
				StartCoroutine(PlaceFloorOrCeiling(t, false, false));

			// Send all the falling objects down
			foreach (Transform t in fallingObjects)
			{
				StartCoroutine(PlaceObject(t, fallingObjectStartPositions[fallingObjects.IndexOf(t)], false));
				yield return new WaitForSeconds(0.5f);
			}
			if (roomPhases.Count > 0)
			{
				// Uses the last phase, which is the active one once NewPhase has advanced through
				// every phase; other phases' objects are not moved here.
				foreach (Transform t in roomPhases[roomPhases.Count - 1].fallingObjects)
				{
					StartCoroutine(PlaceObject(t, roomPhases[roomPhases.Count - 1].GetStartPosition(t), false));
					yield return new WaitForSeconds(0.45f);
				}
			}
			
			// Fold down the walls
			foreach (Transform t in walls)
			{
				StartCoroutine(FoldWall(t, false));
				yield return new WaitForSeconds(0.35f);
			}
			
			// Gives the last wall its full one-second swing before the floors drop.
			yield return new WaitForSeconds(1.0f);
			
			// Remove the floor
			foreach (Transform t in floors)
			{
				// Floors drop together; Folding clears while they are still moving.
				StartCoroutine(PlaceFloorOrCeiling(t, true, false));
			}
			
			folding = false;
		}
		
		/// <summary>
		/// Moves obj between startPos and a point 50 units above it in local space: fold up goes
		/// from above down to startPos with foldUpCurve; fold down goes up from startPos and then
		/// deactivates the object. Time.deltaTime is added before sampling, so the loop lasts about
		/// one second, e.g. roughly 60 frames at 60 fps.
		/// </summary>
		private IEnumerator PlaceObject(Transform obj, Vector3 startPos, bool foldUp)
		{
			obj.gameObject.SetActive(true);
			
			float timer = 0;
			
			Vector3 foldedPosition = startPos;
			Vector3 startPosition = foldedPosition + Vector3.up * 50;
			AnimationCurve curve = foldUp ? foldUpCurve : foldDownCurve;
			
			while (timer < 1.0f)
			{
				timer += Time.deltaTime;
				
				obj.transform.localPosition = Vector3.Lerp(foldUp ? startPosition : foldedPosition, foldUp ? foldedPosition : startPosition, curve.Evaluate(timer));
				yield return new WaitForEndOfFrame();
			}
			
			if (!foldUp)
			{
				obj.gameObject.SetActive(false);
			}
		}
		
		private IEnumerator FoldWall(Transform wall, bool foldUp)
		{
			wall.gameObject.SetActive(true);
			
			float timer = 0;
			
			// Keeps the wall's y and z angles and swings only x between -180 and 0; 0 is the
			// folded pose.
			Quaternion startRot = Quaternion.Euler(-180, wall.localRotation.eulerAngles.y, wall.localRotation.eulerAngles.z); 
			Quaternion foldedRot = Quaternion.Euler(0, wall.localRotation.eulerAngles.y, wall.localRotation.eulerAngles.z);
			AnimationCurve curve = foldUp ? foldUpCurve : foldDownCurve;
			
			while (timer < 1.0f)
			{
				timer += Time.deltaTime;
				wall.transform.localRotation = Quaternion.Lerp(foldUp ? startRot : foldedRot, foldUp ? foldedRot : startRot, curve.Evaluate(timer));
				yield return new WaitForEndOfFrame();
			}
			
			if (!foldUp)
			{
				wall.gameObject.SetActive(false);
			}		
		}
		
		/// <summary>
		/// Floors travel between local y -100 and floorStartPosY, ceilings between 100 and
		/// ceilingStartPosY; x and z are reread each frame so only y changes. It neither activates
		/// nor hides the object: FoldUpAnimation activates it, and after fold down it stays active
		/// at its hidden height.
		/// </summary>
		private IEnumerator PlaceFloorOrCeiling(Transform t, bool isFloor, bool foldUp)
		{
			float timer = 0f;
			
			while (timer < 1.0f)
			{
				timer += Time.deltaTime;
				
				AnimationCurve curve = foldUp ? foldUpCurve : foldDownCurve;
				
				if (isFloor)
				{
					Vector3 hiddenPos = new Vector3(t.localPosition.x, -100, t.localPosition.z);
					Vector3 foldedPos = new Vector3(t.localPosition.x, floorStartPosY, t.localPosition.z);
					t.transform.localPosition = Vector3.Lerp(foldUp ? hiddenPos : foldedPos, foldUp ? foldedPos : hiddenPos, curve.Evaluate(timer));
				}
				else
				{
					Vector3 hiddenPos = new Vector3(t.localPosition.x, 100, t.localPosition.z);
					Vector3 foldedPos = new Vector3(t.localPosition.x, ceilingStartPosY, t.localPosition.z);
					t.transform.localPosition = Vector3.Lerp(foldUp ? hiddenPos : foldedPos, foldUp ? foldedPos : hiddenPos, curve.Evaluate(timer));
				}
				
				yield return new WaitForEndOfFrame();
			}
		}
		
		/// <summary>
		/// Hides the cursor 0.25 s after fold up starts, waits until the voice manager reports
		/// playing, records that line's id, waits for the id to change, then restores the cursor
		/// half a second later. It tracks whichever line is current when IsPlaying first turns
		/// true.
		/// </summary>
		protected IEnumerator CursorWaitForVO()
		{
			yield return new WaitForSeconds(0.25f);
			
			Cursor3D.instance.SetEnabled(false);
			
			yield return new WaitUntil(() => VoiceLogManager.instance.IsPlaying);
			
			string voID = VoiceLogManager.instance.CurrentVOID;
			
			yield return new WaitUntil(() => VoiceLogManager.instance.CurrentVOID != voID );
			
			yield return new WaitForSeconds(0.5f);
			
			Cursor3D.instance.SetEnabled(true);
		}
		
		// Holds data for phases in the FPPRoom.
		[System.Serializable]
		public class Phase
		{
			public string id;
			
			public Transform playerStartPosition;
			
			public List<Transform> fallingObjects = new List<Transform>();
			public List<GameObject> activeObjects = new List<GameObject>();
			
			/// <summary>
			/// Filled by RegisterStartPositions from FPPRoom.Start, in the same order as
			/// fallingObjects.
			/// </summary>
			[HideInInspector]
			public List<Vector3> fallingObjectStartPositions = new List<Vector3>();
			
			public void RegisterStartPositions()
			{
				foreach (Transform t in fallingObjects)
					fallingObjectStartPositions.Add(t.transform.localPosition);
			}
			
			public void Initialize()
			{
				foreach (Transform t in fallingObjects)
					t.gameObject.SetActive(false);
			}
			
			public Vector3 GetStartPosition(Transform fallingObject)
			{
				// An object not in fallingObjects gives index -1, which throws.
				return fallingObjectStartPositions[fallingObjects.IndexOf(fallingObject)];
			}
			
			/// <summary>
			/// Touches only activeObjects; falling objects are shown and hidden by the room's
			/// animations.
			/// </summary>
			public void SetActive(bool active)
			{
				foreach (GameObject go in activeObjects)
				{
					go.SetActive(active);
				}
			}
		}
	}
}
