/*
 * Holds one row of user-menu data as a bindable object, pairing each column with a private backing
 * field and a public property. Every setter compares the incoming value with the field. Only when
 * they differ does it store the value and call OnPropertyChanged from the ObservableObject base,
 * passing the property's name as a string literal. Assigning the same value again therefore makes
 * no call. The class is partial, so it can be combined with other declarations of the same type.
 * No setter validates its input, so any value, including null for the string and object
 * properties, is stored as given.
 */
using SCADA.CommonLib;

namespace DBModel
{
    public partial class V_Sys_F_UserMenu : ObservableObject
    {
        /// <summary>
        /// Each name literal passed to OnPropertyChanged is plain text the compiler does not check.
        /// Renaming a property means changing its literal too, or listeners that match by name stop
        /// seeing its changes.
        /// </summary>
        private string _UserID_Str;
        /// <summary>
        /// For string properties, != compares contents, so assigning a string equal to the current
        /// one calls nothing, and neither does assigning null over null.
        /// </summary>
        public string UserID_Str { get => _UserID_Str; set { if (value != _UserID_Str) { _UserID_Str = value; OnPropertyChanged("UserID_Str"); } } }

        private string _RoleID_Str;
        public string RoleID_Str { get => _RoleID_Str; set { if (value != _RoleID_Str) { _RoleID_Str = value; OnPropertyChanged("RoleID_Str"); } } }

        private string _RoleName_Str;
        public string RoleName_Str { get => _RoleName_Str; set { if (value != _RoleName_Str) { _RoleName_Str = value; OnPropertyChanged("RoleName_Str"); } } }

        private string _MenuName_Str;
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string MenuName_Str { get => _MenuName_Str; set { if (value != _MenuName_Str) { _MenuName_Str = value; OnPropertyChanged("MenuName_Str"); } } }

        private string _LanguageKey_Str;
        public string LanguageKey_Str { get => _LanguageKey_Str; set { if (value != _LanguageKey_Str) { _LanguageKey_Str = value; OnPropertyChanged("LanguageKey_Str"); } } }

        /// <summary>
        /// Object-typed properties compare by reference: two separately boxed 3s are different
        /// objects. Assigning a new boxed 3 over an old one therefore stores it and calls
        /// OnPropertyChanged even though the number is unchanged.
        /// </summary>
        private object _ShowOrder_Int;
        /// <summary>
        /// 显示顺序
        /// </summary>
        public object ShowOrder_Int { get => _ShowOrder_Int; set { if (value != _ShowOrder_Int) { _ShowOrder_Int = value; OnPropertyChanged("ShowOrder_Int"); } } }

        private object _OrderOnly_Int;
        public object OrderOnly_Int { get => _OrderOnly_Int; set { if (value != _OrderOnly_Int) { _OrderOnly_Int = value; OnPropertyChanged("OrderOnly_Int"); } } }

        /// <summary>
        /// Although named as a bit, this is object rather than bool, so it can hold null or a boxed
        /// value of any type, and readers must convert it before testing it.
        /// </summary>
        private object _IsParent_Bit;
        /// <summary>
        /// 父节点菜单调下级菜单
        /// </summary>
        public object IsParent_Bit { get => _IsParent_Bit; set { if (value != _IsParent_Bit) { _IsParent_Bit = value; OnPropertyChanged("IsParent_Bit"); } } }

        private string _ParentMenuName_Str;
        /// <summary>
        /// 父级菜单连接
        /// </summary>
        public string ParentMenuName_Str { get => _ParentMenuName_Str; set { if (value != _ParentMenuName_Str) { _ParentMenuName_Str = value; OnPropertyChanged("ParentMenuName_Str"); } } }

        /// <summary>
        /// Value-typed properties such as this int cannot be null and start at 0 until assigned;
        /// the compare is by value, so writing 0 over 0 calls nothing.
        /// </summary>
        private int _OrgID_Int;
        /// <summary>
        /// 有效组织ID
        /// </summary>
        public int OrgID_Int { get => _OrgID_Int; set { if (value != _OrgID_Int) { _OrgID_Int = value; OnPropertyChanged("OrgID_Int"); } } }

        private string _MenuID_Str;
        /// <summary>
        /// 菜单ID
        /// </summary>
        public string MenuID_Str { get => _MenuID_Str; set { if (value != _MenuID_Str) { _MenuID_Str = value; OnPropertyChanged("MenuID_Str"); } } }

        private string _ParentMenuID_Str;
        /// <summary>
        /// 父级菜单连接
        /// </summary>
        public string ParentMenuID_Str { get => _ParentMenuID_Str; set { if (value != _ParentMenuID_Str) { _ParentMenuID_Str = value; OnPropertyChanged("ParentMenuID_Str"); } } }

