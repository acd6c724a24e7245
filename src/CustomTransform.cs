/*
 * Starts at t's parent, skipping t itself, and walks up. It returns the first T component found,
 * or null once the root is passed.
 */
using UnityEngine;

public class CustomTransform
{
    public static T GetComponentInParent<T>(Transform t) where T : Object
    {
        Transform hierarchyT = t;
        T result = null;
        while (hierarchyT.parent != null && result == null)
        {
            hierarchyT = hierarchyT.parent;
            result = hierarchyT.GetComponent<T>();
        }
        
        return result;
    }
}
