// Stand-in for SonicBloom.Koreo.KoreographyEventCallback (Koreographer): the listener shape.
namespace SonicBloom.Koreo
{
    /// <summary>
    /// Called with each event whose time the music passes.
    /// </summary>
    public delegate void KoreographyEventCallback(KoreographyEvent koreoEvent);
}
