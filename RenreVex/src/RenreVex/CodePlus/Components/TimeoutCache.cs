/*
 * Caches a value produced by a handler and produces it again on the next read once more than
 * Timeout milliseconds have passed since the last refresh. The expiry check and the refresh both
 * run under one lock.
 */
using System;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 超时更新的缓存。
    /// </summary>
    /// <typeparam name="T">任意类型</typeparam>
    public class TimeoutCache<T>
    {
        public TimeoutCache(Func<T> updateHandler, int timeout)
        {
            this._updateHandler = updateHandler;
            Timeout = timeout;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first read counts as expired and calls the handler.
        /// </summary>
        private DateTime _startTime;
        private Func<T> _updateHandler;
        private bool _isExpired;

        private readonly object lockObject = new object();

        /// <summary>
        /// 缓存的对象
        /// </summary>
        public T Value
        {
            get
            {
                lock (lockObject)
                {
                    // IsExpired takes the same lock again; Monitor locks are reentrant, so this
                    // does not block.
                    if (IsExpired)
                    {
                        try
                        {
                            value = _updateHandler();
                            _startTime = DateTime.Now;
                            _isExpired = false;
                        }
                        catch (Exception ex)
                        {
                            // On failure the old value and the expired state remain, so the next
                            // read tries the update again.
                            throw new InvalidOperationException("The cache is out of date, but an error occurred updating the value.", ex);
                        }
                    }
                    return value;
                }
            }
        }

        private T value;

        /// <summary>
        /// 超时时间，单位 ms
        /// </summary>
        public int Timeout
        {
            get => timeout;
            set
            {
                timeout = value;
                // Clearing the flag makes expiry be checked again against the new timeout; since
                // _startTime is unchanged, a longer timeout can make a stale value current again.
                _isExpired = false;
            }
        }

        private int timeout;

        /// <summary>
        /// 是否已经超时
        /// </summary>
        public bool IsExpired
        {
            get
            {
                lock (lockObject)
                {
                    if (!_isExpired)
                    {
                        _isExpired = (DateTime.Now - _startTime).TotalMilliseconds > Timeout;
                        return _isExpired;
                    }
                    // The flag stays true until a refresh or a Timeout change clears it.
                    return true;
                }
            }
        }
    }
}
