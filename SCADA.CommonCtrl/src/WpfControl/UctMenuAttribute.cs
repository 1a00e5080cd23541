using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 标记可作为菜单打开的界面: 菜单名、图标名(如 "Material.Table" 或 "菜单")与默认权限
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class UctMenuAttribute : Attribute
    {
        private string iconName;

        public UctMenuAttribute(string MenuName)
        {
            this.MenuName = MenuName;
        }

        public string MenuName { get; }

        /// <summary>
        /// 设为图标名; 读取时每次返回一个新的图标元素(一个元素只能有一个父级)
        /// </summary>
        public object Icon
        {
            get { return string.IsNullOrEmpty(iconName) ? null : NormalIcon.CreateIcon(iconName); }
            set { iconName = value?.ToString(); }
        }

        public AccessTypes DefaultAccess { get; set; }
    }
}
