// Stand-in for the LanroLia platform framework: lazily created single instance of a class.
using System;

namespace LanroLia.Utils
{
    /// <summary>
    /// Gives the one instance of <typeparamref name="T"/>, created on first use.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly Lazy<T> s_instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        /// <summary>
        /// The single instance.
        /// </summary>
        public static T Instance => s_instance.Value;
    }
}
