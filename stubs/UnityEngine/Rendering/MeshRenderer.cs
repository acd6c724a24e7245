// Stand-in for UnityEngine.MeshRenderer: a renderer whose bounds are those of the MeshFilter's mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds;
            }
        }
    }
}
