using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity's built-in serialization can only handle references in a Scene context (direct refs to objects that are present in the scene hierachy).
/// As a result, references to prefabs and scriptable objects within other classes are not retained across editor/player sessions.
/// This class gets around that limitation by storing the necessary data to find a ScriptableObject in a project folder.
/// </summary>
[Serializable]
public class ScriptableObjectReference
{
    private ScriptableObject obj;

    public string folderName = string.Empty;
    public string fileName = string.Empty;

    public ScriptableObjectReference(string folderName, ScriptableObject obj)
    {
        this.obj = obj;
        this.folderName = folderName;
        // obj must not be null here, since its name is read.
        this.fileName = obj.name;
    }

    public static List<T> ConvertList<T>(List<ScriptableObjectReference> references) where T : class
    {
        List<T> converted = new List<T>();
        foreach (ScriptableObjectReference reference in references)
        {
            if (reference != null)
            {
                // References that fail to load or are not of type T are skipped, so the result can
                // be shorter than the input.
                T obj = reference.GetObject() as T;
                if (obj != null)
                {
                    converted.Add(obj);
                }
            }
        }
        return converted;
    }

    public ScriptableObject GetObject()
    {
        TryLoadObject();
        if (obj != null)
        {
            return obj;
        }
        return null;
    }

    /// <summary>
    /// Loads lazily and caches; folderName must end with a separator because it is concatenated
    /// directly with fileName.
    /// </summary>
    private void TryLoadObject()
    {
        if (obj == null)
        {
            obj = Resources.Load<ScriptableObject>(folderName + fileName);
        }
    }
}
