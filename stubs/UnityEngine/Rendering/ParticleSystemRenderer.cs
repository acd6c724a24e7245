// Stand-in for UnityEngine.ParticleSystemRenderer: the renderer a ParticleSystem draws with (sorting, material).
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
