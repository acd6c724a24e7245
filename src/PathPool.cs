/*
 * Keeps spare path segments on a LIFO stack, hiding them when they are returned and showing them
 * again when they are drawn back out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathPool : MonoBehaviour 
{
    public Stack<GameObject> objectPool = new Stack<GameObject>();

    public GameObject DrawFromPool()
    {
        // An empty pool returns null, which tells the caller to create a new segment.
        if (objectPool.Count == 0)
            return null;

        GameObject toReturn = objectPool.Pop();
        toReturn.GetComponent<Renderer>().enabled = true;
        return toReturn;
    }

    public void AddToPool(GameObject obj)
    {
        objectPool.Push(obj);
        obj.GetComponent<Renderer>().enabled = false;

    }
}
