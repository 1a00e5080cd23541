/*
 * Role management screen. Query fills the role grid, and choosing a row sets RoleID. That reloads
 * the role's main-menu rows and web-API-menu rows into two grids from the role-menu view, each
 * sorted by parent order and then by own order. Setting AllAccessType writes one access type into
 * every menu row of the current role. AddItem opens a dialog for a new role and inserts it with a
 * fresh GUID as its ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.MenuManage;
using SCADA_DAQ.Plugin.Core.Rabc.Role;
using SCADA_DAQ.Plugin.CoreUI.Model;

namespace SCADA_DAQ.Plugin.CoreUI.Role
{
    /// <summary>
    /// UctFrmRoleMange.xaml 的交互逻辑
    /// </summary>
    [UctMenu("角色管理", Icon = "组织")]
    public partial class UctFrmRoleMange : BaseUctFrm
    {
        /// <summary>
        /// Nullable so that null can mean "no access type chosen". Every change to a value, including
        /// one made from a binding, runs AllAccessTypeChanged and writes to the database. Named apart
        /// from BaseUctFrm.AccessType, which the tab reads for this screen's own access.
        /// </summary>
        public static readonly DependencyProperty AllAccessTypeProperty = DependencyProperty.Register("AllAccessType",
          typeof(AccessTypes?), typeof(UctFrmRoleMange), new PropertyMetadata(null, AllAccessTypeChanged));

        /// <summary>
        /// Pairs each AccessTypes value, cast to int, with its display name.
        /// </summary>
        public List<Sys_Enum_AccessType> AccessTypeInfo { get; set; }

        public UctFrmRoleMange()
        {
            InitializeComponent();
            // Skips all Env table access at design time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                myDataGrid.SourceTable = Env.Sys_User_RoleInfo;
                DG_RoleMenu.SourceTable = Env.Sys_User_RoleMenu;
                DG_WebRoleMenu.SourceTable = Env.Sys_User_RoleMenu;
                if (Env.Sys_User_RoleMenu.DataBase is SQLiteDB)
                {
                    this.AccessTypeInfo = EnumHelper.GetDisplayDictionary(typeof(AccessTypes)).Select(t => new Sys_Enum_AccessType() { AccessType = (int)t.Key, AccessTypeName_Str = t.Value }).ToList();
                }
                else
                {
                    this.AccessTypeInfo = EnumHelper.GetDisplayDictionary(typeof(AccessTypes)).Select(t => new Sys_Enum_AccessType() { AccessType = (int)t.Key, AccessTypeName_Str = t.Value }).ToList();
                }
            }
            // Because IsAdmin is set here, Query lists every role and GetRoleMenu skips its
            // non-admin branch.
            base.AccessType = AccessTypes.Administrator;
            this.IsAdmin = true;
            this.OnAdd = new Action<object>(o =>
            {
                this.AddItem();
            });
        }

        /// <summary>
        /// Starts empty, which AllAccessTypeChanged treats as no role selected.
        /// </summary>
        private string _roleID = "";
        public string RoleID
        {
            get { return _roleID; }
            set
            {
                // Reloads both menu grids only when the role actually changes, so reselecting the
                // same role does nothing. The two query buttons reload regardless by calling
                // GetRoleMenu directly.
                if (this._roleID != value)
                {
                    _roleID = value;
                    GetRoleMenu(_roleID, MenuType.MainMenu, DG_RoleMenu);
                    GetRoleMenu(_roleID, MenuType.WebApiMenu, DG_WebRoleMenu);
                }
            }
        }

        public void GetRoleMenu(string RoleID, MenuType menuType, SmartGrid targetGrdi)
        {
            // Cleared before loading so that a value chosen for the previous role does not carry
            // over; null is not written to the menu rows.
            this.AllAccessType = null;
            // Single quotes in the role ID are doubled before going into the filter, so an ID like
            // ab'c becomes ab''c. The menu type is written as its int value.
            var rows = Env.V_Sys_F_RoleMenu.GetData($"RoleID_Str='{RoleID?.Replace("'", "''")}' AND MenuType_Int={(int)menuType} order by ParentMenuShowOrder_Int asc,ShowOrder_Int asc");
            if (!this.IsAdmin)
            {
                var userDt = Env.V_Sys_F_UserMenu.GetData().DtToList<V_Sys_F_UserMenu>();
            }
            targetGrdi.DataSource = rows;
            // The view sort repeats the query's order, so the grid shows rows in that order.
            targetGrdi.DataSource.DefaultView.Sort = "ParentMenuShowOrder_Int asc,ShowOrder_Int asc";
        }

        public AccessTypes? AllAccessType
        {
            get
            {
                return (AccessTypes?)GetValue(AllAccessTypeProperty);
            }
            set
            {
                SetValue(AllAccessTypeProperty, value);
            }
        }

        /// <summary>
        /// Applies one access type to all menu rows of the selected role in a single update. With
        /// no role selected nothing is written, and the value is reset to null; null itself (the
        /// reset on a role switch) is never written.
        /// </summary>
        private static void AllAccessTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (UctFrmRoleMange)d;
            if (!string.IsNullOrWhiteSpace(m.RoleID))
            {
                // The update filters on RoleID_Str only, so it sets AccessType_Int on the role's
                // main-menu and web-API-menu rows alike.
                if (e.NewValue != null)
                    Env.Sys_User_RoleMenu.Update($"RoleID_Str='{m.RoleID.Replace("'", "''")}'", new UpdateItem("AccessType_Int", e.NewValue));
            }
            else
            {
                // Setting null here runs this callback once more with a null value. WPF raises no
                // further change for null over null, so it stops there.
                m.AllAccessType = null;
            }
        }

        protected override async Task Query()
        {
            await base.Query();
            // With IsAdmin, every role is listed; otherwise only roles whose OrgID_Int matches
            // Env.NewUser's.
            if (this.IsAdmin)
                myDataGrid.DataSource = Env.Sys_User_RoleInfo.GetData();
            else
                myDataGrid.DataSource = Env.Sys_User_RoleInfo.GetData($"OrgID_Int={Env.NewUser.OrgID_Int}");
        }

        protected void AddItem()
        {
            var roleInfo = new RoleInfoModel();
            // The callback returns true after a successful insert and false after showing the
            // failure message.
            this.ShowChildWindow(new AutoView(roleInfo), LanguageHelper.Instance.GetStringByKey("SysCfg_AddRole"), () =>
            {
                // The ID is assigned inside the callback, so each attempt gets a new GUID. Only
                // RoleName, RoleID and RoleRemark are inserted.
                roleInfo.RoleID = Guid.NewGuid().ToString();
                if (Env.Sys_User_RoleInfo.Insert(roleInfo, t => new { t.RoleName, t.RoleID, t.RoleRemark }))
                {
                    // Dispatcher.Invoke runs Query on the UI thread and returns its Task without
                    // awaiting it, so the reload may still be running when true is returned.
                    this.Dispatcher.Invoke(this.Query);
                    return true;
                }
                else
                {
                    MessageBox.Show("角色添加失败");
                    return false;
                }
            });
        }

        private void myDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Convert.ToString turns a null or DBNull cell into an empty string, which the RoleID
            // setter handles like any other value.
            this.RoleID = Convert.ToString(myDataGrid.GetCurrentRowFiledValue("RoleID_Str"));
            // The group header shows the role name followed by the word for "menu".
            this.RoleMenuGroup.Header = Convert.ToString(myDataGrid.GetCurrentRowFiledValue("RoleName_Str")) + "菜单";
        }

        private void Btn_RoleMenu_Query_Click(object sender, RoutedEventArgs e)
        {
            // Passes the field, not the setter, so the grid reloads even when the role has not
            // changed.
            this.GetRoleMenu(this._roleID, MenuType.MainMenu, DG_RoleMenu);
        }

        private void Btn_WebRoleMenu_Query_Click(object sender, RoutedEventArgs e)
        {
            this.GetRoleMenu(this._roleID, MenuType.WebApiMenu, DG_WebRoleMenu);
        }
    }
}
