// Stand-in for SonicBloom.Koreo.KoreographyEvent (Koreographer): a cue at a sample time of a music track.
namespace SonicBloom.Koreo
{
    /// <summary>
    /// A cue that starts at StartSample (in samples of the music) and may carry a payload.
    /// </summary>
    public class KoreographyEvent
    {
        public int StartSample;
        public int EndSample;
        public IPayload Payload;

        /// <summary>
        /// True if the payload is text.
        /// </summary>
        public bool HasTextPayload()
        {
            return Payload is TextPayload;
        }

        /// <summary>
        /// The payload's text, or empty when it carries none.
        /// </summary>
        public string GetTextValue()
        {
            TextPayload text = Payload as TextPayload;
            return text != null ? text.TextVal : string.Empty;
        }
    }
}
