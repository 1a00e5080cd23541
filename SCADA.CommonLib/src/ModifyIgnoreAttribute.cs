/*
 * Data-less marker attribute for properties. Its only meaning is whether a property carries it.
 */
using System;

namespace SCADA.CommonLib
{
    /// <summary>
    ///  属性修改时忽略
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ModifyIgnoreAttribute : Attribute
    {
        public ModifyIgnoreAttribute()
        {
        }
    }
}
