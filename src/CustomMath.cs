using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small geometry helpers. Angles given in degrees are counter-clockwise from the positive x axis;
/// GetAngleOnCircle answers in radians between 0 and 2 pi.
/// </summary>
public static class CustomMath
{
    /// <summary>
    /// The four quarters around a point, counter-clockwise from the top right.
    /// </summary>
    public enum Quadrant
    {
        TopRight,
        TopLeft,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// The angle in radians, 0 to 2 pi, of point as seen from center.
    /// </summary>
    public static float GetAngleOnCircle(Vector2 center, Vector2 point)
    {
        float angle = Mathf.Atan2(point.y - center.y, point.x - center.x);
        if (angle < 0f)
        {
            angle += 2f * Mathf.PI;
        }
        return angle;
    }

    /// <summary>
    /// The point distance away from origin at angle degrees.
    /// </summary>
    public static Vector2 PolarOffset(Vector2 origin, float distance, float angle)
    {
        float radians = angle * Mathf.Deg2Rad;
        return origin + new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * distance;
    }

    /// <summary>
    /// The angle in degrees brought into 0 (inclusive) to 360 (exclusive).
    /// </summary>
    public static float WrapAngle(float angle)
    {
        angle %= 360f;
        if (angle < 0f)
        {
            angle += 360f;
        }
        return angle;
    }

    /// <summary>
    /// The quarter around center that point lies in, by its angle: 0 to 90 degrees is TopRight.
    /// </summary>
    public static Quadrant GetQuadrant(Vector2 center, Vector2 point)
    {
        return (Quadrant)Mathf.Min(3, (int)(GetAngleOnCircle(center, point) / (0.5f * Mathf.PI)));
    }

    /// <summary>
    /// The next index after index, going back to 0 after the last item of list.
    /// </summary>
    public static int IncrementAround<T>(int index, List<T> list)
    {
        return (index + 1) % list.Count;
    }

    /// <summary>
    /// Whether position has reached or gone past target moving along direction, on each axis that
    /// is not ignored; an axis the direction does not move along counts as passed.
    /// </summary>
    public static bool PassedTargetPoint(Vector2 position, Vector2 direction, Vector2 target, bool ignoreX, bool ignoreY)
    {
        bool passedX = ignoreX || PassedOnAxis(position.x, direction.x, target.x);
        bool passedY = ignoreY || PassedOnAxis(position.y, direction.y, target.y);
        return passedX && passedY;
    }

    private static bool PassedOnAxis(float position, float direction, float target)
    {
        if (direction > 0f)
        {
            return position >= target;
        }
        if (direction < 0f)
        {
            return position <= target;
        }
        return true;
    }

    /// <summary>
    /// The remainder of value divided by divisor, never negative for a positive divisor.
    /// </summary>
    public static int modulo(int value, int divisor)
    {
        return ((value % divisor) + divisor) % divisor;
    }

    /// <summary>
    /// The point of the line through linePoint along lineDirection that is closest to point.
    /// </summary>
    public static Vector3 NearestPointOnLine(Vector3 linePoint, Vector3 lineDirection, Vector3 point)
    {
        Vector3 direction = lineDirection.normalized;
        return linePoint + direction * Vector3.Dot(point - linePoint, direction);
    }

    /// <summary>
    /// The x and z of a 3D position, as a point on the ground plane.
    /// </summary>
    public static Vector2 ConvertToXZ(Vector3 position)
    {
        return new Vector2(position.x, position.z);
    }

    /// <summary>
    /// The unit vector pointing the way of facing.
    /// </summary>
    public static Vector2 VectorFromFacing(Facing facing)
    {
        switch (facing)
        {
            case Facing.Left:
                return Vector2.left;
            case Facing.Right:
                return Vector2.right;
            case Facing.Up:
                return Vector2.up;
            default:
                return Vector2.down;
        }
    }
}
