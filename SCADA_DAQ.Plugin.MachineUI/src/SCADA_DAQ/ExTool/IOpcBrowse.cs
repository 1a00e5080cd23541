using System.Collections.Generic;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// OPC 点浏览(UA/DA): 已勾选的点, 按地址索引
    /// </summary>
    public interface IOpcBrowse
    {
        Dictionary<string, TagViewModel> SelectedTags { get; }
    }
}
