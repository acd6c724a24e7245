// Stand-in for UnityEngine.Video.VideoClip: a video's length, frame rate and frame count. A blank
// placeholder clip lasts 1 s at 30 frames a second.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public VideoClip()
        {
            frameRate = 30.0;
            frameCount = 30;
        }

        public double frameRate { get; private set; }
        public ulong frameCount { get; private set; }

        /// <summary>Seconds: frame count divided by frame rate.</summary>
        public double length
        {
            get { return frameRate > 0.0 ? frameCount / frameRate : 0.0; }
        }
    }
}
