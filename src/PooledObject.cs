using UnityEngine;

/// <summary>
/// An instance that ObjectPool recycles. Prefab links it to its stack, and DefaultPoolSize is how
/// many the pool makes of its prefab up front.
/// </summary>
public class PooledObject : MonoBehaviour
{
    [SerializeField]
    private int defaultPoolSize;

    public int DefaultPoolSize { get { return defaultPoolSize; } }

    public GameObject Prefab { get; set; }

    /// <summary>
    /// Takes the instance out of the pool: off the pool's transform and active again.
    /// </summary>
    public void Pop()
    {
        transform.SetParent(null);
        gameObject.SetActive(true);
    }
}
