// Replacement for vFrame's vFrame.Core.Singletons.Singleton<T>: one lazily created instance per type.
using System;

namespace vFrame.Core.Singletons
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static readonly object LockObject = new object();
        private static T _instance;

        /// <summary>
        /// The instance is made with Activator on first use; later calls return the same one.
        /// </summary>
        public static T Instance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = Activator.CreateInstance<T>();
                    }
                }
            }

            return _instance;
        }
    }
}
