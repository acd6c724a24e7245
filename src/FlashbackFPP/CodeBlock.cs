/*
 * A draggable block on the code panel that holds a list of code instructions, either fixed in the
 * inspector or fetched from NodesPanel at Start. A press records the cursor origin, and Update
 * picks the block up once the cursor moves past DRAG_THRESHOLD, handing it to CodeBlocksManager,
 * which is notified again on release. A double click opens the block through CodePanel or, when
 * editing is not allowed, jitters the icon. Whenever the instructions change, the connected or
 * disconnected icon is shown and the first matching ConditionalIcon may replace the sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class CodeBlock : InteractableObject
    {
        [System.Serializable]
        public class ConditionalIcon
        {
            public Sprite icon;
            public string entityId;
            public Verb verb;
            public bool flipX;

            public bool checkParamSign;
            public bool paramNegative;
            public int parameterIntVal = -1;

            /// <summary>
            /// True when at least one instruction meets every condition. An empty entityId and a
            /// parameterIntVal of -1 act as wildcards, and the sign test runs only when
            /// checkParamSign is set. Example: with paramNegative true, intPrimative -3 passes the
            /// sign test and 0 fails it. An empty list returns false.
            /// </summary>
            public bool ConditionsMet(List<CodeInstruction> instructions)
            {
                foreach (var instr in instructions)
                {
                    var entityMet = string.IsNullOrEmpty(entityId) || instr.entity.id == entityId;
                    var signMet = !checkParamSign ||
                        (paramNegative && instr.intPrimative < 0) ||
                        (!paramNegative && instr.intPrimative >= 0);
                    var paramIsCorrect = parameterIntVal == -1 || parameterIntVal == instr.intPrimative;
                    var verbMet = instr.verb == verb;

                    if (entityMet && paramIsCorrect && signMet && verbMet)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private CodeSlot enclosingSlot;

        private SpriteRenderer editIcon;

        [Header("Visual")]
        [SerializeField]
        private List<ConditionalIcon> icons;

        public float panelEdgeBuffer;

        public bool canMoveWhilePaused;

        [Header("Audio")]
        [SerializeField]
        private string pickupSoundId;
        [SerializeField]
        private string openSoundId;

        [Header("References")]
        [SerializeField]
        private SpriteRenderer disconnectedIcon;
        [SerializeField]
        private SpriteRenderer defaultIcon;

        [Header("Fixed Instructions")]
        public bool useFixedInstructions;
        public Color baseColor = Color.white;
        public List<CodeInstruction> fixedInstructions = new List<CodeInstruction>();

        private const float DRAG_THRESHOLD = 0.5f;

        private Vector2 clickOrigin;
        private bool mouseDown;

        private bool pickedUp;

        private List<CodeInstruction> instructions = new List<CodeInstruction>();

        public CodeSlot Slot
        {
            get
            {
                return enclosingSlot;
            }
            set
            {
                enclosingSlot = value;
            }
        }
        /// <summary>
        /// A block counts as completed as soon as it holds any instruction.
        /// </summary>
        public bool Completed => instructions.Count > 0;

        public List<CodeInstruction> Instructions
        {
            get
            {
                return instructions;
            }
            // With fixed instructions the assigned list is ignored, but the icons are still
            // refreshed.
            set
            {
                if (!useFixedInstructions)
                {
                    instructions = value;
                }
                OnInstructionsUpdated();
            }
        }
        public Sprite IconSprite => defaultIcon.sprite;
        public Sprite DisconnectedSprite => disconnectedIcon.sprite;

        private void Awake()
        {
            editIcon = transform.Find("EditIcon").GetComponent<SpriteRenderer>();
            editIcon.enabled = false;
        }

        private void Start()
        {
            if (useFixedInstructions)
            {
                // Fixed blocks skip the Instructions setter, which would discard the assignment
                // anyway, and refresh their icons directly.
                instructions = fixedInstructions;
                OnInstructionsUpdated();
            }
            else
            {
                Instructions = NodesPanel.instance.GetInstructionsForBlock(this);
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }
            // Clearing mouseDown here abandons a press that is still held, so a drag cannot start
            // while the nodes panel is open or block handling is disabled.
            if (NodesPanel.instance.Active || !CodePanel.instance.CanManipulateBlocks)
            {
                mouseDown = false;
            }

            if (mouseDown && !pickedUp && Vector2.Distance(Cursor.instance.transform.position, clickOrigin) > DRAG_THRESHOLD)
            {
                PickUpBlock();
            }
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.PixelMouse;
        }

        public override void OnCursorSelectStart()
        {
            clickOrigin = Cursor.instance.transform.position;
            mouseDown = true;
        }

        public override void OnCursorSelectEnd()
        {
            // A click that never passed the drag threshold only clears the press. The manager
            // hears only about releases of blocks that were picked up.
            if (mouseDown && pickedUp)
            {
                CodeBlocksManager.instance.OnCodeBlockReleased(this);
            }
            mouseDown = false;
        }

        public override void OnCursorEnter()
        {
            if (!useFixedInstructions)
            {
                editIcon.enabled = true;
            }
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            if (!useFixedInstructions)
            {
                editIcon.enabled = false;
            }
        }

        public void ReleaseBlock()
        {
            if (pickedUp)
            {
                AudioController.Instance.PlaySoundWithPitch(pickupSoundId, 0.75f, 0.8f);
                pickedUp = false;
                mouseDown = false;
            }
        }

        protected override void OnDoubleClick()
        {
            if (useFixedInstructions || !NodesPanel.instance.PuzzlesAllowed)
            {
                AudioController.Instance.PlaySoundWithPitch(pickupSoundId, 0.65f, 0.8f);
                StartIconJitter();
            }
            else
            {
                AudioController.Instance.PlaySound(openSoundId);
                CodePanel.instance.CodeBlockTransition(this);
            }
        }

        private void PickUpBlock()
        {
            // The pickup sound plays only for a block that is not sitting in a slot. pickedUp is
            // set only when the panel allows manipulation.
            if (Slot == null)
            {
                AudioController.Instance.PlaySound(pickupSoundId);
            }
            if (CodePanel.instance.CanManipulateBlocks)
            {
                CodeBlocksManager.instance.OnCodeBlockSelected(this);
                pickedUp = true;
            }
        }

        private void TryApplyConditionalIcon()
        {
            // flipX is reset first so a flip from an earlier match does not persist. Entries are
            // tested in list order and the first match wins; if none matches, the sprite keeps
            // whatever it last had.
            defaultIcon.flipX = false;
            if (icons.Count > 0)
            {
                var conditionalIcon = icons.Find(x => x.ConditionsMet(instructions));
                if (conditionalIcon != null)
                {
                    defaultIcon.sprite = conditionalIcon.icon;
                    defaultIcon.flipX = conditionalIcon.flipX;
                }
            }
        }

        private void OnInstructionsUpdated()
        {
            disconnectedIcon.gameObject.SetActive(!Completed);
            defaultIcon.gameObject.SetActive(Completed);
            TryApplyConditionalIcon();
        }

        private void StartIconJitter()
        {
            // Offsets the icon and its Border child by 0.1 units in a random direction, and
            // StopIconJitter returns both to zero after 0.1 s.
            Vector2 offset = Random.insideUnitCircle.normalized * 0.1f;
            defaultIcon.transform.localPosition = offset;
            transform.Find("Border").transform.localPosition = offset;
            CustomCoroutine.WaitThenExecute(0.1f, StopIconJitter);
        }

        private void StopIconJitter()
        {
            defaultIcon.transform.localPosition = Vector2.zero;
            transform.Find("Border").transform.localPosition = Vector2.zero;
        }
    }
}
