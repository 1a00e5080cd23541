/*
 * Models one inspection item whose properties raise a change notification only when the assigned
 * value differs. DetectionItem<T> adds limits and a setup value of type T. It also exposes Value
 * as T over the same underlying field, so code holding only the base type reads and writes the
 * same value.
 */
using System;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 检验项
    /// </summary>
    
    public class DetectionItem : ObservableObject
    {
        private string _Title;
        /// <summary>
        /// 标题
        /// </summary>
       
        public string Title { get { return _Title; } set { if (value != _Title) { _Title = value; OnPropertyChanged("Title"); } } }
        private string _Key;
        /// <summary>
        /// 索引
        /// </summary>
       
        public string Key { get { return _Key; } set { if (value != _Key) { _Key = value; OnPropertyChanged("Key"); } } }
        private TestResult _Result;
        /// <summary>
        /// 结果
        /// </summary>
       
        public TestResult Result { get { return _Result; } set { if (value != _Result) { _Result = value; OnPropertyChanged("Result"); } } }
        private string _NGDesc;
        /// <summary>
        /// 不合格描述
        /// </summary>
       
        public string NGDesc { get { return _NGDesc; } set { if (value != _NGDesc) { _NGDesc = value; OnPropertyChanged("NGDesc"); } } }
        private DetectionStatus _DetectionStatus;
        /// <summary>
        /// 检验状态
        /// </summary>
        public DetectionStatus DetectionStatus { get { return _DetectionStatus; } set { if (value != _DetectionStatus) { _DetectionStatus = value; OnPropertyChanged("DetectionStatus"); } } }
        private string _Unit;
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get => _Unit; set { if (value != _Unit) { _Unit = value; OnPropertyChanged("Unit"); } } }



        /// <summary>
        /// Protected so DetectionItem&lt;T&gt; can read and reset it behind its typed Value.
        /// </summary>
        protected Object _Value;

        /// <summary>
        /// 读写数据
        /// </summary>
        public Object Value { get => _Value; set { if (value != _Value) { _Value = value; OnPropertyChanged("Value"); } } }
    }

    /// <summary>
    /// 泛型检验
    /// </summary>
    /// <typeparam name="T"></typeparam>

    public class DetectionItem<T> : DetectionItem
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public DetectionItem()
        {
            // Seeds the shared field so the typed getter starts at default(T) rather than null.
            this._Value = default(T);
        }

        /// <summary>
        /// 读写数据
        /// </summary>
       
        public new T Value
        {
            // If the field holds something that is not a T, null included, it is reset to
            // default(T) and that value is returned, with no change notification.
            get => _Value is T value ? value : (T)(_Value = default(T));
            set
            {
                // Equals is called on the new value, so assigning null never changes the field or
                // raises an event. The limit and setup-value setters below follow the same rule.
                if (value?.Equals(_Value) == false)
                {
                    _Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        private T _UpperLimit;
        /// <summary>
        /// 上限
        /// </summary>
       
        public T UpperLimit { get => _UpperLimit; set { if (value?.Equals(_UpperLimit) == false) { _UpperLimit = value; OnPropertyChanged("UpperLimit"); } } }
        private T _LowerLimit;
        /// <summary>
        /// 下限
        /// </summary>
       
        public T LowerLimit { get => _LowerLimit; set { if (value?.Equals(_LowerLimit) == false) { _LowerLimit = value; OnPropertyChanged("LowerLimit"); } } }
        private T _SetupValue;
        /// <summary>
        /// 设定值
        /// </summary>
       
        public T SetupValue { get => _SetupValue; set { if (value?.Equals(_SetupValue) == false) { _SetupValue = value; OnPropertyChanged("SetupValue"); } } }
    }
}
