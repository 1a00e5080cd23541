/*
 * Maps two tables for web menus. MenuSourceModel rows list the actions that can be chosen, each
 * with a display name, a module and an icon. WebMenuDtoModel maps a menu row. Its form attributes
 * point the action and parent-menu choices at its own two list properties: the form shows each
 * entry's MenuName and stores the entry's ActionName or MenuId. The properties are plain
 * auto-properties, so assigning one raises no change notification despite the observable base
 * class.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Core.MenuManage
{
    [Table("Sys_WebMenuSrc")]
    public class MenuSourceModel
    {
        /// <summary>
        /// 菜单图标
        /// </summary>
        [AutoViewProperty("图标")]
        [Column("IconName_Str")]
        public string IconName { get; set; }
        /// <summary>
        /// 所属模块
        /// </summary>
        [AutoViewProperty("模块")]
        [Column("ModelName_Str")]
        public string ModelName { get; set; }
        /// <summary>
        /// 菜单名称
        /// </summary>
        [AutoViewProperty("菜单名称")]
        [Column("MenuName_Str")]
        public string MenuName { get; set; }
        /// <summary>
        /// 菜单动作
        /// </summary>
        [AutoViewProperty("菜单动作")]
        [Column("ActionName_Str")]
        public string ActionName { get; set; }
    }


    [Table("Sys_Menu_Info")]
    public class WebMenuDtoModel : ObservableObject
    {
        /// <summary>
        /// 编号
        /// </summary>
        public long ID { get; set; }
        /// <summary>
        /// 菜单顺序
        /// </summary>
        [AutoViewProperty("显示顺序")]
        [Column("ShowOrder_Int")]
        public int ShowOrder { get; set; }
        /// <summary>
        /// 菜单类型
        /// </summary>
        [Column("MenuType_Int")]
        public MenuType MenuType { get; set; }
        /// <summary>
        /// 菜单ID
        /// </summary>
        [Column("MenuId_Str")]
        public string MenuId { get; set; }
        /// <summary>
        /// 菜单图标
        /// </summary>
        [AutoViewProperty("图标")]
        [Column("MenuIcon_Str")]
        public string MenuIcon { get; set; }
        /// <summary>
        /// 菜单名称
        /// </summary>
        [AutoViewProperty("菜单名称")]
        [Column("MenuName_Str")]
        public string MenuName { get; set; }
        /// <summary>
        ///Url路径
        /// </summary>
        [AutoViewProperty("路径")]
        [Column("UrlPath_Str")]
        public string UrlPath { get; set; }
        /// <summary>
        /// 父菜单编号
        /// </summary>
        [AutoViewProperty("父菜单", OptionItemsSource = "ParentMenuSource", DisplayMemberPath = "MenuName", SelectedValuePath = "MenuId")]
        [Column("ParentMenuId_Str")]
        public string ParentMenuId { get; set; }
        /// <summary>
        /// 菜单动作
        /// </summary>
        [AutoViewProperty("菜单动作", OptionItemsSource = "MenuSource", DisplayMemberPath = "MenuName", SelectedValuePath = "ActionName")]
        [Column("ActionName_Str")]
        public string ActionName { get; set; }

        /// <summary>
        /// 菜单参数
        /// </summary>
        [AutoViewProperty("菜单参数")]
        [Column("Parameter_Str")]
        public string Parameter { get; set; }
        /// <summary>
        /// Options for the ActionName field. The form displays MenuName and writes the selected
        /// entry's ActionName into ActionName. It has no Column attribute.
        /// </summary>
        public List<MenuSourceModel> MenuSource { get; set; }
        /// <summary>
        /// Options for ParentMenuId, drawn from other menus of this same type. Choosing an entry
        /// writes that entry's MenuId, so parent links are stored by ID rather than by name.
        /// </summary>
        public List<WebMenuDtoModel> ParentMenuSource { get; set; }
    }






}
