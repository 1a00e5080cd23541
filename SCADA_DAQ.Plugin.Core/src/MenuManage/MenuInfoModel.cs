/*
 * Defines the bindable menu record and the query filter used to list menus. Each property setter
 * stores a new value and raises a change notification only when the value differs, and the
 * attributes give each property its database column and its label, order and icon in a generated
 * form. MenuType links the other members: on a web menu, assigning ActionName also fills UrlPath,
 * and for any other type the UrlPath getter reads null. The query model holds the filters, each
 * tied to a column and an operator, and it starts on web menus, sorted by parent order and then by
 * menu order.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace SCADA_DAQ.Plugin.Core.MenuManage
{
  /// <summary>
  /// Because every setter checks for a change first, assigning the value a property already holds
  /// raises no notification. Strings are compared by value, and the object-typed Icon is compared
  /// by reference.
  /// </summary>
  public  class MenuInfoModel : ObservableObject
    {
        private MenuType _MenuType;

        [AutoViewProperty("菜单名称", DisplayIndex = 1, Icon = "FormTextbox")]
        [Required]
        [Column("MenuName_Str")]
        public string MenuName
        {
            get { return _MenuName; }
            set { if (value != _MenuName) { _MenuName = value; OnPropertyChanged("MenuName"); } }
        }

        /// <summary>
        /// The generated form shows the type but keeps it disabled and read-only. Its value decides
        /// whether ActionName derives a path and whether UrlPath returns anything.
        /// </summary>
        [AutoViewProperty("菜单类型", DisplayIndex = 0, IsEnable = false, IsReadOnly = true)]
        [ReadOnly(true)]
        [Column("MenuType_Int")]
        public MenuType MenuType
        {
            get { return _MenuType; }
            set { if (value != _MenuType) { _MenuType = value; OnPropertyChanged("MenuType"); } }
        }

        private string _LanguageKey;
        [AutoViewProperty("多语言Key", DisplayIndex = 1, Icon = "RemixIcon.EnglishInput")]
        [Column("LanguageKey_Str")]
        public string LanguageKey
        {
            get { return _LanguageKey; }
            set { if (value != _LanguageKey) { _LanguageKey = value; OnPropertyChanged("LanguageKey"); } }
        }
        private string _MenuID;

        [Column("MenuID_Str")]
        public string MenuID
        {
            get { return _MenuID; }
            set { if (value != _MenuID) { _MenuID = value; OnPropertyChanged("MenuID"); } }
        }
        /// <summary>
        /// Backing field for MenuName. It is declared after the property that uses it, and in C#
        /// the order of members has no effect.
        /// </summary>
        private string _MenuName;

        private string _ParentMenu;

        [Column("ParentMenuID_Str")]
        [AutoViewProperty("父菜单", StringType = StringType.None, DisplayIndex = 2, Icon = "Menu")]
        public string ParentMenu
        {
            get { return _ParentMenu; }
            set { if (value != _ParentMenu) { _ParentMenu = value; OnPropertyChanged("ParentMenu"); } }
        }
        private string _ActionName;

        [Column("ActionName_Str")]
        [AutoViewProperty("菜单动作", StringType = StringType.None, DisplayIndex = 3, Icon = "GestureDoubleTap")]
        public string ActionName
        {
            get { return _ActionName; }
            set
            {
                // The ActionName notification is raised before UrlPath changes, so a listener that
                // reacts to ActionName still sees the old path.
                if (value != _ActionName)
                {
                    _ActionName = value; OnPropertyChanged("ActionName");
                    // The derivation depends on the order of assignment: MenuType must already be
                    // Web when ActionName is set. Changing MenuType to Web later does not go back
                    // and fill the path from the existing action.
                    if (MenuType == MenuType.Web&&!string.IsNullOrEmpty(value))
                    {
                        // Only web menus derive a path, and only from a non-empty action; for
                        // other types, or a cleared action, the path keeps its old value. The
                        // directory and extension are dropped, then every occurrence of the
                        // runtime's menu-name match text is removed. For example, an action
                        // "Views/UserListPage.xaml" with match text "Page" gives "UserList". The
                        // match text comes from JalvevikCoreManage.AppRuntime.
                        UrlPath = Path.GetFileNameWithoutExtension(_ActionName).Replace(JalvevikCoreManage.AppRuntime.RuntimeInfo.MenuNameMatch, "");
                    }
                }
            }
        }
        private string _UrlPath;

        [AutoViewProperty("路径(Path)", DisplayIndex = 4, Icon = "Material.SlashForward")]
        [Column("UrlPath_Str")]
        public string UrlPath
        {
            get
            {
                // The stored path is hidden, not cleared. A web menu holding "UserList" that is
                // switched to another type reads null, and switching it back to Web reads
                // "UserList" again. Anything that reads through the property, such as a binding or
                // a serializer, sees the null.
                if (MenuType != MenuType.Web) return null;
                return _UrlPath;
            }
            set
            {
                // The setter compares against the field, not the getter. So assigning null on a
                // non-web menu whose field still holds a path clears that path and raises a
                // notification.
                if (value != _UrlPath)
                {
                    _UrlPath = value; OnPropertyChanged("UrlPath");
                }
            }
        }

        private string _ActionParameter;

        /// <summary>
        /// Maps to Parameter_Str, the same column that WebMenuDtoModel.Parameter uses.
        /// </summary>
        [Column("Parameter_Str")]
        [AutoViewProperty("参数", DisplayIndex = 4, Icon = "Material.SlashForward")]
        public string ActionParameter
        {
            get { return _ActionParameter; }
            set { if (value != _ActionParameter) { _ActionParameter = value; OnPropertyChanged("ActionParameter"); } }
        }

        private string _Remark;
        [Column("Remark_Str")]
        [AutoViewProperty("备注", DisplayIndex = 5, Icon = "MapMarkerRadiusOutline")]
        public string Remark
        {
            get { return _Remark; }
            set { if (value != _Remark) { _Remark = value; OnPropertyChanged("Remark"); } }
        }
        /// <summary>
        /// Shown in the form but given no Column attribute, unlike the text properties above it.
        /// </summary>
        private AccessTypes _DefaultAccess;
        [AutoViewProperty("默认权限", DisplayIndex = 5, Icon = "EyeOutline")]
        public AccessTypes DefaultAccess
        {
            get { return _DefaultAccess; }
            set { if (value != _DefaultAccess) { _DefaultAccess = value; OnPropertyChanged("DefaultAccess"); } }
        }
        private string _RoleParameter;

        public string RoleParameter
        {
            get { return _RoleParameter; }
            set { if (value != _RoleParameter) { _RoleParameter = value; OnPropertyChanged("RoleParameter"); } }
        }
        private int _OrgID_Int;

        public int OrgID_Int
        {
            get { return _OrgID_Int; }
            set { if (value != _OrgID_Int) { _OrgID_Int = value; OnPropertyChanged("OrgID_Int"); } }
        }

        private string _CreateUser_Str;

        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set { if (value != _CreateUser_Str) { _CreateUser_Str = value; OnPropertyChanged("CreateUser_Str"); } }
        }

        private int _ResidenceTime;

        public int ResidenceTime
        {
            get { return _ResidenceTime; }
            set { if (value != _ResidenceTime) { _ResidenceTime = value; OnPropertyChanged("ResidenceTime"); } }
        }
        private object _Icon;

        /// <summary>
        /// Kept out of JSON. Because the comparison is by reference, assigning a different object
        /// with the same content still raises a notification.
        /// </summary>
        [JsonIgnore]
        public object Icon
        {
            get { return _Icon; }
            set { if (value != _Icon) { _Icon = value; OnPropertyChanged("Icon"); } }
        }

        /// <summary>
        /// Also kept out of JSON but mapped to IconName_Str. As a plain auto-property, it raises no
        /// change notification when set.
        /// </summary>
        [JsonIgnore]
        [Column("IconName_Str")]
        public string IconName { get; set; }
        private long _AccessType;

        public long AccessType
        {
            get { return _AccessType; }
            set { if (value != _AccessType) { _AccessType = value; OnPropertyChanged("AccessType"); } }
        }

        private int _ParentMenuShowOrder;

        public int ParentMenuShowOrder
        {
            get { return _ParentMenuShowOrder; }
            set { if (value != _ParentMenuShowOrder) { _ParentMenuShowOrder = value; OnPropertyChanged("ParentMenuShowOrder"); } }
        }
        private int _ShowOrder;
        [Column("ShowOrder_Int")]
        public int ShowOrder
        {
            get { return _ShowOrder; }
            set { if (value != _ShowOrder) { _ShowOrder = value; OnPropertyChanged("ShowOrder"); } }
        }
        private string _MenuIcon;
        [Column("MenuIcon_Str")]
        public string MenuIcon
        {
            get { return _MenuIcon; }
            set { if (value != _MenuIcon) { _MenuIcon = value; OnPropertyChanged("MenuIcon"); } }
        }
        private string _ParentMenuName;

        public string ParentMenuName
        {
            get { return _ParentMenuName; }
            set { if (value != _ParentMenuName) { _ParentMenuName = value; OnPropertyChanged("ParentMenuName"); } }
        }
        private bool _IsPop;

        public bool IsPop
        {
            get { return _IsPop; }
            set { if (value != _IsPop) { _IsPop = value; OnPropertyChanged("IsPop"); } }
        }
        private bool _CanClose;

        public bool CanClose
        {
            get { return _CanClose; }
            set { if (value != _CanClose) { _CanClose = value; OnPropertyChanged("CanClose"); } }
        }
        private string _NameSpace;

        public string Namespace
        {
            get { return _NameSpace; }
            set { if (value != _NameSpace) { _NameSpace = value; OnPropertyChanged("Namespace"); } }
        }
        private string _ModelName;

        public string ModelName
        {
            get { return _ModelName; }
            set { if (value != _ModelName) { _ModelName = value; OnPropertyChanged("ModelName"); } }
        }
        /// <summary>
        /// Holds a Type with no column, no form attribute and no change notification.
        /// </summary>
        public Type Action { get; set; }
        private bool _IsActive;

        public bool IsActive
        {
            get { return _IsActive; }
            set { if (value != _IsActive) { _IsActive = value; OnPropertyChanged("IsActive"); } }
        }
        private bool _IsFullScreen;
        public bool IsFullScreen
        {
            get { return _IsFullScreen; }
            set { if (value != _IsFullScreen) { _IsFullScreen = value; OnPropertyChanged("IsFullScreen"); } }
        }
        private bool _AutoStart;

        public bool AutoStart
        {
            get { return _AutoStart; }
            set { if (value != _AutoStart) { _AutoStart = value; OnPropertyChanged("AutoStart"); } }
        }

        private string _ModleName;

        public string ModleName
        {
            get { return _ModleName; }
            set { if (value != _ModleName) { _ModleName = value; OnPropertyChanged("ModleName"); } }
        }
        private bool _UnCloseWhenLogoff;

        public bool UnCloseWhenLogoff
        {
            get { return _UnCloseWhenLogoff; }
            set { if (value != _UnCloseWhenLogoff) { _UnCloseWhenLogoff = value; OnPropertyChanged("UnCloseWhenLogoff"); } }
        }

    }

    /// <summary>
    /// Each filter property carries a Query attribute that names its column and how it is compared:
    /// Like for text and Equal for the type.
    /// </summary>
    public class MenuInfoQueryModel : BaseQuery
    {

        public MenuInfoQueryModel()
        {
            // Sorts by the parent's show order first and the menu's own order second, so each
            // parent's children stay together at the parent's position.
            OrderBy = " Order By ParentMenuShowOrder_Int,ShowOrder_int  ";
        }

        /// <summary>
        /// Storage behind the MenuName filter. It is a public auto-property rather than a private
        /// field.
        /// </summary>
        public string _MenuName { get; set; }
        [AutoViewProperty("菜单名称", DisplayIndex = 1, Icon = "FormTextbox")]
        [Query("MenuName_Str", QueryOperator.Like)]
        public string MenuName
        {
            get { return _MenuName; }
            set { if (value != _MenuName) { _MenuName = value; OnPropertyChanged("MenuName"); } }
        }
        /// <summary>
        /// Starts as Web, so a new query limits results to web menus until the type is changed.
        /// This also keeps the UrlPath filter readable.
        /// </summary>
        MenuType _MenuType = MenuType.Web;

        [Query("MenuType_Int", QueryOperator.Equal)]
        public MenuType MenuType
        {
            get { return _MenuType; }
            set { if (value != _MenuType) { _MenuType = value; OnPropertyChanged("MenuType"); } }
        }
        string _ParentMenu;

        [Query("ParentMenuID_Str", QueryOperator.Like)]
        [AutoViewProperty("父菜单", StringType = StringType.None, DisplayIndex = 2, Icon = "Menu")]
        public string ParentMenu
        {
            get { return _ParentMenu; }
            set { if (value != _ParentMenu) { _ParentMenu = value; OnPropertyChanged("ParentMenu"); } }
        }

        string _UrlPath;

        [AutoViewProperty("路径(Path)", DisplayIndex = 4, Icon = "Material.SlashForward")]
        [Query("UrlPath_Str", QueryOperator.Like)]
        public string UrlPath
        {
            get
            {
                // As in MenuInfoModel, a path entered while the type is Web is kept but reads null
                // once the type changes.
                if (MenuType != MenuType.Web) return null;
                return _UrlPath;
            }
            set
            {
                if (value != _UrlPath)
                {
                    _UrlPath = value; OnPropertyChanged("UrlPath");
                }
            }
        }
        string _Remark;
        /// <summary>
        /// Remark carries a Column attribute here, not a Query attribute.
        /// </summary>
        [Column("Remark_Str")]
        [AutoViewProperty("备注", DisplayIndex = 5, Icon = "MapMarkerRadiusOutline")]
        public string Remark
        {
            get { return _Remark; }
            set { if (value != _Remark) { _Remark = value; OnPropertyChanged("Remark"); } }
        }
    }
}
