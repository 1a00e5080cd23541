using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 缓存列表: 增删时发出CollectionChanged(CacheManage据此保存),SyncOption按批次同步其中的数据
    /// </summary>
    public class CacheList<T> : List<T>, ICacheList, INotifyCollectionChanged, IDisposable where T : ICacheItem
    {
        private CacheSyncOption<T> _syncOption;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        [XmlIgnore]
        public string Key { get; set; }

        /// <summary>
        /// 同步设置,设置后由其定时同步本列表
        /// </summary>
        [XmlIgnore]
        public CacheSyncOption<T> SyncOption
        {
            get { return _syncOption; }
            set
            {
                _syncOption = value;
                if (_syncOption != null)
                {
                    _syncOption.CacheSource = this;
                }
            }
        }

        public new void Add(T item)
        {
            base.Add(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public new void RemoveRange(int index, int count)
        {
            base.RemoveRange(index, count);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Dispose()
        {
            SyncOption?.Dispose();
        }
    }
}
