/*
 * Runs a walking scene. The player starts frozen, facing left and sad, then walks right while
 * markers along x change their expression. Crossing the end marker blocks movement, turns the head
 * toward a look point and starts the exit sequence. That sequence starts loading scene1, zooms
 * both cameras, plays a fade and then completes the load. Update disables itself at the end
 * marker, so the sequence starts only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurgatorySceneManager : MonoBehaviour
{
  [SerializeField]
  private CharacterMovement player;
  [SerializeField]
  private Transform endMarker;
  [SerializeField]
  private Transform lookMarker;
  [SerializeField]
  private Animation fadeAnimation;
  [SerializeField]
  private Camera camera;
  [SerializeField]
  private Camera lightCamera;
  [Header("Emotion Markers")]
  [SerializeField]
  private Transform emotionMarker1;
  [SerializeField]
  private Transform emotionMarker2;
  [SerializeField]
  private Transform emotionMarker3;
  private CharacterFace playerFace;

  private void Start()
  {
    playerFace = player.GetComponentInChildren<CharacterFace>();
    StartCoroutine(DelayStart());
  }

  private IEnumerator DelayStart()
  {
    var camController = camera.GetComponent<BasicFollowCamera>();
    player.enabled = false;
    camController.enabled = false;
    player.animController.SetFacing(Facing.Left);
    yield return new WaitForEndOfFrame();
    playerFace.SetEmotion(CharacterFace.Emotion.Sad);
    yield return new WaitForSeconds(1.5f);
    player.enabled = true;
    camController.enabled = true;
  }

  private void Update()
  {
    if (InGameOptions.Paused)
      return;

    // Markers are checked from furthest to nearest, so only the furthest one passed sets the face;
    // before the first marker the face keeps its starting emotion.
    if (player.transform.position.x > endMarker.position.x)
    {
      player.leftMovementBlocked = true;
      player.rightMovementBlocked = true;
      player.GetComponentInChildren<HeadRotator>().TrackPoint(lookMarker.position);
      StartCoroutine(EndFlashbackSequence());
      enabled = false;
    }
    else if (player.transform.position.x > emotionMarker3.position.x)
    {
      playerFace.SetEmotion(CharacterFace.Emotion.Angry);
    }
    else if (player.transform.position.x > emotionMarker2.position.x)
    {
      playerFace.SetEmotion(CharacterFace.Emotion.Sad);
    }
    else if (player.transform.position.x > emotionMarker1.position.x)
    {
      playerFace.SetEmotion(CharacterFace.Emotion.Quiet);
    }
  }

  private IEnumerator EndFlashbackSequence()
  {
    playerFace.SetEmotion(CharacterFace.Emotion.Quiet);
    SceneLoader.StartAsyncLoad("scene1");
    yield return new WaitForSeconds(0.5f);
    StartCoroutine(ZoomCamera());
    yield return new WaitForSeconds(3f);
    fadeAnimation.Play("endflashback_fade");
    yield return new WaitForSeconds(8f);
    // From the end marker to completing the load takes 11.5 seconds in total.
    FlashbackManager.returningFromFlashback = true;
    SceneLoader.CompleteAsyncLoad();
  }

  private IEnumerator ZoomCamera()
  {
    while (true)
    {
      // Loops until the object is destroyed, shrinking both cameras' orthographic size by 0.05 per
      // second.
      camera.GetComponent<CameraController>().enabled = false;
      camera.orthographicSize -= Time.deltaTime * 0.05f;
      lightCamera.orthographicSize -= Time.deltaTime * 0.05f;
      yield return new WaitForEndOfFrame();
    }
  }
}
