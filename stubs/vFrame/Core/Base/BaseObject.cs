// Replacement for vFrame's vFrame.Core.Base.BaseObject<T>: Create(arg) and Destroy() forward to the
// subclass hooks, each at most once per creation.
namespace vFrame.Core.Base
{
    public abstract class BaseObject<T>
    {
        private bool _created;

        public void Create(T arg)
        {
            _created = true;
            OnCreate(arg);
        }

        public void Destroy()
        {
            if (!_created)
            {
                return;
            }

            _created = false;
            OnDestroy();
        }

        protected abstract void OnCreate(T arg);

        protected abstract void OnDestroy();
    }
}
