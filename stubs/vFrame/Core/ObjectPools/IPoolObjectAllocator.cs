// Replacement for vFrame's pool allocator contract: makes new pooled objects and clears returned ones.
namespace vFrame.Core.ObjectPools
{
    public interface IPoolObjectAllocator<T>
    {
        T Alloc();
        void Reset(T obj);
    }
}
