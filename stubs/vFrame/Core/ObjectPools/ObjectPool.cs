// Replacement for vFrame's vFrame.Core.ObjectPools.ObjectPool<T, TAllocator>: a thread-safe pool with
// one shared instance per pair of types; returned objects are cleared by the allocator.
using System.Collections.Generic;

namespace vFrame.Core.ObjectPools
{
    public class ObjectPool<T, TAllocator> where T : class where TAllocator : IPoolObjectAllocator<T>, new()
    {
        public static ObjectPool<T, TAllocator> Shared { get; } = new ObjectPool<T, TAllocator>();

        private readonly TAllocator _allocator = new TAllocator();
        private readonly Stack<T> _objects = new Stack<T>();

        public T Get()
        {
            lock (_objects)
            {
                if (_objects.Count > 0)
                {
                    return _objects.Pop();
                }
            }

            return _allocator.Alloc();
        }

        public void Return(T obj)
        {
            if (obj == null)
            {
                return;
            }

            _allocator.Reset(obj);
            (obj as IPoolObjectResetable)?.Reset();
            lock (_objects)
            {
                _objects.Push(obj);
            }
        }
    }
}
