/*
 * Describes one field of an automatically generated web form and is serialized with Json.NET under
 * the short JSON names given on each property. The attribute constructor copies display settings
 * from AutoViewPropertyAttribute. The attribute itself and the CLR property type are marked
 * JsonIgnore, so they stay on the server and are not sent in the JSON. OptionItem is one
 * label/value pair in a select list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SCADA.CommonLib.CommonModel;
using System;
using System.Collections.Generic;

namespace SCADA.CommonLib.Helper.WebHelper
{
    public class WebAutoViewItem
    {
        public WebAutoViewItem()
        {
        }

        /// <summary>
        /// Copies format, label, order and watermark. Property, ReadOnly, element type and options
        /// are set afterwards by WebCommonHelper.PropertyToViewItem.
        /// </summary>
        public WebAutoViewItem(AutoViewPropertyAttribute autoViewProperty)
        {
            this.AutoViewProperty = autoViewProperty;
            this.StringFormat = autoViewProperty.StringFormat;
            this.DisplayName = autoViewProperty.DisplayName;
            this.DisplayIndex = autoViewProperty.DisplayIndex;
            this.WaterMark = autoViewProperty.WaterMark;
        }

        /// <summary>
        /// True by default. It is set to false by UpdateElementDefaultValue when the attribute's
        /// StringType is IsLimited.
        /// </summary>
        [JsonProperty("allowCreate")]
        public bool AllowCreate { get; set; } = true;


        /// <summary>
        /// Kept so later updates can read OptionItemsSource and the member paths without looking up
        /// the attribute again.
        /// </summary>
        [JsonIgnore]
        public AutoViewPropertyAttribute AutoViewProperty { get; set; }


        /// <summary>
        /// 显示顺序
        /// </summary>
        [JsonProperty("displayIndex")]
        public int DisplayIndex { get; set; }

        /// <summary>
        /// 属性名
        /// </summary>
        [JsonProperty("prop")]
        public string Property { get; set; }

        /// <summary>
        /// 水印
        /// </summary>
        [JsonProperty("placeholder")]
        public string WaterMark { get; set; }

        /// <summary>
        /// 显示的名字
        /// </summary>

        [JsonProperty("label")]
        public string DisplayName { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        /// <summary>
        /// 元素类型
        /// </summary>

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public WebElementKind ElementType { get; set; }

        /// <summary>
        /// 是否只读
        /// </summary>

        [JsonProperty("readonly")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// 字符串格式
        /// </summary>
        [JsonProperty("stringFormat")]

        public string StringFormat { get; set; }

        /// <summary>
        /// 可选值
        /// </summary>
        [JsonProperty("options")]
        public List<OptionItem> Options { get; set; }


        /// <summary>
        /// 是否多选
        /// </summary>

        [JsonProperty("multiple")]
        public bool Multiple { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        [JsonProperty("icon")]

        public string Icon { get; set; }


        /// <summary>
        /// Records the CLR type of the described property for server-side use only.
        /// </summary>
        [JsonIgnore]

        public Type Propertype { get; set; }
    }

    /// <summary>
    /// 描述一个下拉可选项
    /// </summary>
    public class OptionItem
    {
        /// <summary>
        /// 显示文本
        /// </summary>
        [JsonProperty("label")]
        public string DisplayText { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }

}
