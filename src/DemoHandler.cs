/*
 * Runs a single-character demo session. On load it places characters in rooms, selects the
 * configured character, fades in and, after a delay, shows the demo interface. While the demo
 * runs, Escape quits and F starts that character's flashback and hides the interface. One instance
 * survives scene loads through a static reference, and a newer one replaces it in Awake. EndDemo
 * fades to black, carries the gramophone object into the next scene and loads the end scene.
 */
using SaveLoad;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemoHandler : MonoBehaviour
{
    public static DemoHandler instance;

    [SerializeField]
    GameObject demoInterface;

    [SerializeField]
    Character.Type activeCharacter;

    [SerializeField]
    List<RoomPlacement> roomPlacements;

    [Header("Demo Parameters")]
    [SerializeField]
    int flashbackSceneIndex = 1;

    void Awake()
    {
        // A handler kept from before a flashback gives way to the one in the reloaded scene.
        if (instance != null && instance != this)
            Destroy(instance.gameObject);
        instance = this;
        // The handler survives scene loads, which is why Awake must destroy an older survivor when
        // a scene holding a fresh handler is loaded.
        DontDestroyOnLoad(gameObject);
        // This runs in Awake, so characters are placed in rooms before Start, where DoStartDemo
        // selects one of them.
        WorldManager.instance.PlaceCharactersInRooms(roomPlacements);
    }
    
    void Start()
    {
        StartDemo();
    }

    void Update()
    {
        if (InGameOptions.Paused) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (Input.GetKeyDown(KeyCode.F)){
            FlashbackManager.instance.StartFlashback(activeCharacter, false);
            demoInterface.SetActive(false);
        }
    }

    void StartDemo()
    {
        // When coming back from a flashback the screen is not forced to opaque black, so no
        // fade-in runs here.
        if (!FlashbackManager.returningFromFlashback)
            TavernCameraController.instance.Effects.FadeIn(Color.black, 0.25f, true);
        StartCoroutine(DoStartDemo());
    }

    IEnumerator DoStartDemo()
    {
        CharacterSelector.instance.SelectCharacter(CharacterSelector.instance.GetCharacter(activeCharacter), true);
        // The value goes into a static field, so it stays set across scene loads, including the
        // flashback started with F.
        FlashbackManager.flashbackStartScene = flashbackSceneIndex;

        yield return new WaitForSeconds(1.5f);
        demoInterface.SetActive(true);
    }

    public void EndDemo()
    {
        // This stops a pending DoStartDemo, so the demo interface cannot reappear during the fade
        // out.
        StopAllCoroutines();
        StartCoroutine(DoEndDemo());
    }

    IEnumerator DoEndDemo()
    {
        TavernCameraController.instance.Effects.FadeOut(Color.black);
        yield return new WaitForSeconds(4f); // await fadeout

        // Keep the gramophone song playing into the next scene
        GameObject.Find("gramophone").transform.parent = null;
        // The object is unparented first because DontDestroyOnLoad only applies to root objects.
        // It is then moved away to (100, 100).
        GameObject.Find("gramophone").transform.position = new Vector2(100, 100);
        DontDestroyOnLoad(GameObject.Find("gramophone"));

        SceneLoader.Load("end_demo");
    }
}
