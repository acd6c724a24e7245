// Stand-in for Steamworks.Callback<T> (Steamworks.NET): a registration for one kind of Steam callback.
namespace Steamworks
{
    /// <summary>
    /// Holds a handler for callbacks of type T. Without Steam, no callback ever arrives, so the
    /// handler is kept and never called.
    /// </summary>
    public sealed class Callback<T>
    {
        /// <summary>
        /// The handler's shape.
        /// </summary>
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        /// <summary>
        /// Registers a handler and returns its registration.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }
}
