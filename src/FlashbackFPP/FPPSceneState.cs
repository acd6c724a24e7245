namespace FlashbackFPP
{
    /// <summary>
    /// Saved state of one scene of the chapter: whether the room was reached and its folding phase.
    /// </summary>
    [System.Serializable]
    public class FPPSceneState
    {
        public string sceneId;
        public bool reachedRoom;
        public int phaseIndex;
    }
}
