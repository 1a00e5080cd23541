using System.Collections.Generic;
using SCADA.Drive.DL;

namespace SCADA.Drive
{
    /// <summary>
    /// 按名称提供检测项(功能码)的电表协议, 供检测项浏览使用
    /// </summary>
    public interface IDLT645
    {
        Dictionary<string, DLT645DetectionItem> FuntionCode { get; }
    }
}
