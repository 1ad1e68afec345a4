/*
 * Hands out reusable objects from a concurrent bag and creates new ones when the bag is empty.
 * Count tracks objects created and not yet dropped, while FreeCount is how many sit in the bag.
 * Release keeps an object only while the bag is under MaxRetainCount; otherwise it drops the
 * object and disposes it when T implements IDisposable. Lowering MaxRetainCount trims the bag
 * through the same Get and Release pair.
 */
using System;
using System.Collections.Concurrent;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 对象池
    /// </summary>
    /// <remarks>
    /// 对象池可以保存任何类型的对象，并自定义保留的最大对象数量。  
    /// 对象池的对象使用方法类似于内存池，即调用Get获取对象，调用Release回收对象。  
    /// </remarks>
    /// <typeparam name="T"></typeparam>
    public class ObjectPool<T>
    {
        private int maxRetainCount;
        /// <summary>
        /// 可用对象个数
        /// </summary>
        public int FreeCount => objects.Count;

        /// <summary>
        /// 对象池可保留的最大对象个数
        /// </summary>
        public int MaxRetainCount
        {
            get => maxRetainCount;
            set
            {
                if (maxRetainCount != value)
                {
                    maxRetainCount = value;
                    OnMaxRetainCountChanged();
                }
            }
        }

        /// <summary>
        /// 总对象个数
        /// </summary>
        public int Count { get; protected set; }

        /// <summary>
        /// 对象创建方法
        /// </summary>
        private readonly Func<T> constructObjectHandler;
        /// <summary>
        /// 对象集合
        /// </summary>
        protected readonly ConcurrentBag<T> objects = new ConcurrentBag<T>();
        /// <summary>
        /// 资源锁
        /// </summary>
        protected readonly object locker = new object();
        private readonly bool needToDispose;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="maxRetainCount">对象池最大保留对象数量</param>
        /// <param name="constructObjectHandler">对象池空时用于创建新对象的函数，若为null则采用<see cref="ConstructObjectHandler"/></param>
        public ObjectPool(int maxRetainCount = 10, Func<T> constructObjectHandler = null)
        {
            // Computed before MaxRetainCount is assigned, because the setter can already run the
            // trimming path that disposes objects.
            needToDispose = typeof(IDisposable).IsAssignableFrom(typeof(T));
            MaxRetainCount = maxRetainCount;
            this.constructObjectHandler = constructObjectHandler ?? ConstructObjectHandler;
        }

        /// <summary>
        /// 默认的对象构造函数，使用反射创建泛型的实例
        /// </summary>
        /// <remarks>若要使用其他构造方式，可以在构造函数中指定构造函数</remarks>
        protected virtual T ConstructObjectHandler() => Activator.CreateInstance<T>();

        /// <summary>
        /// 池中所保留对象的最大个数更改时调用的方法
        /// </summary>
        protected virtual void OnMaxRetainCountChanged()
        {
            // Each round takes one object out and hands it back to a bag that is still at the cap,
            // so the object is dropped. Lowering the cap from 5 to 2 with 5 free objects drops 3
            // and lowers Count by 3.
            while (FreeCount > MaxRetainCount)  //出队使实例与允许的最大值一致
                Release(Get());
        }

        /// <summary>
        /// 归还/回收对象
        /// </summary>
        public virtual void Release(T item)
        {
            if (FreeCount < MaxRetainCount)
            {
                objects.Add(item);
            }
            else
            {
                // The dropped object leaves the total, so Count falls by one for each object not
                // kept.
                Count--;
                if (needToDispose)
                    (item as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// 取出对象
        /// </summary>
        public virtual T Get()
        {
            if (objects.TryTake(out T result))
                return result;
            else
            {
                // Only newly built objects raise Count; reused ones were counted when they were
                // created.
                Count++;
                return constructObjectHandler.Invoke();
            }
        }
    }
}
