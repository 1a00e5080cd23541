using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    public class CacheTests
    {
        private static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void SyncOptionPassesBatchesToTheSyncCallback()
        {
            var batches = new ConcurrentQueue<List<CacheItem<int>>>();
            using (var cache = new CacheList<CacheItem<int>>()
            {
                Key = "batches",
                SyncOption = new CacheSyncOption<CacheItem<int>>()
                {
                    ProcessSize = 10,
                    CheckIntertrval = 50,
                    Sync = items => { batches.Enqueue(items.ToList()); return true; }
                }
            })
            {
                lock (cache)
                {
                    for (int i = 0; i < 25; i++)
                    {
                        cache.Add(new CacheItem<int>() { CreateDate = DateTime.Now, Value = i });
                    }
                }
                Assert.True(WaitUntil(() => batches.Sum(t => t.Count) == 25));
                Assert.All(batches, b => Assert.InRange(b.Count, 1, 10));
                Assert.Equal(Enumerable.Range(0, 25), batches.SelectMany(t => t).Select(t => t.Value));
                Assert.Empty(cache);
            }
        }

        [Fact]
        public void SyncOptionKeepsFailedBatchesAndHonoursIsEnable()
        {
            var calls = 0;
            using (var cache = new CacheList<CacheItem<int>>()
            {
                // IsEnable is set before CheckIntertrval: the interval change must not switch it back on.
                SyncOption = new CacheSyncOption<CacheItem<int>>() { IsEnable = false, CheckIntertrval = 30, Sync = items => { Interlocked.Increment(ref calls); return false; } }
            })
            {
                cache.Add(new CacheItem<int>() { CreateDate = DateTime.Now, Value = 1 });
                Thread.Sleep(300);
                Assert.Equal(0, calls);

                cache.SyncOption.IsEnable = true;
                Assert.True(WaitUntil(() => calls >= 2));
                // Sync returned false, so the item stays for the next pass.
                Assert.Single(cache);
            }
        }

        [Fact]
        public void CacheManageSavesChangesUnderTheBaseDirectory()
        {
            var key = "test_" + Guid.NewGuid().ToString("N");
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", key + ".cache");
            var otherFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", key + "_b.cache");
            try
            {
                var list = CacheManage.CreateItem<CacheItem<string>>(key);
                Assert.Same(list, CacheManage.CreateItem<CacheItem<string>>(key));
                list.Add(new CacheItem<string>() { CreateDate = DateTime.Now, Value = "缓存值" });

                Assert.True(WaitUntil(() => File.Exists(file)));
                CacheList<CacheItem<string>> saved = null;
                Assert.True(WaitUntil(() =>
                {
                    try
                    {
                        saved = XmlHelper.NodeToObj<CacheList<CacheItem<string>>>(XDocument.Load(file).Root.FirstNode);
                        return saved.Count == 1;
                    }
                    catch (Exception) { return false; }
                }));
                Assert.Equal("缓存值", saved[0].Value);

                // a later change to another list saves that list alone
                Thread.Sleep(100);
                File.Delete(file);
                CacheManage.CreateItem<CacheItem<string>>(key + "_b").Add(new CacheItem<string>() { CreateDate = DateTime.Now, Value = "b" });
                Assert.True(WaitUntil(() => File.Exists(otherFile)));
                Thread.Sleep(100);
                Assert.False(File.Exists(file));

                // a save waits for a producer that holds the list's lock, then writes all it added
                lock (list)
                {
                    list.Add(new CacheItem<string>() { CreateDate = DateTime.Now, Value = "c1" });
                    Thread.Sleep(200);
                    Assert.False(File.Exists(file));
                    list.Add(new CacheItem<string>() { CreateDate = DateTime.Now, Value = "c2" });
                }
                Assert.True(WaitUntil(() =>
                {
                    try { return XmlHelper.NodeToObj<CacheList<CacheItem<string>>>(XDocument.Load(file).Root.FirstNode).Count == 3; }
                    catch (Exception) { return false; }
                }));
            }
            finally
            {
                Thread.Sleep(100);
                File.Delete(file);
                File.Delete(otherFile);
                if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(file)).Any())
                {
                    Directory.Delete(Path.GetDirectoryName(file));
                }
            }
        }
    }
}
