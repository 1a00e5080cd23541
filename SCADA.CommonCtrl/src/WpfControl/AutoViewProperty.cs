using SCADA.CommonLib;
using System;
using System.Collections;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 不依附于对象的一个 AutoView 编辑项(标题、类型、选项); 值在 AutoViewProperty&lt;T&gt;.Value
    /// </summary>
    public abstract class AutoViewProperty : ObservableObject
    {
        private string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public StringType StringType { get; set; }

        /// <summary>
        /// 有选项时以下拉框编辑
        /// </summary>
        public IEnumerable OptionItemsSource { get; set; }

        public string DisplayMemberPath { get; set; }

        /// <summary>
        /// 标题前的图标名(NormalIcon), 为空时不显示
        /// </summary>
        public string Icon { get; set; }

        public string SelectedValuePath { get; set; }

        public abstract Type ValueType { get; }
    }

    public class AutoViewProperty<T> : AutoViewProperty
    {
        private T _Value;
        public T Value
        {
            get { return _Value; }
            set
            {
                if (!Equals(value, _Value))
                {
                    _Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public override Type ValueType => typeof(T);
    }
}
