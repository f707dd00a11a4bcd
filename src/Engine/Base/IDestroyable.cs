/*
 * Contract with one parameterless teardown method, Destory.
 */
namespace Hotfix.Engine.Base
{
    public interface IDestroyable
    {
        void Destory();
    }
}
