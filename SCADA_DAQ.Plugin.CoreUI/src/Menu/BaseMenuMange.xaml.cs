/*
 * Administers the menu records of one menu type (PC or Mobile) in a grid backed by Sys_Menu_Info,
 * beside a list of local menu templates that derived controls supply through GetLocalMenu. Query
 * loads both, and each grid edit, delete or insert calls Query again so the grid shows the stored
 * data. New menus come from the toolbar Add button or from double-clicking a template; AddItem
 * validates them, computes a show order and inserts them. Deleting a menu that still has children
 * is cancelled. A toolbar Clear button removes orphaned role and user links, and the
 * start-parameter column edits a JSON or plain-text constructor argument for each leaf menu.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.Core.MenuManage;
using SCADA_DAQ.Plugin.CoreUI.Menu;
using SCADA_DAQ.Plugin.CoreUI.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// BaseMenuMange.xaml 的交互逻辑
    /// </summary>
    public partial class BaseMenuMange : BaseUctFrm
    {
        public static readonly DependencyProperty TypesProperty = DependencyProperty.Register(nameof(Types), typeof(List<ClassDescription>), typeof(BaseMenuMange), new PropertyMetadata(null));
        public List<ClassDescription> Types
        {
            get { return (List<ClassDescription>)GetValue(TypesProperty); }
            set { SetValue(TypesProperty, value); }
        }

        /// <summary>
        /// View of the top-level menus of the current MenuType, refreshed at the end of every
        /// Query.
        /// </summary>
        public static readonly DependencyProperty ParentMenuInfoProperty = DependencyProperty.Register("ParentMenuInfo", typeof(DataView), typeof(BaseMenuMange), new PropertyMetadata(null));
        public DataView ParentMenuInfo
        {
            get { return (DataView)GetValue(ParentMenuInfoProperty); }
            set { SetValue(ParentMenuInfoProperty, value); }
        }

        /// <summary>
        /// Defaults to PC; it selects which rows Query loads, which parents AddItem offers, the
        /// base order for new top-level menus and the scope of the duplicate checks.
        /// </summary>
        public static readonly DependencyProperty MenuTypeProperty = DependencyProperty.Register(nameof(MenuType), typeof(MenuType), typeof(BaseMenuMange), new PropertyMetadata(MenuType.PC));
        public MenuType MenuType
        {
            get { return (MenuType)GetValue(MenuTypeProperty); }
            set { SetValue(MenuTypeProperty, value); }
        }

        /// <summary>
        /// Templates cached by Query from GetLocalMenu; AddItem offers them as ActionName choices,
        /// so the list stays empty until the first Query.
        /// </summary>
        private List<MenuInfoModel> localMenus = new List<MenuInfoModel>();

        public BaseMenuMange()
        {
            InitializeComponent();
            // Env tables are only reached at runtime, so the designer gets a grid without a source
            // table.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.myDataGrid.SourceTable = Env.Sys_Menu_Info;
            }
            // Starting as admin with read-write access makes Query take the branch that loads the
            // templates and the full menu list.
            this.AccessType = AccessTypes.ReadWrite;
            this.IsAdmin = true;
            var app = Application.Current;
            // The Add button opens AddItem with no template, giving a blank model.
            this.OnAdd = o => { AddItem(); };
            var btn = new ToolBarButton() { ButtonKind = ButtonKind.Clear };
            btn.Click += ClearButton_Click;
            this.ToolBar.Items.Add(btn);
            this.myDataGrid.BeginRowDelete += MyDataGrid_BeginRowDelete;
            this.myDataGrid.RowDeleted += MyDataGrid_RowDeleted;
            this.myDataGrid.CellEditEnding += MyDataGrid_CellEditEnding;
            Col_StartParameter.OperateCommand = new DelegateCommand(o =>
            {

                // Finds the template whose ActionName matches the row's ActionName_Str to get the
                // action type; only the first constructor that takes parameters is used, and its
                // first parameter type decides the editor.
                DataRowView drv = o as DataRowView;
                if (drv != null)
                {
                    string action = $"{drv.Row["ActionName_Str"]}";
                    var info = (lst_menu.ItemsSource as IEnumerable<MenuInfoModel>)?.FirstOrDefault(t => t.ActionName == action);
                    if (info != null && info.Action != null)
                    {
                        List<ConstructorInfo> hasParameterConstructor = info.Action.GetConstructors().Where(t => t.GetParameters().Count() > 0).ToList();
                        if (hasParameterConstructor.Count() > 0)
                        {
                            var paraType = hasParameterConstructor[0].GetParameters()[0].ParameterType;
                            // A string parameter is edited as plain text in one field and stored
                            // unchanged in Parameter_Str.
                            if (paraType == typeof(string))
                            {
                                var paraString = new AutoViewProperty<string>() { DisplayName = "参数", Value = $"{drv["Parameter_Str"]}" };
                                ShowChildWindow(new AutoView(new List<AutoViewProperty>() { paraString }, 1, Orientation.Horizontal), true, true, $"修改【{drv.Row["MenuName_Str"]}】启动参数", async () =>
                                  {
                                      Env.Sys_Menu_Info.Update($"ID={drv["ID"]}", new UpdateItem("Parameter_Str", paraString.Value));
                                      await Query();
                                  });
                            }
                            else
                            {
                                // Any other type is parsed from the stored JSON; if that gives
                                // null, a new instance from the parameterless constructor is
                                // edited. Only ObservableObject parameters open an editor, and the
                                // result is stored back as JSON.
                                object parameter = JsonHelper.JsonDeserialize($"{drv["Parameter_Str"]}", paraType);
                                if (parameter == null)
                                {
                                    parameter = Activator.CreateInstance(paraType);
                                }
                                if (parameter is ObservableObject oj)
                                {
                                    ShowChildWindow(new AutoView(oj), true, true, $"修改【{drv.Row["MenuName_Str"]}】启动参数", async () =>
                                    {
                                        Env.Sys_Menu_Info.Update($"ID={drv["ID"]}", new UpdateItem("Parameter_Str", JsonHelper.JsonSerialize(parameter)));
                                        await Query();
                                    });
                                }
                            }
                        }
                    }
                }
            }, obj =>
            {
                // Can-execute check: only rows that are not parents may edit a start parameter.
                // IsParent_Bit may arrive as a bool or as numeric text; for example "0" parses to
                // 0 and enables the command, while "1" disables it.
                DataRowView drv = obj as DataRowView;
                if (drv != null)
                {
                    if (drv.Row["IsParent_Bit"] is bool isparent ? isparent == false : int.TryParse($"{drv.Row["IsParent_Bit"]}", out int parentFlag) && parentFlag == 0)
                    {
                        return true;
                    }
                }
                return false;
            });
            // Extended editing follows IsReadOnly as it stands when the control loads.
            Loaded += (s, e) => Col_StartParameter.CanExtendEdit = !IsReadOnly;
            Col_StartParameter.IsReadOnly = false;
        }

        /// <summary>
        /// Derived controls override this to supply menu templates; the base returns an empty list.
        /// </summary>
        protected virtual List<MenuInfoModel> GetLocalMenu()
        {
            return new List<MenuInfoModel>();
        }

        /// <summary>
        /// Re-querying after an edit reloads the grid, the template flags and ParentMenuInfo from
        /// the database.
        /// </summary>
        private async void MyDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            await this.Query();
        }
        private async void MyDataGrid_RowDeleted(object sender, DataGridRowDeletedEventArgsEx e)
        {
            await this.Query();
        }
        /// <summary>
        /// Each deleted row is checked against the grid's current data for rows naming it as
        /// parent; one such row cancels the whole delete and shows a warning for that row. Deleting
        /// a parent together with its child is still cancelled, because the child is still in the
        /// data.
        /// </summary>
        private void MyDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            var result = true;
            foreach (var item in e.DeletedItems)
            {
                if (item is DataRowView drv)
                {
                    if (myDataGrid.DataSource.Select($"ParentMenuID_Str='{drv["MenuID_Str"]}'").Length > 0)
                    {
                        result = false;
                        this.ShowChildWindow($"{drv["MenuName_Str"]} 有子菜单不能被删除,请删除子菜单之后重试", "警告", () =>
                        {
                            return true;
                        });
                    }
                }
            }
            e.Cancel = !result;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes role-menu links whose menu or role no longer exists, and user-role links
            // whose role or user no longer exists; the grid is not re-queried afterwards.
            Env.DAL.ExecuteNonQuery(@"
                         DELETE  FROM Sys_User_RoleMenu WHERE MenuID_Str NOT IN(SELECT MenuID_Str FROM Sys_Menu_Info);
                         DELETE  FROM Sys_User_RoleMenu WHERE RoleID_Str NOT IN(SELECT RoleID_Str FROM Sys_User_RoleInfo);
                         DELETE  FROM Sys_User_UserRole WHERE RoleID_Str NOT IN(SELECT RoleID_Str FROM Sys_User_RoleInfo);
                         DELETE  FROM Sys_User_UserRole WHERE UserID_Str NOT IN(SELECT UserID_Str FROM Sys_User_UserInfo);
                        ");
        }

        /// <summary>
        /// With a template in Mobile mode, the template itself is modified before cloning: its type
        /// becomes Mobile and its UrlPath becomes the ActionName file name without extension, with
        /// every occurrence of RuntimeInfo.MenuNameMatch removed.
        /// </summary>
        protected void AddItem(MenuInfoModel action = null)
        {
            if (this.MenuType == MenuType.Mobile)
            {
                if (!string.IsNullOrEmpty(action?.ActionName))
                {
                    action.MenuType = MenuType.Mobile;
                    action.UrlPath = System.IO.Path.GetFileNameWithoutExtension(action.ActionName).Replace((Application.Current as IApp).RuntimeInfo.MenuNameMatch, "");
                }
            }
            // The dialog edits a clone, so cancelled edits never reach the template shown in the
            // list.
            MenuInfoModel menuInfo = action == null ? new MenuInfoModel() : JsonHelper.JsonClone(action);
            menuInfo.MenuType = this.MenuType;
            AutoView autoView = new AutoView(menuInfo);
            // Returns a message to reject the input or null to accept it. Names must be unique
            // within the menu type, and Mobile menus need a path that no sibling under the same
            // parent already uses; single quotes are doubled to keep the SQL literals intact.
            menuInfo.DataCheck = (s) =>
            {
                if (Env.V_Sys_F_MenuInfo.Exist($"MenuName_Str='{menuInfo.MenuName?.Replace("'", "''")}' AND MenuType_Int={(int)MenuType}"))
                {
                    return "已经存在 " + menuInfo.MenuName + " 菜单,请更换菜单名字";
                }
                if (MenuType == MenuType.Mobile && string.IsNullOrEmpty(menuInfo.UrlPath))
                {
                    return menuInfo.MenuName + " 菜单,访问路径不能为空请完善 路径(path)";
                }
                if (MenuType == MenuType.Mobile && Env.V_Sys_F_MenuInfo.Exist($"UrlPath_Str='{menuInfo.UrlPath?.Replace("'", "''")}' AND ParentMenuId_Str='{menuInfo.ParentMenu?.Replace("'", "''")}' AND MenuType_Int={(int)MenuType}"))
                {
                    return menuInfo.MenuName + " 菜单,访问路径存在冲突请跟换 路径(path)";
                }
                return null;
            };
            // This single snapshot serves both the parent choices and the order calculation on
            // confirm.
            var menus = Env.V_Sys_F_MenuInfo.GetData<V_Sys_F_MenuInfo>();
            // Only top-level menus of the same type can be chosen as parent, shown by name and
            // stored by MenuID.
            autoView.SetDataContext("ParentMenu", menus.Where(t => string.IsNullOrEmpty(t.ParentMenuID_Str) && t.MenuType_Int == this.MenuType).ToList(), nameof(V_Sys_F_MenuInfo.MenuName_Str), nameof(V_Sys_F_MenuInfo.MenuID_Str));

            autoView.SetDataContext(nameof(MenuInfoModel.ActionName), localMenus.Select(t => new { MenuName = t.MenuName, ActionName = t.ActionName }), nameof(MenuInfoModel.MenuName), nameof(MenuInfoModel.ActionName));
            // The closure computes the order with the type held in this local, not with the
            // property read again at confirm time.
            MenuType menuType = MenuType;
            this.ShowChildWindow(autoView, LanguageHelper.Instance.GetStringByKey("SysCfg_AddMenu"), () =>
            {
                menuInfo.OrgID_Int = Env.NewUser.OrgID_Int;
                menuInfo.CreateUser_Str = Env.NewUser.UserName;
                menuInfo.MenuID = Guid.NewGuid().ToString();
                List<V_Sys_F_MenuInfo> pmenus;
                // A top-level menu goes 100 past the highest top-level order below 1000; orders
                // 100 and 300 give 400. If no such menu exists, it starts at 1000 for PC and at
                // 2000 otherwise.
                if (menuInfo.ParentMenu == null)
                {
                    pmenus = menus.Where(t => string.IsNullOrEmpty(t.ParentMenuID_Str) && t.ShowOrder_Int < 1000 && t.MenuType_Int == menuType).ToList();
                    int maxOrder = 0;
                    if (pmenus.Count() == 0)
                    {
                        maxOrder = menuType == MenuType.PC ? 1000 : 2000;
                    }
                    else
                    {
                        maxOrder = pmenus.Max(t => t.ShowOrder_Int) + 100;
                    }

                    menuInfo.ShowOrder = maxOrder;
                }
                else
                {
                    // A child goes one past its highest sibling, so siblings 301 and 302 give 303;
                    // a first child gets the parent's order plus one, so parent 300 gives 301.
                    pmenus = menus.Where(t => t.ParentMenuID_Str == menuInfo.ParentMenu).ToList();
                    if (pmenus.Count() > 0)
                    {
                        menuInfo.ShowOrder = pmenus.Max(t => t.ShowOrder_Int) + 1;
                    }
                    else
                    {
                        menuInfo.ShowOrder = menus.FirstOrDefault(t => t.MenuID_Str == menuInfo.ParentMenu).ShowOrder_Int + 1;
                    }
                }
                var er = Env.Sys_Menu_Info.Insert(menuInfo, t => new { t.MenuName, t.MenuID, t.MenuType, t.UrlPath, t.ParentMenu, t.ActionName, t.ActionParameter, t.OrgID_Int, t.ShowOrder, t.Remark, t.CreateUser_Str }, "ID");
                if (er.IsSucceed)
                {
                    // After the insert succeeds, role-menu rows carrying the new MenuID get the
                    // menu's DefaultAccess; the grid is then reloaded through the Dispatcher.
                    Env.Sys_User_RoleMenu.Update("MenuID_Str='" + menuInfo.MenuID + "'", new UpdateItem("AccessType_Int", (int)menuInfo.DefaultAccess));
                    this.Dispatcher.Invoke(async () =>
                    {
                        await Query();
                    });
                    return true;
                }
                else
                {
                    MessageBox.Show(er.ErrorMessage?.ToString());
                    return false;
                }
            });
        }

        /// <summary>
        /// The base query runs first. Admins reload the templates and the menus of this type,
        /// sorted by parent order and then by the menu's own order. Each template's ShowOrder is
        /// set to 1 when a stored menu already uses its ActionName and to 0 otherwise. Non-admins
        /// only filter the existing data down to menus with at least read-write access.
        /// </summary>
        protected override async Task Query()
        {
            await base.Query();
            if (IsAdmin)
            {
                this.localMenus = GetLocalMenu();
                this.lst_menu.ItemsSource = localMenus;
                this.myDataGrid.DataSource = Env.V_Sys_F_MenuInfo.GetData($"MenuType_Int={(int)MenuType}");
                this.myDataGrid.DataSource.DefaultView.Sort = "ParentMenuShowOrder_Int,OrderOnly_Int asc";
                // Built as a lookup on ActionName_Str so that Contains answers in one step whether
                // a template is already in use.
                var enablePage = DataTableHelper.DtToList<V_Sys_F_MenuInfo>(myDataGrid.DataSource).ToLookup(t => t.ActionName_Str);
                foreach (var item in lst_menu.ItemsSource as List<MenuInfoModel>)
                {
                    if (enablePage.Contains(item.ActionName))
                    {
                        item.ShowOrder = 1;
                    }
                    else
                    {
                        item.ShowOrder = 0;
                    }
                }
            }
            else
            {
                myDataGrid.DataSource.DefaultView.RowFilter = $"AccessType_Int>={(int)AccessTypes.ReadWrite}";
            }
            ParentMenuInfo = Env.V_Sys_F_MenuInfo.GetData($"ParentMenuID_Str is null AND MenuType_Int={(int)MenuType}").DefaultView;
            var app = Application.Current;
        }
        /// <summary>
        /// Double-clicking a template opens AddItem prefilled from that template.
        /// </summary>
        private void Lst_menu_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MenuInfoModel menutemplatemodel = lst_menu.GetCurrentItem() as MenuInfoModel;
            if (menutemplatemodel != null)
            {
                AddItem(menutemplatemodel);
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