        private object _ParentMenuShowOrder_Int;
        public object ParentMenuShowOrder_Int { get => _ParentMenuShowOrder_Int; set { if (value != _ParentMenuShowOrder_Int) { _ParentMenuShowOrder_Int = value; OnPropertyChanged("ParentMenuShowOrder_Int"); } } }

        private string _ActionName_Str;
        /// <summary>
        /// 动作类型
        /// </summary>
        public string ActionName_Str { get => _ActionName_Str; set { if (value != _ActionName_Str) { _ActionName_Str = value; OnPropertyChanged("ActionName_Str"); } } }

        /// <summary>
        /// Bool properties start as false, so a freshly constructed row reads as not enabled until
        /// this is set to true.
        /// </summary>
        private bool _IsEnable_Bit;
        /// <summary>
        /// 1. 可用 0.不可用
        /// </summary>
        public bool IsEnable_Bit { get => _IsEnable_Bit; set { if (value != _IsEnable_Bit) { _IsEnable_Bit = value; OnPropertyChanged("IsEnable_Bit"); } } }

        private string _Parameter_Str;
        /// <summary>
        /// 菜单参数
        /// </summary>
        public string Parameter_Str { get => _Parameter_Str; set { if (value != _Parameter_Str) { _Parameter_Str = value; OnPropertyChanged("Parameter_Str"); } } }

        private string _RoleParameter_Str;
        public string RoleParameter_Str { get => _RoleParameter_Str; set { if (value != _RoleParameter_Str) { _RoleParameter_Str = value; OnPropertyChanged("RoleParameter_Str"); } } }

        /// <summary>
        /// The setter accepts any object, so a value outside the listed codes, or null, is stored
        /// and notified without complaint.
        /// </summary>
        private object _AccessType_Int;
        /// <summary>
        /// 权限类型1完全，2只读，3只写；不选为5
        /// </summary>
        public object AccessType_Int { get => _AccessType_Int; set { if (value != _AccessType_Int) { _AccessType_Int = value; OnPropertyChanged("AccessType_Int"); } } }

        private bool _IsActive_Bit;
        /// <summary>
        /// 获取或设置当前程序是否为用户当前操作的程序
        /// </summary>
        public bool IsActive_Bit { get => _IsActive_Bit; set { if (value != _IsActive_Bit) { _IsActive_Bit = value; OnPropertyChanged("IsActive_Bit"); } } }

        private bool _IsFullScreen_Bit;
        /// <summary>
        /// 窗体全屏打开
        /// </summary>
        public bool IsFullScreen_Bit { get => _IsFullScreen_Bit; set { if (value != _IsFullScreen_Bit) { _IsFullScreen_Bit = value; OnPropertyChanged("IsFullScreen_Bit"); } } }

        private bool _IsPop_Bit;
        /// <summary>
        /// 窗体弹出打开
        /// </summary>
        public bool IsPop_Bit { get => _IsPop_Bit; set { if (value != _IsPop_Bit) { _IsPop_Bit = value; OnPropertyChanged("IsPop_Bit"); } } }

        private bool _CanClose_Bit;
        /// <summary>
        /// 该程序是否可以关闭
        /// </summary>
        public bool CanClose_Bit { get => _CanClose_Bit; set { if (value != _CanClose_Bit) { _CanClose_Bit = value; OnPropertyChanged("CanClose_Bit"); } } }

        private bool _AutoStart_Bit;
        /// <summary>
        /// 开机自动启动
        /// </summary>
        public bool AutoStart_Bit { get => _AutoStart_Bit; set { if (value != _AutoStart_Bit) { _AutoStart_Bit = value; OnPropertyChanged("AutoStart_Bit"); } } }

        /// <summary>
        /// Stored as a plain int with no unit or range check in this class, so negative numbers are
        /// accepted as given.
        /// </summary>
        private int _ResidenceTime_Int;
        /// <summary>
        /// 进程程序驻留时间
        /// </summary>
        public int ResidenceTime_Int { get => _ResidenceTime_Int; set { if (value != _ResidenceTime_Int) { _ResidenceTime_Int = value; OnPropertyChanged("ResidenceTime_Int"); } } }

        private bool _UnCloseWhenLogoff_Bit;
        /// <summary>
        /// 用户登出该程序不能关闭
        /// </summary>
        public bool UnCloseWhenLogoff_Bit { get => _UnCloseWhenLogoff_Bit; set { if (value != _UnCloseWhenLogoff_Bit) { _UnCloseWhenLogoff_Bit = value; OnPropertyChanged("UnCloseWhenLogoff_Bit"); } } }

        private string _Remark_Str;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark_Str { get => _Remark_Str; set { if (value != _Remark_Str) { _Remark_Str = value; OnPropertyChanged("Remark_Str"); } } }
    }
}
