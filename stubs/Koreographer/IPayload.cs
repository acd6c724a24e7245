// Stand-in for SonicBloom.Koreo.IPayload (Koreographer): the data carried by an event.
namespace SonicBloom.Koreo
{
    /// <summary>
    /// Marks a value that a KoreographyEvent carries.
    /// </summary>
    public interface IPayload
    {
    }
}
