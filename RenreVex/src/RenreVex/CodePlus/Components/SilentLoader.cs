/*
 * Keeps one lazily created item per key from a fixed key set given at construction, with a lock
 * object per key so that different keys load independently. Load fills every still-empty entry
 * once, either one by one or with Parallel.ForEach. GetItem loads a single missing entry on
 * demand. ReloadItem and ReplaceItem dispose the old item before storing the new one. Dispose
 * disposes every cached item and reports failures together in a DisposalErrorException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenreVex.CodePlus.Components
{
    public abstract class SilentLoader<TArgs, TItem> : IDisposable
        where TArgs : class
        where TItem : class
    {
        public enum LoadStatus
        {
            NotLoaded,
            Loading,
            Loaded,
            Destroyed
        }


        #region 属性

        public TArgs[] Keys => cache.Keys.ToArray();

        public LoadStatus Status { get; private set; } = LoadStatus.NotLoaded;

        #endregion

        #region 方法

        /// <summary>
        /// 传入键对象、读取并返回对应的实例的处理方法。
        /// </summary>
        /// <param name="args">键对象</param>
        /// <returns>读取并返回对应的实例</returns>
        protected abstract TItem LoadItemHandler(TArgs args);

        /// <summary>
        /// 加载项。
        /// </summary>
        /// <param name="x">用于加载对应项的键</param>
        void LoadItem(TArgs x) 
        {
            // Only null entries are loaded, so items already fetched through GetItem are kept.
            if (Status == LoadStatus.Destroyed) return;
            // lockers holds only the constructor keys, so an unknown key throws
            // KeyNotFoundException here and in the other per-key methods.
            lock (lockers[x])
            {
                if (cache[x] == null)
                {
                    cache[x] = LoadItemHandler(x);
                }
            }
        }

        public void ReloadItem(TArgs x)
        {
            lock (lockers[x])
            {
                if (cache.TryGetValue(x, out TItem value))
                {
                    // Only IDisposable items are disposed; other items are simply replaced.
                    if (value is IDisposable disp)
                    {
                        disp.Dispose();
                    }
                }
                cache[x] = LoadItemHandler(x);
            }
        }


        private object lockerLoad = new object();

        /// <summary>
        /// 传入一个布尔值，表示加载项时，是否通过并发技术进行加载。
        /// </summary>
        public SilentLoader(TArgs[] args, bool isConcurrentLoad) 
        {
            // Distinct removes duplicate keys, which ToDictionary would otherwise reject; every
            // entry starts as null, meaning not loaded.
            cache = args.Distinct().ToDictionary(x => x, x => default(TItem));
            lockers = Keys.ToDictionary(x => x, x => new object());
            this.isConcurrentLoad = isConcurrentLoad;
        }

        /// <summary>
        /// 异步加载项。
        /// </summary>
        public Task LoadAsync()
        {
            return Task.Run(Load);
        }

        /// <summary>
        /// 加载项。
        /// </summary>
        public void Load()
        {
            // The unlocked check lets a second Load return at once while loading is under way,
            // without waiting for it to finish; the check under the lock catches callers that
            // raced past it.
            if (Status != LoadStatus.NotLoaded) return;     // 若已加载项，则忽略操作
            lock (lockerLoad)
            {
                if (Status != LoadStatus.NotLoaded) return; // 如果在等待锁定期间，其他线程加载了项，则忽略操作
                Status = LoadStatus.Loading;
            }
            try 
            {
                lock (lockerLoad)
                {
                    if (isConcurrentLoad)
                    {
                        Parallel.ForEach(Keys, LoadItem);
                    }
                    else
                    {
                        Keys.ForEach(LoadItem);
                    }
                    Status = LoadStatus.Loaded;
                }
            }
            catch (Exception ex) 
            {
                // A failing load disposes the items loaded so far and rethrows; with
                // Parallel.ForEach the failure arrives wrapped in an AggregateException.
                Dispose();  // 如果在加载项中，出现此项，则会把所有的项全部释放
                throw;      // 继续抛出异常信息
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void ReplaceItem(TArgs key, TItem newItem)
        {
            lock (lockers[key])
            {
                if (cache.TryGetValue(key, out TItem value))
                {
                    if (value is IDisposable disp)
                    {
                        disp.Dispose();
                    }
                }
                cache[key] = newItem;
            }
        }
        #endregion

        #region 索引器（Indexer）

        public TItem this[TArgs key] => GetItem(key);

        #endregion

        #region 加载器

        /// <summary>
        /// 通过键得到项。
        /// </summary>
        /// <param name="x">键</param>
        /// <returns>键对应的项</returns>
        public TItem GetItem(TArgs x)
        {
            lock (lockers[x])
            {
                // A null value counts as not loaded, so a handler that returns null is called
                // again on every request.
                if (cache.TryGetValue(x, out TItem value) && value != null)
                {
                    return value;
                }
                // The handler runs inside the key's lock, so concurrent requests for one key load
                // it once while other keys proceed.
                value = LoadItemHandler(x);
                cache[x] = value;
                return value;
            }
        }

        /// <summary>
        /// 通过键得到项的异步方法。
        /// </summary>
        /// <param name="key">键</param>
        public Task<TItem> GetItemAsync(TArgs key)
        {
            return Task.Run(() => GetItem(key));
        }

        /// <summary>
        /// 传入键和实例的字典。
        /// </summary>
        protected readonly Dictionary<TArgs, TItem> cache;

        /// <summary>
        /// 是否使用并发技术读写字典的标识。
        /// </summary>
        private readonly bool isConcurrentLoad;

        /// <summary>
        /// 传入键的锁的对象。
        /// </summary>
        private readonly Dictionary<TArgs, object> lockers;

        #endregion

        #region 释放相关

        protected virtual void Dispose(bool disposing)
        {
            // Once Status is Destroyed, further calls do nothing.
            if (Status != LoadStatus.Destroyed)
            {
                if (disposing)
                {
                    List<DisposalErrorException.ErrorItem> errorItems = new List<DisposalErrorException.ErrorItem>();
                    // 释放所有项
                    foreach (var item in cache)
                    {
                        if (item.Value != null &&
                            item.Value is IDisposable disposable)
                        {
                            try
                            {
                                disposable.Dispose();
                            }
                            catch (Exception ex)
                            {
                                var errorItem = new DisposalErrorException.ErrorItem(item.Key, item.Value, ex);
                                errorItems.Add(errorItem);
                            }
                        }
                    }
                    // The cache is cleared even when some items failed, and the errors are thrown
                    // afterwards; because the throw comes before the status change, Status is left
                    // as it was.
                    cache.Clear();
                    if (errorItems.Any())
                    {
                        throw new DisposalErrorException(errorItems.ToArray());
                    }
                }

                // 释放项以外的资源
                Status = LoadStatus.Destroyed;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }


    public class DisposalErrorException : Exception
    {
        public DisposalErrorException(ErrorItem[] items)
        {
            ErrorItems = items;
        }

        public ErrorItem[] ErrorItems { get; }


        /// <summary>
        /// Records one failed disposal: the cache key, the item and the exception it threw.
        /// </summary>
        public class ErrorItem
        {
            public ErrorItem(object key, object value, Exception exception)
            {
                Key = key;
                Value = value;
                Exception = exception;
            }

            public object Key { get; }
            public object Value { get; }
            public Exception Exception { get; }
        }
    }
}
