/*
 * Drains a cache list to a sync delegate in batches on a timer. Each tick locks the list, sends up
 * to ProcessSize items from the front to Sync, and removes them when Sync returns true or throws.
 * It then cuts the list to MaxCount and drops leading expired items. CacheSource must be set
 * before anything is drained; while it is null or empty, a tick does nothing. Dispose flushes a
 * bounded number of batches before stopping the timer.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 缓存队列消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CacheSyncOption<T> : IDisposable where T : ICacheItem
    {
        /// <summary>
        /// 消息接口
        /// </summary>
        public ILog Log { get; set; }
        /// <summary>
        /// 队列数据同步委托
        /// </summary>
        public Func<IEnumerable<T>, bool> Sync { get; set; }
        /// <summary>
        /// 自动丢弃过期数据(/秒)
        /// </summary>
        public int ExpireTime { get; set; } = 7200;
        /// <summary>
        /// 最大缓存数量(超过则丢弃前置数据)
        /// </summary>
        public int? MaxCount { get; set; }
        /// <summary>
        /// Milliseconds; the timer is created with this default of 500.
        /// </summary>
        private int _checkInterval = 500;

        /// <summary>
        /// 检测间隔
        /// </summary>
        public int CheckIntertrval
        {
            get { return _checkInterval; }
            set
            {
                if (_checkInterval != value)
                {
                    // System.Timers.Timer rejects an interval of zero or less with an
                    // ArgumentException, so such a value throws on the next line after the field
                    // has already changed.
                    _checkInterval = value;
                    // Toggling Enabled restarts the countdown with the new interval; the timer
                    // stays off while IsEnable is false.
                    timer.Interval = _checkInterval;
                    timer.Enabled = false;
                    timer.Enabled = _isEnable;
                }
            }
        }

        /// <summary>
        /// Enabled from construction, so checks run until IsEnable is set to false.
        /// </summary>
        private bool _isEnable = true;
        /// <summary>
        /// 是否开启
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                timer.Enabled = _isEnable;
            }
        }

        private int _processSize = 100;
        /// <summary>
        /// 单次处理数量
        /// </summary>
        public int ProcessSize
        {
            get { return _processSize; }
            set
            {
                // Negative sizes are ignored; zero is kept and means Sync is never called, while
                // MaxCount and expiry trimming still run.
                if (value < 0)
                {
                    return;
                }
                _processSize = value;
            }
        }

        /// <summary>
        /// 缓存源(在缓存中替换)
        /// </summary>
        internal CacheList<T> CacheSource;
        private Timer timer;
        public CacheSyncOption()
        {
            timer = new Timer(CheckIntertrval);
            timer.Elapsed += Timer_Elapsed;
            timer.Enabled = _isEnable;
        }

        /// <summary>
        /// 触发同步
        /// </summary>
        internal void TriggerSync()
        {
            // Ticks can overlap on pool threads; locking the list serializes them with each other
            // and with the passes made by Dispose.
            if (CacheSource?.Count > 0)
            {
                lock (CacheSource)
                {
                    if (Sync != null)
                    {
                        // Example: with ProcessSize 100 and 250 items, items 0 to 99 are sent; on
                        // success they are removed and the next tick sends the following 100.
                        var takeCount = Math.Min(ProcessSize, CacheSource.Count);
                        var tempItems = CacheSource?.Take(takeCount).ToList();
                        if (tempItems.Count > 0)
                        {
                            try
                            {
                                // A false return keeps the batch at the front, so it is retried
                                // whole on the next tick.
                                if (Sync(tempItems))
                                {
                                    CacheSource.RemoveRange(0, tempItems.Count);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception also removes the batch; it is only logged, not
                                // retried.
                                CacheSource.RemoveRange(0, tempItems.Count);
                                Log?.Error($"缓存处理错误,缓存key:{CacheSource.Key},\r\n{ex}");
                            }
                        }
                    }
                    if (MaxCount.HasValue)
                    {
                        if (CacheSource.Count > MaxCount.Value)
                        {
                            // Oldest entries go first: Count 120 with MaxCount 100 removes the
                            // first 20.
                            var removeCount = CacheSource.Count - MaxCount.Value;
                            CacheSource.RemoveRange(0, removeCount);
                            Log?.Warn($"{CacheSource.Key} 缓存溢出,移除超范围数据[{removeCount}],请降低生产速度");
                        }
                    }
                    var now = DateTime.Now;
                    int expiredCount = 0;
                    // Counts only the leading run of expired items and stops at the first fresh
                    // one, so an expired item behind a fresh one stays; with ExpireTime 7200, an
                    // item 7260 seconds old is dropped.
                    foreach (var item in CacheSource)
                    {
                        if ((now - item.CreateDate).TotalSeconds > ExpireTime)
                        {
                            expiredCount++;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (expiredCount > 0)
                    {
                        CacheSource.RemoveRange(0, expiredCount);
                        Log?.Warn($"{CacheSource.Key} 缓存过期,移除超范围数据[{expiredCount}]条,请及时处理缓存");
                    }
                }

            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TriggerSync();
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            var i = 0;
            // At most ten passes are made: with ProcessSize 100, 1500 items and Sync succeeding,
            // 1000 are flushed and the rest stay in the list.
            while (CacheSource?.Count > 0 && i < 10)
            {
                TriggerSync();
                i++;
            }
            _isEnable = false;
            timer.Enabled = false;
            timer.Dispose();
        }
    }
}
