/*
 * Gives objects a two-step lifecycle: public Create and Destroy forward to protected OnCreate and
 * OnDestroy hooks that a subclass must supply. The generic variants add a Create overload taking
 * one to four typed arguments, which it forwards to a matching abstract OnCreate, and give the
 * parameterless hook an empty override so a subclass only implements the typed one.
 */
namespace Hotfix.Engine.Base
{
    public abstract class BaseObject : IBaseObject
    {
        protected abstract void OnCreate();

        protected abstract void OnDestroy();

        public void Create()
        {
            OnCreate();
        }

        public void Destroy()
        {
            OnDestroy();
        }
    }
    
    public abstract class BaseObject<T1> : BaseObject, IBaseObject<T1>
    {
        protected abstract void OnCreate(T1 arg1);

        public void Create(T1 arg1)
        {
            OnCreate(arg1);
        }

        /// <summary>
        /// Empty, so calling the inherited parameterless Create on a typed object runs no setup,
        /// and subclasses need not write two creation hooks.
        /// </summary>
        protected override void OnCreate()
        {
        }
    }
    
    public abstract class BaseObject<T1, T2> : BaseObject, IBaseObject<T1, T2>
    {
        protected abstract void OnCreate(T1 arg1, T2 arg2);

        public void Create(T1 arg1, T2 arg2)
        {
            OnCreate(arg1, arg2);
        }

        protected override void OnCreate()
        {
        }
    }
    
    public abstract class BaseObject<T1, T2, T3> : BaseObject, IBaseObject<T1, T2, T3>
    {
        protected abstract void OnCreate(T1 arg1, T2 arg2, T3 arg3);

        public void Create(T1 arg1, T2 arg2, T3 arg3)
        {
            OnCreate(arg1, arg2, arg3);
        }

        protected override void OnCreate()
        {
        }
    }
    
    public abstract class BaseObject<T1, T2, T3, T4> : BaseObject, IBaseObject<T1, T2, T3, T4>
    {
        protected abstract void OnCreate(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

        public void Create(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            OnCreate(arg1, arg2, arg3, arg4);
        }

        protected override void OnCreate()
        {
        }
    }
}
