/*
 * Holds an enabled flag that defaults to true, together with an optional binding property path.
 */
using System;

namespace SCADA.CommonLib
{
    public sealed class IsEnableAttribute : Attribute
    {
        public IsEnableAttribute(bool isEnable = true)
        {
            IsEnable = isEnable;
        }
        public bool IsEnable { get; set; }
        /// <summary>
        /// 绑定属性路径
        /// </summary>
        public string BindingPropertyPath { get; set; }
    }
}
