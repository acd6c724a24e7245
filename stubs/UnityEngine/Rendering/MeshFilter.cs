// Stand-in for UnityEngine.MeshFilter: holds the mesh drawn by the object's MeshRenderer; reading
// `mesh` gives the filter its own copy of a shared mesh, as Unity does.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh shared;
        [System.NonSerialized]
        private bool ownsMesh;

        public Mesh sharedMesh
        {
            get { return shared; }
            set
            {
                shared = value;
                ownsMesh = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (shared == null)
                {
                    shared = new Mesh();
                    ownsMesh = true;
                }
                else if (!ownsMesh)
                {
                    shared = new Mesh(shared);
                    shared.name = shared.name + " Instance";
                    ownsMesh = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMesh = false;
            }
        }
    }
}
