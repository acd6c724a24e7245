// Stand-in for UnityEngine.Renderer: enabled, sorting layer and order, materials (the material getter
// gives the renderer its own copy, as Unity does) and world bounds worked out from the transform.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;
        [System.NonSerialized]
        private bool ownsMaterial;
        private int layerId;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public int sortingLayerID
        {
            get { return layerId; }
            set { layerId = SortingLayer.IsValid(value) ? value : 0; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(layerId); }
            set { layerId = SortingLayer.NameToID(value); }
        }

        /// <summary>The material as assigned, shared with other renderers.</summary>
        public Material sharedMaterial
        {
            get { return shared; }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        /// <summary>This renderer's own material: the shared one is copied on first read.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null)
                {
                    shared = new Material(shared);
                    shared.name = shared.name + " (Instance)";
                    ownsMaterial = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        /// <summary>The drawn area in local space; a unit quad unless the renderer knows better.</summary>
        internal virtual Bounds LocalBounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
        }

        /// <summary>The world-space box around the local bounds' corners moved by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }
}
