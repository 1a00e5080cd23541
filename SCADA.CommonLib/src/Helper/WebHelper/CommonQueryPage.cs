using Newtonsoft.Json;
using SCADA.CommonLib.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SCADA.CommonLib.Helper.WebHelper
{
    /// <summary>
    /// 通用查询页面的描述(供Web前端生成页面): 查询条件项、主表列、编辑表单项和页面设置
    /// </summary>
    public class CommonQueryPage
    {
        /// <summary>
        /// 页面设置
        /// </summary>
        [JsonProperty("pageConfig")]
        public PageConfig PageConfig { get; set; } = new PageConfig();

        /// <summary>
        /// 查询条件项(查询模型中带 AutoViewProperty 的属性)
        /// </summary>
        [JsonProperty("queryItems")]
        public List<WebAutoViewItem> QueryItems { get; set; } = new List<WebAutoViewItem>();

        /// <summary>
        /// 主表列(数据模型中 PropertyKind 含 Table 的属性)
        /// </summary>
        [JsonProperty("mainTableColumns")]
        public List<VxeGridColumn> MainTableColumns { get; set; } = new List<VxeGridColumn>();

        /// <summary>
        /// 编辑表单项(数据模型中 PropertyKind 含 Form 的属性)
        /// </summary>
        [JsonProperty("formItems")]
        public List<WebAutoViewItem> FormItems { get; set; } = new List<WebAutoViewItem>();

        /// <summary>
        /// 由查询模型和数据模型创建页面。query 提供查询条件的默认值,demo 提供选项数据源和表单默认值。
        /// </summary>
        public static CommonQueryPage CreatePage<TQuery, TModel>(TQuery query = default, TModel demo = default)
        {
            var page = new CommonQueryPage();
            foreach (var item in GetViewItems(typeof(TQuery), AutoViewPropertyKind.Form))
            {
                if (query != null)
                {
                    WebCommonHelper.UpdateElementDefaultValue(query, item);
                }
                page.QueryItems.Add(item);
            }
            foreach (var item in GetViewItems(typeof(TModel), AutoViewPropertyKind.Form))
            {
                if (demo != null)
                {
                    WebCommonHelper.UpdateElementDefaultValue(demo, item);
                }
                page.FormItems.Add(item);
            }
            foreach (var item in GetViewItems(typeof(TModel), AutoViewPropertyKind.Table))
            {
                var ptype = Nullable.GetUnderlyingType(item.Propertype) ?? item.Propertype;
                var column = ptype.IsEnum ? WebCommonHelper.CreateEnumColumn(ptype, item.DisplayName) : new VxeGridColumn() { DisplayName = item.DisplayName };
                column.Property = item.Property;
                column.MinWidth = 100;
                column.AutoViewProperty = item.AutoViewProperty;
                if (demo != null)
                {
                    WebCommonHelper.UpdateColumntValue(demo, column);
                }
                page.MainTableColumns.Add(column);
            }
            return page;
        }

        private static List<WebAutoViewItem> GetViewItems(Type type, AutoViewPropertyKind kind)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Select(WebCommonHelper.PropertyToViewItem)
                .Where(t => t != null && t.AutoViewProperty.PropertyKind.HasFlag(kind))
                .OrderBy(t => t.DisplayIndex)
                .ToList();
        }
    }

    /// <summary>
    /// 查询页面设置
    /// </summary>
    public class PageConfig
    {
        [JsonProperty("pageTitle")]
        public string PageTitle { get; set; }

        [JsonProperty("canAddNew")]
        public bool CanAddNew { get; set; }

        [JsonProperty("canDelete")]
        public bool CanDelete { get; set; }

        [JsonProperty("canEdit")]
        public bool CanEdit { get; set; }

        [JsonProperty("canImport")]
        public bool CanImport { get; set; }

        [JsonProperty("enableAutoRefresh")]
        public bool EnableAutoRefresh { get; set; }
    }
}
