/*
 * A singleton that runs a code slot's block. For each instruction in order, it applies the
 * instruction to the game panel and then notifies the console and the puzzle sequencer. A slot
 * with no block does nothing.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class InputListener : MonoBehaviour
    {
        public static InputListener instance;

        private void Awake()
        {
            instance = this;
        }

        public void OnSlotButtonActivated(CodeSlot slot)
        {
            if(slot.Block != null)
            {
                foreach(CodeInstruction instruction in slot.Block.Instructions)
                {
                    GamePanel.instance.ProcessInstruction(instruction);
                    CodeConsole.instance.OnInstructionExecuted(instruction);
                    CodePuzzleSequencer.instance.OnInstructionExecuted(instruction);
                }
            }
        }
    }
}
