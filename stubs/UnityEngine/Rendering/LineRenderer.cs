// Stand-in for UnityEngine.LineRenderer: keeps its points (two by default, as in Unity), colours and widths.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] points = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        /// <summary>The number of points; growing it adds points at the origin.</summary>
        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer has no point " + index + ".");
            }
            points[index] = position;
        }

        /// <summary>Sets the first positionCount points; extra positions are ignored, as in Unity.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        }
    }
}
