/*
 * Lazily creates one shared instance per derived type under a lock, and runs its Create hook
 * before returning it. The constructor already stores the object as the instance, so code in
 * Create that calls Instance() gets the half-built object instead of recursing. Destroy empties
 * the slot only while this object is still the current instance.
 */
using System;

namespace Hotfix.Engine.Base.Singletons
{
    public abstract class Singleton<T> : BaseObject where T : BaseObject, new()
    {
        protected Singleton()
        {
            _instance = this as T;
        }

        protected override void OnDestroy()
        {
            if ((object) _instance == this)
            {
                _instance = null;
            }
        }

        private static readonly object _lockObject = new object();
        private static volatile T _instance = null;
        private static volatile bool _creating = false;

        public static T Instance()
        {
            // The _creating flag makes other threads wait on the lock while Create runs, instead
            // of taking the early instance the constructor stored. The creating thread re-enters
            // the same lock and gets that early instance.
            if (_instance == null || _creating)
            {
                lock (_lockObject)
                {
                    if (_instance == null)
                    {
                        _creating = true;
                        try
                        {
                            _instance = NewInstance();
                        }
                        finally
                        {
                            _creating = false;
                        }
                    }
                }
            }

            return _instance;
        }

        private static T NewInstance()
        {
            var instance = Activator.CreateInstance<T>();
            instance.Create();
            return instance;
        }
    }
}
