using System;
using System.Collections.Concurrent;

namespace Base64
{
    /// <summary>
    /// thread-safe pool of reusable instances, made by the factory when the pool is empty
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        private readonly ConcurrentBag<T> _items = new ConcurrentBag<T>();
        private readonly Func<T> _factory;

        public ObjectPool(Func<T> factory)
        {
            _factory = factory;
        }

        public T Allocate()
        {
            return _items.TryTake(out var item) ? item : _factory();
        }

        public void Free(T item)
        {
            _items.Add(item);
        }
    }
}
