/*
 * Keeps reusable instances of prefabs loaded from the Resources "Pooled" folder, with one stack
 * per prefab, so frequently spawned objects are recycled instead of created and destroyed. Awake
 * fills each stack up to the prefab's DefaultPoolSize. Pop hands out a stacked instance, or
 * instantiates a new one when the stack is empty. Push deactivates an instance and parents it back
 * under the pool. Each instance's PooledObject.Prefab links it to its stack, so it is set before
 * any instance is pushed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    private static ObjectPool _instance;
    /// <summary>
    /// Keys are the prefab assets loaded in Awake; Pop or Push with any other prefab fails the
    /// dictionary lookup and throws.
    /// </summary>
    private Dictionary<GameObject, Stack<GameObject>> _objectPool = new Dictionary<GameObject, Stack<GameObject>>();

    public static ObjectPool Instance
    {
        get
        {
            // Cached after the first lookup; FindObjectOfType runs again only while no pool has
            // been found.
            if (_instance == null)
            {
                _instance = FindObjectOfType<ObjectPool>();
            }
            return _instance;
        }
        private set { }
    }



    void Awake()
    {
        var objects = Resources.LoadAll<GameObject>("Pooled");

        foreach (var obj in objects)
        {
            _objectPool.Add(obj, new Stack<GameObject>());
        }
        foreach (var kvp in _objectPool)
        {
            int size = kvp.Key.GetComponent<PooledObject>().DefaultPoolSize;

            for (int i = 0; i < size; i++)
            {
                var go = Instantiate(kvp.Key);
                go.name = kvp.Key.name;
                go.GetComponent<PooledObject>().Prefab = kvp.Key;
                Push(go);
            }
        }
    }

    public static GameObject Pop(GameObject prefab)
    {
        if (Instance._objectPool[prefab].Count > 0)
        {
            var go = Instance._objectPool[prefab].Pop();
            go.GetComponent<PooledObject>().Pop();
            return go;
        }

        var newGo = Instantiate(prefab);
        newGo.name = prefab.name;
        newGo.GetComponent<PooledObject>().Prefab = prefab;
        newGo.GetComponent<PooledObject>().Pop();
        return newGo;
    }

    public static T Pop<T>(GameObject prefab)
    {
        return Pop(prefab).GetComponent<T>();
    }

    public static void Push(PooledObject pooled)
    {
        GameObject go = pooled.gameObject;
        Instance._objectPool[pooled.Prefab].Push(go);
        go.transform.SetParent(Instance.transform);
        go.SetActive(false);
    }

    public static void Push<T>(T component) where T : MonoBehaviour
    {
        Push(component.GetComponent<PooledObject>());
    }

    public static void Push(GameObject go)
    {
        Push(go.GetComponent<PooledObject>());
    }
}
