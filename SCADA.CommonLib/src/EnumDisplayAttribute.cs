/*
 * Attaches a display string to an enum field. The string can only be set through the constructor.
 */
using System;

namespace SCADA.CommonLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayAttribute:Attribute
    {
        public EnumDisplayAttribute(string displayStr)
        {
            Display = displayStr;
        }

        public string Display { get; private set; }
    }
}
