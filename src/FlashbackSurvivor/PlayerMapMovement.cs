/*
 * Moves the player's figure between overworld map nodes. A pressed node becomes a path, each node
 * on it first runs its map sequences, and then the figure glides there along a smoothing curve
 * while the directional animation follows each frame's actual displacement. The facing and the
 * destination node id are written into the survivor save data as they change, and Start restores
 * them when the map scene is loaded again. Every frame the root sprite takes its order from the
 * overworld grid. Each child sprite and particle renderer is then offset from it by the order it
 * had at startup.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using System.Collections.Generic;
    using FlashbackSorceress;
    using SaveLoad;
    using UnityEngine;

    public class PlayerMapMovement : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake so other map scripts can reach the player; a second instance awoken later
        /// would replace it.
        /// </summary>
        public static PlayerMapMovement instance;
        public MapNode startNode;
        [SerializeField]
        private MultiDirectionalAnim anim = null;
        public float speed;
        [SerializeField]
        private AnimationCurve motionSmoothCurve = null;

        private Vector2 startMovePosition;
        private Vector2 intendedPosition;
        private float moveTimer;
        private MapNode currentNode;

        [Header("Head Sprite")]
        [SerializeField]
        private Sprite frontUnhoodedHead = null;
        [SerializeField]
        private Sprite sideUnhoodedHead = null;
        [SerializeField]
        private Sprite backUnhoodedHead = null;

        [SerializeField]
        private SpriteRenderer frontHead = null;

        [SerializeField]
        private SpriteRenderer sideHead = null;

        [SerializeField]
        private SpriteRenderer backHead = null;
        /// <summary>
        /// Stands the figure slightly below each node's pivot; e.g. a node at (2, 3) places the
        /// figure at (2, 2.9).
        /// </summary>
        private readonly Vector2 NODE_OFFSET = new Vector2(0.0f, -0.1f);

        /// <summary>
        /// Startup sorting order of every child renderer, including inactive ones; SetSortOrder
        /// treats these as offsets added to the root's order, so they must stay as recorded.
        /// </summary>
        private Dictionary<Renderer, int> originalSortOrders = new Dictionary<Renderer, int>();

        public MapNode CurrentNode { get { return this.currentNode; } }

        private void Awake()
        {
            PlayerMapMovement.instance = this;
            // Without this progress flag the heads show unhooded sprites; front and side also
            // overwrite their CharacterFace's first emotion entry so it shows the same sprite,
            // while the back head only gets its sprite swapped.
            if (!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_4"))
            {
                if (this.frontHead != null)
                {
                    this.frontHead.sprite = this.frontUnhoodedHead;
                    this.frontHead.GetComponent<CharacterFace>().emotionSprites[0].face = this.frontUnhoodedHead;
                }
                if (this.sideHead != null)
                {
                    this.sideHead.sprite = this.sideUnhoodedHead;
                    this.sideHead.GetComponent<CharacterFace>().emotionSprites[0].face = this.sideUnhoodedHead;
                }
                if (this.backHead != null) { this.backHead.sprite = this.backUnhoodedHead; }
            }
        }

        private void Start()
        {
            this.currentNode = this.startNode;
            if (SceneLoader.CurrentScene == "flashback_survivor_map")
            {
                this.anim.AnimateMovement(CustomMath.VectorFromFacing(GameData.SurvivorData.overworldFacing));
                // A saved node id of 0 is treated as nothing saved, so the serialized start node
                // is kept.
                if (GameData.SurvivorData.overworldNodeId != 0) { this.currentNode = MapNodeManager.instance.GetNodeWithSaveId(GameData.SurvivorData.overworldNodeId); }
            }
            this.currentNode.OnBecomeOccupied();
            // Start, intended and actual positions are set to one point, so Update's lerp holds
            // still until the first MoveToNode.
            this.transform.position = this.startMovePosition = this.intendedPosition = (Vector2)this.currentNode.transform.position + this.NODE_OFFSET;

            // catalogue all the renderers for sorting later
            foreach (SpriteRenderer renderer in this.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Dictionary.Add throws on a repeated key, so this cataloguing can only run once
                // per instance; the root renderer is recorded too, but SetSortOrder skips it.
                this.originalSortOrders.Add(renderer, renderer.sortingOrder);
            }

            foreach (ParticleSystem particles in this.GetComponentsInChildren<ParticleSystem>(true))
            {
                Renderer renderer = particles.GetComponent<Renderer>();
                this.originalSortOrders.Add(renderer, renderer.sortingOrder);
            }

            this.SetSortOrder();

            this.StartCoroutine(this.ArmsLegsMissingBugHackFix());
        }

        /// <summary>
        /// Deactivates the animation object and reactivates it after the current frame has
        /// rendered, so its components go through a disable and enable cycle; Start does not wait
        /// for this.
        /// </summary>
        private IEnumerator ArmsLegsMissingBugHackFix()
        {
            this.anim.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
            this.anim.gameObject.SetActive(true);
        }

        private void Update()
        {
            // While paused, neither the timer nor sorting advances, so a move resumes where it
            // stopped.
            if (InGameOptions.Paused) { return; }

            Vector2 oldPosition = this.transform.position;
            // moveTimer is the curve's input: with speed 2 it reaches 1 after half a second, and
            // Lerp clamps the curve value to 0..1.
            this.moveTimer += Time.deltaTime * this.speed;
            Vector2 newPosition = Vector2.Lerp(this.startMovePosition, this.intendedPosition, this.motionSmoothCurve.Evaluate(this.moveTimer));
            this.transform.position = new Vector3(newPosition.x, newPosition.y, this.transform.position.z);
            // Fed the real displacement rather than the path direction, so the animation gets a
            // zero vector once the figure stops.
            this.anim.AnimateMovement((Vector2)this.transform.position - oldPosition);

            // save this in case we exit the map level and return - don't want to restart the facing
            GameData.SurvivorData.overworldFacing = this.anim.Facing;

            // We need to update sorting orders every frame because animations apparently reset them
            this.SetSortOrder();
        }

        public void OnNodePressed(MapNode node)
        {
            // Planned from currentNode, which MoveToNode sets when a leg begins, so a press
            // mid-walk plans from the node being walked toward; a null or empty path leaves the
            // current walk running.
            List<MapNode> pathToNode = MapNodeManager.instance.GetPathToNode(this.currentNode, node);
            if (pathToNode != null && pathToNode.Count > 0)
            {
                // Cancels the walk in progress; the new first leg starts from the live position,
                // so the figure turns without snapping.
                this.StopAllCoroutines();
                this.StartCoroutine(this.MoveAlongNodePath(pathToNode));
            }
        }

        private void MoveToNode(MapNode node)
        {
            // Targeting the occupied node changes nothing: no timer reset, occupancy callbacks or
            // MapController notice.
            if (node != this.currentNode)
            {
                // Written when the leg begins, not on arrival, so a save taken mid-walk records
                // the destination.
                GameData.SurvivorData.overworldNodeId = node.saveLoadID;
                this.moveTimer = 0.0f;
                this.startMovePosition = this.transform.position;
                this.intendedPosition = (Vector2)node.transform.position + this.NODE_OFFSET;
                this.currentNode.OnBecomeUnoccupied();
                this.currentNode = node;
                this.currentNode.OnBecomeOccupied();
                // MapController is told about the node as the leg starts, before the figure gets
                // there.
                MapController.instance.OnNodeReached(node);
            }
        }

        private IEnumerator MoveAlongNodePath(List<MapNode> nodePath)
        {
            // Animation playback scales with walking speed, e.g. speed 1.4 plays at 2x; 1x is
            // restored after the last node.
            this.anim.SetSpeedForAllAnims(this.speed / 0.7f);
            foreach (MapNode node in nodePath)
            {
                // A node's map sequences finish before the step onto it begins, so a sequence
                // holds the player at the previous node.
                yield return this.StartCoroutine(MapNodeManager.instance.RunMapSequencesForNode(node));
                this.MoveToNode(node);
                // Vector2 equality is approximate; the wait ends only once the figure reaches the
                // destination, which needs the smoothing curve to end at 1.
                yield return new WaitUntil(() => (Vector2)this.transform.position == this.intendedPosition);
            }
            this.anim.SetSpeedForAllAnims(1.0f);
        }

        /// <summary>
        /// Root goes on the grid order first, then each active child is stacked on it; e.g. a child
        /// recorded at 2 over a root at 40 becomes 42.
        /// </summary>
        private void SetSortOrder()
        {
            SpriteRenderer baseRenderer = this.GetComponent<SpriteRenderer>();
            OverworldSorter.SetSortOrder(baseRenderer);

            // set sort-orders according to overworld grid
            foreach (SpriteRenderer renderer in this.GetComponentsInChildren<SpriteRenderer>())
            {
                // Renderers added after Start are not in the table and keep their own order; the
                // root is excluded so it isn't offset by itself.
                if (this.originalSortOrders.ContainsKey(renderer) && renderer != baseRenderer)
                {
                    renderer.sortingOrder = this.originalSortOrders[renderer] + baseRenderer.sortingOrder;
                }
            }
            foreach (ParticleSystem particles in this.GetComponentsInChildren<ParticleSystem>())
            {
                Renderer renderer = particles.GetComponent<Renderer>();
                if (this.originalSortOrders.ContainsKey(renderer))
                {
                    renderer.sortingOrder = this.originalSortOrders[renderer] + baseRenderer.sortingOrder;
                }
            }
        }

        private void OnFootstepKeyframe()
        {
            AudioSource footsnure = AudioController.Instance.PlayRandomSound("Footsteps_Grass", true, false);
            footsnure.volume = 0.25f; // quieter than normal grass footsteps
        }
    }
}
