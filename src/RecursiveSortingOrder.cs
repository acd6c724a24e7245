using UnityEngine;

/// <summary>
/// Sorts every renderer below it (sprites, text, particles...) as one: each keeps its offset from
/// the lowest of their original orders, and SetSortingOrder moves that base. The offsets are taken
/// on first use, which may come before Awake when the object starts inactive.
/// </summary>
public class RecursiveSortingOrder : MonoBehaviour
{
    private Renderer[] renderers;
    private int[] offsets;
    private int sortingOrder;
    private int lastOrderChange;

    /// <summary>
    /// The base order: the order of the lowest renderer.
    /// </summary>
    public int SortingOrder
    {
        get
        {
            Capture();
            return sortingOrder;
        }
    }

    /// <summary>
    /// The order last passed to SetSortingOrder, 0 before any.
    /// </summary>
    public int LastOrderChange { get { return lastOrderChange; } }

    /// <summary>
    /// Moves the base to the given order, and moves every renderer to the layer unless it is empty.
    /// </summary>
    public void SetSortingOrder(int order, string layer = "")
    {
        Capture();
        sortingOrder = order;
        lastOrderChange = order;
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingOrder = order + offsets[i];
        }

        if (!string.IsNullOrEmpty(layer))
        {
            SetSortingLayer(layer);
        }
    }

    public void SetSortingLayer(string layer)
    {
        Capture();
        foreach (Renderer r in renderers)
        {
            r.sortingLayerName = layer;
        }
    }

    private void Capture()
    {
        if (renderers != null)
        {
            return;
        }

        renderers = GetComponentsInChildren<Renderer>(true);
        offsets = new int[renderers.Length];
        sortingOrder = renderers.Length > 0 ? int.MaxValue : 0;
        foreach (Renderer r in renderers)
        {
            sortingOrder = Mathf.Min(sortingOrder, r.sortingOrder);
        }
        for (int i = 0; i < renderers.Length; i++)
        {
            offsets[i] = renderers[i].sortingOrder - sortingOrder;
        }
    }
}
