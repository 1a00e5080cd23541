using System.Collections.Generic;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// 线程安全的列表,用作通信接收缓冲
    /// </summary>
    public class ConcurrentList<T>
    {
        readonly List<T> _list = new List<T>();

        /// <summary>
        /// 每次加入数据时置位,等待数据的一方据此唤醒
        /// </summary>
        internal AutoResetEvent DataAdded { get; } = new AutoResetEvent(false);

        public int Count
        {
            get
            {
                lock (_list)
                {
                    return _list.Count;
                }
            }
        }

        public T this[int index]
        {
            get
            {
                lock (_list)
                {
                    return _list[index];
                }
            }
        }

        public void Add(T item)
        {
            lock (_list)
            {
                _list.Add(item);
            }
            DataAdded.Set();
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (_list)
            {
                _list.AddRange(items);
            }
            DataAdded.Set();
        }

        public void Clear()
        {
            lock (_list)
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// 返回当前内容的副本
        /// </summary>
        public List<T> GetAll()
        {
            lock (_list)
            {
                return new List<T>(_list);
            }
        }

        public T GetAndRemoveAt(int index)
        {
            lock (_list)
            {
                var item = _list[index];
                _list.RemoveAt(index);
                return item;
            }
        }

        /// <summary>
        /// 取出并移除一段数据,count 超出时取到末尾
        /// </summary>
        public List<T> GetAndRemoveRange(int index, int count)
        {
            lock (_list)
            {
                if (index >= _list.Count || count <= 0)
                    return new List<T>();
                if (index + count > _list.Count)
                    count = _list.Count - index;
                var items = _list.GetRange(index, count);
                _list.RemoveRange(index, count);
                return items;
            }
        }
    }
}
