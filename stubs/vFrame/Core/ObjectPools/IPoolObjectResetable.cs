// Replacement for vFrame's vFrame.Core.ObjectPools.IPoolObjectResetable: a pooled object that clears
// itself when it goes back to its pool.
namespace vFrame.Core.ObjectPools
{
    public interface IPoolObjectResetable
    {
        void Reset();
    }
}
