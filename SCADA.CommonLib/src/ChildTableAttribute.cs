using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 列表属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ChildTableAttribute : Attribute
    {
        public ChildTableAttribute()
        {
        }

        /// <summary>
        /// ChildTable 唯一标识符
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 动态标题
        /// </summary>
        public string TitleBindingPath { get; set; }
        /// <summary>
        /// 标题格式化格式 , 用于列表绘制时的父级表头, 例如:  共 {0} 条
        /// </summary>
        public string TitleStringFormat { get; set; }

        /// <summary>
        /// Default icon key for the child table, replaceable through Icon. The {0} in
        /// TitleStringFormat follows string.Format rules.
        /// </summary>
        private object _icon = "RemixIcon.TableLine";

        public object Icon
        {
            get => _icon;
            set => _icon = value;
        }
    }
}
