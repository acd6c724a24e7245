using UnityEngine;
using System.Collections.Generic;

public class CustomLayerMask
{
    /// <summary>
    /// A layer is kept when its bit is already set in the mask and it has a name. For example, mask
    /// 9 sets bits 0 and 3, so their names are returned if defined.
    /// </summary>
    public static List<string> LayerMaskToList(int layermask)
    {
        List<string> layers = new List<string>();
        for (int i = 0; i <= 31; i++)
        {
            var layername = LayerMask.LayerToName(i); //returns name of the layer, set in Tags and Layers
            if (layername.Length > 0 && layermask == (layermask | (1 << i)))
                layers.Add(layername);
        }
        return layers;
    }

    /// <summary>
    /// Layers 0 and 3 give 1 | 8 = 9. With aExclude, the result is ~9, which selects every other
    /// layer.
    /// </summary>
    public static int CreateLayerMask(bool aExclude, params int[] aLayers)
    {
        int mask = 0;
        foreach (var layer in aLayers)
            mask |= 1 << layer;
        if (aExclude)
            mask = ~mask;
        return mask;
    }
}
