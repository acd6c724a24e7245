using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(PathPool))]
public class PathRenderer : MonoBehaviour {

    //Segment prefab
    public GameObject segment;
    private PathPool pool;

    public float width;
    public Material mat;

    public List<Vector3> points = new List<Vector3>();
    private List<GameObject> segments = new List<GameObject>();

    public GameObject headSpriteAsset;
    private GameObject headSprite;

    public GameObject PathHead
    {
        get { return headSprite; }
    }

    public Vector2 EndPoint
    {
        get {  return points[points.Count - 1]; }
    }

    public GameObject HeadSegment
    {
        get
        {
            if (segments.Count > 0)
                return segments[segments.Count - 1];
            else
                return null;
        }
    }

	void Start () 
    {
        pool = GetComponent<PathPool>();
    }

    /// <summary>
    /// Rebuilds every segment from pointList. n points give n-1 segments; with fewer than 2 points
    /// none are drawn.
    /// </summary>
    public void CreateLine(List<Vector3> pointList, bool head, Color c)
    {
        // The points list is cleared here too, so CreateSegment rebuilds it from pointList.
        ClearSegments();
        points.Clear();

        //Create new lines
        for (int i = 1; i < pointList.Count; i++)
        {
            CreateSegment(pointList[i - 1], pointList[i], c);
        }

        //Move the head sprite
        if (head)
        {
            if (headSprite == null)
            {
                headSprite = Instantiate(headSpriteAsset) as GameObject;
                headSprite.transform.parent = transform;
            }
            else
            {
                headSprite.GetComponent<Renderer>().enabled = true;
            }

            // Rotation needs at least two recorded points; with fewer, the head keeps its previous
            // transform.
            UpdateHead();
            headSprite.GetComponent<SpriteRenderer>().color = c;
        }
        else
        {
            if (headSprite != null)
            {
                headSprite.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    void UpdateHead()
    {
        if (headSprite != null && points.Count > 1)
        {
            headSprite.transform.position = EndPoint;
            // The added 90 degrees turns the head sprite from the angle returned by
            // GetAngleOnCircle to match the sprite's own orientation.
            headSprite.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * CustomMath.GetAngleOnCircle(points[points.Count - 2], points[points.Count - 1]) + 90);
        }
    }

    public void Clear()
    {
        if (headSprite)
        {
            headSprite.GetComponent<Renderer>().enabled = false;
        }

        ClearSegments();

        //Clear the points
        points.Clear();
        
    }

    /// <summary>
    /// Segments go back into the pool when one exists; Destroy is the fallback when pool is unset,
    /// before Start has run.
    /// </summary>
    void ClearSegments()
    {
        //Pool any objects that already exist, or else destroy them
        for (int i = 0; i < segments.Count; i++)
        {
            //Revert to pool just for safety
            if (pool != null)
                pool.AddToPool(segments[i]);
            else
                Destroy(segments[i]);
        }

        segments.Clear();
    }

    public void CreateSegment(Vector3 p1, Vector3 p2, Color c)
    {
        GameObject seg = null;
        if (pool != null)
        {
            seg = pool.DrawFromPool();
        }
        //Init failed, create a new segment and do first-time initiation
        if (seg == null)
        {
            //Create segment locally
            seg = Instantiate(segment) as GameObject;
            // First-time setup, done only for fresh instances. Pooled segments keep their material
            // and width from when they were created.
            seg.GetComponent<Renderer>().material = mat;
            
            //Apply correct width
            seg.transform.localScale = new Vector3(width, seg.transform.localScale.y, seg.transform.localScale.z);

        }

        //Apply repeated actions of creating a segment

        //Parenting
        PathSegment segScript = seg.GetComponent<PathSegment>();
        segScript.SetPoints(p1, p2);

        seg.transform.parent = transform;
        // The "_TintColor" property is set on the renderer's per-instance material, so every
        // segment can have its own color.
        seg.GetComponent<MeshRenderer>().material.SetColor("_TintColor", c);

        // A p1 equal to the last recorded point is skipped so shared endpoints of consecutive
        // segments are stored once.
        // Example: segments A-B then B-C give points A,B,C. A zero-length segment adds its end point
        // like any other.
        if (points.Count == 0 || points[points.Count - 1] != p1)
            points.Add(p1);
        points.Add(p2);

        segments.Add(seg);
    }

    public void DestroyLastSegment()
    {
        if (segments.Count > 0)
        {
            // Destroyed instead of pooled; the matching end point is removed from points too.
            Destroy(segments[segments.Count - 1]);
            segments.RemoveAt(segments.Count - 1);
            if (points.Count > 0)
                points.RemoveAt(points.Count - 1);
            UpdateHead();
        }
    }

    //Changes a single point on the path
    public void ChangePoint(int index, Vector3 newPoint)
    {
        // Assumes points and segments are aligned as point i joining segment i-1 and segment i.
        // Segments that do not start at the previous end point can break that alignment.
        points[index] = newPoint;

        if (index == 0)
        {
            //First vertex affects only one segment
            PathSegment segment = segments[0].GetComponent<PathSegment>();
            segment.SetPoints(newPoint, segment.point2);
        }
        else if (index == points.Count - 1)
        {
            //Last vertex affecst only one segment
            PathSegment segment = segments[segments.Count - 1].GetComponent<PathSegment>();
            segment.SetPoints(segment.point1, newPoint);
        }
        else
        {
            //Two segments affected
            PathSegment segment1 = segments[index - 1].GetComponent<PathSegment>();
            PathSegment segment2 = segments[index].GetComponent<PathSegment>();

            segment1.SetPoints(segment1.point1, newPoint);
            segment2.SetPoints(newPoint, segment2.point2);
        }

        UpdateHead();
    }
}
