using System;

namespace SCADA.LogAnalysis
{
    /// <summary>
    /// 解析的数据类型
    /// </summary>
    public enum ResolverDataType
    {
        AllChar,
        VisibleChar,
        NoVisibleChar,
        Numerical,
        Number,
        OnlyCharacter,
        CapitalLetter,
        SmallLetter,
    }

    /// <summary>
    /// 解析对象: 文件名, 文件内容
    /// </summary>
    [Flags]
    public enum ResolverType
    {
        FileName = 1,
        FileContent = 2,
    }
}
