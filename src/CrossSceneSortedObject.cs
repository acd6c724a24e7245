/*
 * Base for objects kept alive across scene loads. Start captures the starting scale and subscribes
 * to activeSceneChanged, and OnDestroy unsubscribes. Subclasses override OnSceneLoaded and call
 * the helpers to scale with the top camera or move onto a layer it renders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CrossSceneSortedObject : MonoBehaviour
{
    private const float BASE_CAMERA_SIZE = 5f;

    private Vector2 baseObjectSize;

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void Start()
    {
        SceneManager.activeSceneChanged += OnSceneLoaded;
        baseObjectSize = transform.localScale;
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnSceneLoaded;
    }

    protected virtual void OnSceneLoaded(Scene oldScene, Scene newScene)
    {
    }

    protected void AdjustToCameraSize()
    {
        Camera highestCamera = FindHighestCamera();
        // Scale follows orthographic size against a base of 5. For example, a base scale of 1
        // under a camera with size 10 becomes 2.
        Vector2 scaledSize = baseObjectSize * (highestCamera.orthographicSize / BASE_CAMERA_SIZE);
        transform.localScale = new Vector3(scaledSize.x, scaledSize.y, transform.localScale.z);
    }

    protected void SetLayerVisibleByTopCamera()
    {
        //Find camera with largest active depth
        Camera camera = FindHighestCamera();
        System.Collections.Generic.List<string> layers = CustomLayerMask.LayerMaskToList(camera.cullingMask);
        // Nothing changes if the camera shows no named layer or already shows this object's layer.
        // Otherwise this object and all children, inactive ones included, move to the first
        // visible layer name.
        if (layers.Count > 0 && !layers.Contains(LayerMask.LayerToName(gameObject.layer)))
        {
            //Set layer if not visible by camera
            Transform[] children = GetComponentsInChildren<Transform>(true);
            foreach (Transform child in children)
            {
                child.gameObject.layer = LayerMask.NameToLayer(layers[0]);
            }
        }
    }

    protected Camera FindControlledCamera()
    {
        CameraController controller = FindObjectOfType<CameraController>();

        if(controller != null)
        {
            return controller.GetComponent<Camera>();
        }

        return null;
    }

    protected Camera FindHighestCamera()
    {
        // Starts from Camera.main, then takes any enabled camera with strictly greater depth, so
        // on a tie the earlier pick stays.
        Camera camera = Camera.main;
        Camera[] otherCameras = FindObjectsOfType<Camera>();
        foreach (Camera otherCamera in otherCameras)
        {
            if (otherCamera.enabled)
            {
                if (camera == null || otherCamera.depth > camera.depth)
                {
                    camera = otherCamera;
                }
            }
        }
        return camera;
    }
}
