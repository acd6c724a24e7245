// Stand-in for UnityEngine.Mesh: vertices, normals, uvs and triangle lists by sub-mesh, with bounds
// worked out from the vertices.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector3[] meshNormals = new Vector3[0];
        private Vector2[] meshUv = new Vector2[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
        }

        /// <summary>A copy of another mesh, as MeshFilter.mesh makes.</summary>
        internal Mesh(Mesh source)
        {
            name = source.name;
            CopyFrom(source);
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set { meshVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])meshUv.Clone(); }
            set { meshUv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        /// <summary>All sub-meshes' triangles in order; setting it leaves one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in subMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // This stub stores indices unchecked, here and in SetTriangles, whereas Unity
                // rejects a list whose length is not a multiple of three or that names a vertex
                // past the end of vertices.
                subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                if (value >= 1 && subMeshes.Count > value)
                {
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
                }
            }
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            return (int[])subMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            CheckSubMesh(submesh);
            subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
        }

        /// <summary>The box around the vertices.</summary>
        public Bounds bounds
        {
            // This stub works the box out from every vertex on each read and has no setter,
            // whereas Unity stores the bounds, lets them be set and recalculates them when
            // vertices or triangles are assigned.
            get
            {
                if (meshVertices.Length == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Bounds b = new Bounds(meshVertices[0], Vector3.zero);
                foreach (Vector3 v in meshVertices)
                {
                    b.Encapsulate(v);
                }
                return b;
            }
        }

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                throw new IndexOutOfRangeException("Mesh has no sub-mesh " + submesh + ".");
            }
        }

        private void CopyFrom(Mesh source)
        {
            meshVertices = (Vector3[])source.meshVertices.Clone();
            meshNormals = (Vector3[])source.meshNormals.Clone();
            meshUv = (Vector2[])source.meshUv.Clone();
            subMeshes = new List<int[]>();
            foreach (int[] sub in source.subMeshes)
            {
                subMeshes.Add((int[])sub.Clone());
            }
        }
    }
}
