using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene changes for the whole game: plain loads, a load started early whose activation is held
/// until CompleteAsyncLoad, and one additive scene at a time. Remembers the scene last left once
/// Initialize has run.
/// </summary>
public static class SceneLoader
{
    private static AsyncOperation heldLoad;
    private static string additiveScene;
    private static string loadedScene;

    /// <summary>
    /// The name of the active scene.
    /// </summary>
    public static string CurrentScene
    {
        get { return SceneManager.GetActiveScene().name; }
    }

    /// <summary>
    /// The name of the scene that was active before the current one.
    /// </summary>
    public static string LastScene { get; private set; }

    /// <summary>
    /// Starts following scene changes; the boot scene calls it once.
    /// </summary>
    public static void Initialize()
    {
        loadedScene = CurrentScene;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Starts loading the scene in the background; it is not shown until CompleteAsyncLoad.
    /// </summary>
    public static void StartAsyncLoad(string scene)
    {
        heldLoad = SceneManager.LoadSceneAsync(scene);
        heldLoad.allowSceneActivation = false;
    }

    /// <summary>
    /// Lets the scene started by StartAsyncLoad activate; does nothing when none was started.
    /// </summary>
    public static void CompleteAsyncLoad()
    {
        if (heldLoad != null)
        {
            heldLoad.allowSceneActivation = true;
            heldLoad = null;
        }
    }

    /// <summary>
    /// Loads the scene on top of the current one and calls onLoaded once it is in.
    /// </summary>
    public static void LoadAdditiveScene(string scene, Action onLoaded)
    {
        additiveScene = scene;
        AsyncOperation load = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        CustomCoroutine.WaitOnConditionThenExecute(() => load.isDone, onLoaded);
    }

    /// <summary>
    /// Unloads the scene of the last LoadAdditiveScene and calls onDone once it is gone.
    /// </summary>
    public static void UnloadAdditiveScene(Action onDone)
    {
        AsyncOperation unload = SceneManager.UnloadSceneAsync(additiveScene);
        additiveScene = null;
        CustomCoroutine.WaitOnConditionThenExecute(() => unload.isDone, onDone);
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            LastScene = loadedScene;
            loadedScene = scene.name;
        }
    }
}
