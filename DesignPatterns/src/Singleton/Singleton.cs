using System;

namespace DesignPatterns.Singleton
{
    /// <summary>
    ///     Singleton.
    /// </summary>
    public sealed class Singleton<T> where T : new()
    {
        /// <summary>
        ///     Private constructor.
        /// </summary>
        private Singleton()
        {
        }

        /// <summary>
        ///     Gets the instance of is this object.
        /// </summary>
        public static T Instance
        {
            get { return Nested.instance; }
        }

        private class Nested
        {
            /// <summary>
            /// The explicit static constructor makes the instance be created on first access to
            /// Instance, not earlier.
            /// </summary>
            static Nested() { }
            /// <summary>
            /// The runtime runs type initialization once, so concurrent first calls share one
            /// instance.
            /// </summary>
            internal static readonly T instance = Activator.CreateInstance<T>();
        }
    }
}
