/*
 * Stretches and turns one mesh so that it spans two points: it sits at their midpoint, is rotated
 * toward them, and is scaled to their distance, with its texture tiled to match.
 */
using UnityEngine;

public class PathSegment : MonoBehaviour {

    Transform t;
    public Vector3 point1;
    public Vector3 point2;

    Vector3 originalScale;

    void Awake()
    {
        t = GetComponent<Transform>();
        // The scale is captured before any stretching, and later calls divide by it to work out
        // texture tiling.
        originalScale = transform.localScale;
    }

    public void SetPoints(Vector3 p1, Vector3 p2)
    {
        point1 = p1;
        point2 = p2;

        Vector3 midPoint = (p1 + p2) * 0.5f;

        t.position = midPoint;

        //Rotate to point in the correct direction
        float angle = Vector2.Angle(Vector2.up, p1 - p2);
        // Vector2.Angle is unsigned, from 0 to 180, so rightward segments are mirrored. Example:
        // for p1 (0,0) and p2 (1,0), the angle is 90, becomes 270, and gives z = 90.
        if (p1.x < p2.x)
            angle = 360f - angle;
        t.localRotation = Quaternion.Euler(0, 180, angle - 180);


        //scale length
        float length = Vector2.Distance(p1, p2);
        // Example: with an original y of 1 and a length of 3, the texture tiles three times along
        // the segment.
        t.localScale = new Vector3(t.localScale.x, length, t.localScale.z);
    
        //WordWrap the texture
        GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, t.localScale.y / originalScale.y);
        
    }
}
