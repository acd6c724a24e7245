// Stand-in for SonicBloom.Koreo.TextPayload (Koreographer): a text value carried by an event.
namespace SonicBloom.Koreo
{
    /// <summary>
    /// Holds the text of a text event.
    /// </summary>
    public class TextPayload : IPayload
    {
        public string TextVal = string.Empty;
    }
}
