using SCADA.CommonLib.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Timers;
using System.Xml.Linq;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 缓存管理
    /// </summary>
    public class CacheManage
    {
        /// <summary>
        /// Keys of lists that have changed; repeated keys are collapsed to one save per pass.
        /// </summary>
        private static ConcurrentQueue<string> _changeItems=new ConcurrentQueue<string>();
        private static ConcurrentDictionary<string, object> _cacheCollection = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 监视保存
        /// </summary>
        private static readonly Timer timer = new Timer(10) { AutoReset = false };
        /// <summary>
        /// The timer fires once, 10 ms after the last restart, so a burst of changes produces a
        /// single save after 10 ms of quiet.
        /// </summary>
        static CacheManage()
        {

            timer.Elapsed += Timer_Elapsed;
        }
        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Passes lock the queue, not the timer: a producer or sync pass that holds a list's
            // lock may still restart the timer while a pass waits for that list.
            lock (_changeItems)
            {
                // Each distinct queued key is written once per pass, saving the whole list; the
                // keys are taken off the queue, so a later pass saves only lists changed since.
                var changedKeys = new List<string>();
                while (_changeItems.TryDequeue(out var changedKey)) changedKeys.Add(changedKey);
                var itemCollection = changedKeys.ToLookup(t=>t);
                foreach (var key in itemCollection.Select(t=>t.Key))
                {
                    XDocument doc = new XDocument();
                    var rootElement = new XElement("root");
                    // The list is stored as the only child of a root element; GetCacheItem reads
                    // it back from Root.FirstNode. It is written under the list's own lock, the
                    // one its producers and sync passes take.
                    lock (_cacheCollection[key])
                    {
                        rootElement.Add(XmlHelper.ToXElement(_cacheCollection[key]));
                    }
                    doc.Add(rootElement);
                    FileHelper.EnsureDirectoryExist(GetCachePath(key));
                    doc.Save(GetCachePath(key));
                }
            }
        }
       
       
        /// <summary>
        /// 创建缓存存储
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static CacheList<T> CreateItem<T>(string key) where T : ICacheItem
        {
            // The same key always returns the shared instance. Asking for a different T under an
            // existing key throws InvalidCastException.
            if (_cacheCollection.ContainsKey(key))
            {
                var tempItem = (CacheList<T>)_cacheCollection[key];
                tempItem.Key = key;
                return tempItem;
            }
            var defaultItem = new CacheList<T>();
            var item = GetCacheItem(key, defaultItem);
            _cacheCollection.TryAdd(key, item);
            item.Key = key;
            item.CollectionChanged += Item_CollectionChanged;
            return item;
        }

        private static void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(sender is ICacheList list)
            {
                _changeItems.Enqueue(list.Key);
            }
            lock (timer)
            {
                // Stop then Start restarts the 10 ms countdown, which debounces saves.
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// 缓存文件路径: 程序目录下 Cache/key.cache
        /// </summary>
        private static string GetCachePath(string key)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", key + ".cache");
        }

        /// <summary>
        /// 初始化缓存项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        private static CacheList<T> GetCacheItem<T>(string key, CacheList<T> defaultValue) where T : ICacheItem
        {
            // A missing file yields the empty default list, while a malformed file throws from
            // XDocument.Load.
            var path = GetCachePath(key);
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    XDocument doc =XDocument.Load(stream);
                    return XmlHelper.NodeToObj< CacheList<T>>(doc.Root.FirstNode);
                }
            }
            return defaultValue;
        }
    }
}
