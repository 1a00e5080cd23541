/*
 * Flags enum whose All value 3 equals Form | Table, setting both bits.
 */
using System;

namespace SCADA.CommonLib.Enums
{
    [Flags]
    public enum AutoViewPropertyKind
    {
        [EnumDisplay("仅表单")]
        Form = 1,
        [EnumDisplay("仅表单")]
        Table = 2,
        [EnumDisplay("全部")]
        All = 3
    }
}
