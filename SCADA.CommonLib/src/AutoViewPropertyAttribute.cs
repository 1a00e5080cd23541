/*
 * Per-property settings for an automatically generated view. They cover label, element kind,
 * spans, layout, icon, binding paths, formatting, option-source paths, validation type and length
 * limit. IsRequire is the only computed member; the others are plain stored settings.
 */
using SCADA.CommonLib.Enums;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA.CommonLib
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AutoViewPropertyAttribute : Attribute
    {
        public int RowSpan { get; set; } = 1;
        public int ColumnSpan { get; set; } = 1;

        public AutoViewPropertyAttribute()
        {
        }

        public AutoViewPropertyAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so DisplayName is set before ElementKind.
        /// </summary>
        public AutoViewPropertyAttribute(string displayName, AutoViewElementKind elementType) : this(displayName)
        {
            ElementKind = elementType;
        }

        public string DisplayName { get; set; }

        public string LanguageSourceKey { get; set; }

        public AutoViewElementKind ElementKind { get; set; }

        public object Source { get; set; }
        public string TitleGroup { get; set; }

        /// <summary>
        /// Derived from StringType: true only when the IsNotNullOrEmpty flag is set. For example,
        /// StringType = IsNotNullOrEmpty | IsInt gives true.
        /// </summary>
        public bool IsRequire { get { return StringType.HasFlag(StringType.IsNotNullOrEmpty); } }

        public bool IsPassWord { get; set; }

        public AutoViewTitleKind AutoViewTitleKind { get; set; }
        public int DisplayIndex { get; set; }

        [Obsolete]
        public bool TableHeaderOnly { get; set; } = false;

        public AutoViewPropertyKind PropertyKind { get; set; } = AutoViewPropertyKind.All;

        public int InnerColumn { get; set; } = 1;
        public Orientation InnerOrientation { get; set; }

        public Visibility Visibility { get; set; }

        /// <summary>
        /// The default icon is a string key rather than an icon object.
        /// </summary>
        private object _icon = "Material.TagTextOutline";

        public object Icon
        {
            get => _icon;
            set => _icon = value;
        }

        /// <summary>
        /// Binding paths here are strings, unlike the Binding objects on AutoSaveParameterItem.
        /// </summary>
        public string IsEnableBinding { get; set; }
        public string VisibilityBinding { get; set; }
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public string StringFormat { get; set; }
        public bool IsEnable { get; set; } = true;
        public string CommandBindingPath { get; set; }
        public StringType StringType { get; set; }

        [Description("渲染器名称,仅web有效")]
        [Category("Web")]
        public string RenderName { get; set; } = "Default";
        public string OptionItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public string SelectedValuePath { get; set; }
        public string WaterMark { get; set; }
        /// <summary>
        /// 适用于字符串属性或者是字符串数组属性，代表属性能接受的最大字符串长度
        /// </summary>
        public int MaxStringLength { get; set; } = int.MaxValue;
        public object ToolTip { get; set; }
    }
}
