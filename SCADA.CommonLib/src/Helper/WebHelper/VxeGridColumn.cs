using Newtonsoft.Json;
using System.Collections.Generic;

namespace SCADA.CommonLib.Helper.WebHelper
{
    /// <summary>
    /// 前端表格(vxe-grid)列定义
    /// </summary>
    public class VxeGridColumn
    {
        [JsonProperty("title")]
        public string DisplayName { get; set; }

        [JsonProperty("field")]
        public string Property { get; set; }

        [JsonProperty("minWidth")]
        public int MinWidth { get; set; }

        [JsonProperty("editRender")]
        public CellRender EditRender { get; set; }

        [JsonIgnore]
        public AutoViewPropertyAttribute AutoViewProperty { get; set; }
    }

    /// <summary>
    /// 单元格编辑渲染(下拉选项)
    /// </summary>
    public class CellRender
    {
        [JsonProperty("options")]
        public List<object> Options { get; set; }

        [JsonProperty("props")]
        public VxeSelectProps Props { get; set; }

        /// <summary>
        /// 选项对象中作为显示文本(label)和值(value)的成员名
        /// </summary>
        [JsonProperty("optionProps")]
        public OptionItem OptionProps { get; set; }
    }

    /// <summary>
    /// 下拉框属性
    /// </summary>
    public class VxeSelectProps
    {
        [JsonProperty("multiple")]
        public bool Multiple { get; set; }

        [JsonProperty("filterable")]
        public bool Filterable { get; set; }
    }
}
