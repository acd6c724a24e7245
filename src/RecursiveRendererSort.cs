using UnityEngine;

/// <summary>
/// Raises or lowers every renderer below it by sortOrder on top of its original order, so they keep
/// their relative order. A sortOrder set before Start, as on a new instance, is applied at Start.
/// </summary>
public class RecursiveRendererSort : MonoBehaviour
{
    public int sortOrder;

    private Renderer[] renderers;
    private int[] originalOrders;

    private void Start()
    {
        Apply();
    }

    public void SetSortingOrder(int order)
    {
        sortOrder = order;
        Apply();
    }

    /// <summary>
    /// Adds the change to the current sortOrder.
    /// </summary>
    public void ChangeSortingOrder(int change)
    {
        SetSortingOrder(sortOrder + change);
    }

    /// <summary>
    /// The original orders are taken on first use.
    /// </summary>
    private void Apply()
    {
        if (renderers == null)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
            originalOrders = new int[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                originalOrders[i] = renderers[i].sortingOrder;
            }
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingOrder = originalOrders[i] + sortOrder;
        }
    }
}
