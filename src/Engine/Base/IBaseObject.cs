/*
 * Object lifecycle contracts: every type has a parameterless Create and Destroy, and each generic
 * variant adds a Create taking one to five arguments. The type parameters are contravariant, so a
 * variant accepting object also serves where one accepting string is expected.
 */
namespace Hotfix.Engine.Base
{
    public interface IBaseObject
    {
        void Create();
        void Destroy();
    }
    public interface IBaseObject<in T1> : IBaseObject
    {
        void Create(T1 arg1);
    }
    
    public interface IBaseObject<in T1, in T2> : IBaseObject
    {
        void Create(T1 arg1, T2 arg2);
    }

    public interface IBaseObject<in T1, in T2, in T3> : IBaseObject
    {
        void Create(T1 arg1, T2 arg2, T3 arg3);
    }

    public interface IBaseObject<in T1, in T2, in T3, in T4> : IBaseObject
    {
        void Create(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    }

    public interface IBaseObject<in T1, in T2, in T3, in T4, in T5> : IBaseObject
    {
        void Create(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
    }
}
