/*
 * Builds the signed-in user's navigation menu from the user-menu view, binds each entry to a
 * plugin form type and opens that form when an entry is chosen. GetAllMenu queries the rows once
 * and caches them in MenuSource until ReloadMenu or the context-menu item clears the cache.
 * SetWindowPath and ShowItem read that cache, so a subclass must call GetAllMenu before a path can
 * open anything. The two menu-management forms build the candidate entries: one from desktop
 * plugin types, the other from .vue files that it imports into a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.MenuManage;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// Subclasses supply the visuals; the Tag must hold the BaseMainWindow that opened forms are
    /// added to.
    /// </summary>
    public abstract class BaseUctMenu : UserControl, IBaseWindowMenu
    {
        /// <summary>
        /// Cached menu rows; null means "not loaded yet" and makes the next GetAllMenu call hit the
        /// database.
        /// </summary>
        protected List<MenuInfoModel> MenuSource { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Defaults to true; every change is forwarded to the instance's OnMenuStateChanged hook.
        /// </summary>
        public static readonly DependencyProperty MenuOpenProperty =
            DependencyProperty.Register("MenuOpen", typeof(bool), typeof(BaseUctMenu), new PropertyMetadata(true, MenuOpenPropertyChanged));

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The single context-menu item rebuilds the cache through ReloadMenu.
            var _contextMenu = new ContextMenu();
            var _item1 = new MenuItem
            {
                Header = "刷新"
            };
            _contextMenu.Items.Add(_item1);
            _item1.Click += MenuItem_Click;
            ContextMenu = _contextMenu;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }

        public bool MenuOpen
        {
            get => (bool)GetValue(MenuOpenProperty);
            set => SetValue(MenuOpenProperty, value);
        }

        private static void MenuOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BaseUctMenu)?.OnMenuStateChanged();
        }

        protected virtual void OnMenuStateChanged()
        {
        }

        /// <summary>
        /// Defaults to an empty string; each change reaches the overridable instance hook below.
        /// </summary>
        public static readonly DependencyProperty FilterStringProperty =
            DependencyProperty.Register("FilterString", typeof(string), typeof(BaseUctMenu),
            new PropertyMetadata("", OnFilterStringPropertyChanged));

        public string FilterString
        {
            get => (string)GetValue(FilterStringProperty);
            set => SetValue(FilterStringProperty, value);
        }

        /// <summary>
        /// 过滤字符串更改
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnFilterStringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseUctMenu snMenu)
            {
                // A null new value reaches the hook as null.
                snMenu.OnFilterStringPropertyChanged(e.NewValue as string);
            }
        }

        protected virtual void OnFilterStringPropertyChanged(string newString)
        {
        }

        public virtual IEnumerable<MenuInfoModel> GetAllMenu()
        {
            if (MenuSource == null)
            {
                // Single quotes in UserId are doubled so the id stays inside the filter's quoted
                // literal; rows come back ordered by parent show order, then by item order.
                var dt = Env.V_Sys_F_UserMenu.GetData($"UserID_Str='{UserId?.Replace("'", "''")}' AND AccessType_Int>0 AND MenuType_Int=0 order by ParentMenuShowOrder_Int,OrderOnly_Int");
                var src = dt.DtToList<MenuInfoModel>();
                // Rows sharing a MenuID collapse to the one with the highest AccessType, e.g. two
                // rows for one menu with AccessType 1 and 3 keep the 3.
                src = src.ToLookup(t => t.MenuID).Select(t => t.OrderBy(p => p.AccessType).Last()).ToList();
                // Only plugin types whose name starts with the runtime MenuNameMatch prefix can be
                // bound, as in menu management. ActionName must equal the type's FullName to get an Action.
                var app = Application.Current as IApp;
                var actions = app.ServiceHost.GetPluginTypes<BaseUctFrm>().Where(t => t.Name.StartsWith(app.RuntimeInfo.MenuNameMatch))
                    .ToLookup(t => t.FullName, t => t);
                foreach (var item in src)
                {
                    if (!string.IsNullOrEmpty(item.ActionName))
                    {
                        if (actions.Contains(item.ActionName))
                        {
                            // Entries whose ActionName matches no filtered plugin type keep a null
                            // Action, and ShowItem later ignores them.
                            item.Action = actions[item.ActionName].FirstOrDefault();
                            var att = item.Action.GetCustomAttribute<UctMenuAttribute>();
                            // Without a UctMenuAttribute icon, a generic Material "Menu" glyph is
                            // used.
                            item.Icon = att?.Icon ?? new Viewbox { Child = new PackIconMaterial { Kind = PackIconMaterialKind.Menu } };
                        }
                    }
                }
                // Each parent entry takes its icon from its first child in query order.
                foreach (var item in src.ToLookup(t => t.ParentMenu, t => t))
                {
                    if (!string.IsNullOrEmpty(item.Key))
                    {
                        // A copy is used because a WPF element can have only one visual parent,
                        // and the child's icon is already shown elsewhere.
                        src.FirstOrDefault(t => t.MenuID == item.Key).Icon = VisualHelper.ControlCopy<FrameworkElement>(item.FirstOrDefault().Icon);
                    }
                }
                // The list stays cached until ReloadMenu clears it.
                MenuSource = src;
            }
            return MenuSource;
        }

        public virtual void ReloadMenu()
        {
            MenuSource = null;
            // The return value is discarded; the call only refills MenuSource.
            GetAllMenu();
        }

        public virtual void SetWindowPath(string WindowPath)
        {
            if (MenuSource != null)
            {
                // Matching is by MenuName; with no match, Find returns null, which ShowItem
                // ignores.
                ShowItem(MenuSource.Find(t => t.MenuName == WindowPath));
            }
        }

        /// <summary>
        /// 打开窗体
        /// </summary>
        /// <param name="menuModel"></param>
        protected virtual void ShowItem(MenuInfoModel menuModel)
        {
            var model = menuModel;
            if (model?.Action != null)
            {
                // Without a main window in Tag nothing is opened.
                var mainwd = (BaseMainWindow)Tag;
                if (mainwd == null) return;
                // When SelectItem returns true for this MenuName, no new instance is created.
                if (mainwd.SelectItem(model.MenuName)) return;
                object obj = null;
                //格式化参数
                if (string.IsNullOrEmpty(model.RoleParameter) && string.IsNullOrEmpty(model.ActionParameter))
                {
                    obj = Activator.CreateInstance(model.Action);
                }
                else
                {
                    // Constructors grouped by parameter count, so the branches below can pick a
                    // one- or two-argument constructor.
                    var constructors = model.Action.GetConstructors().ToLookup(t => t.GetParameters().Count());
                    // With both parameters set, the two-argument constructor receives
                    // ActionParameter first and RoleParameter second; a string parameter gets the
                    // raw text, any other type gets it JSON-deserialized into that type.
                    if (!string.IsNullOrEmpty(model.RoleParameter) && !string.IsNullOrEmpty(model.ActionParameter) && constructors.Contains(2))
                    {
                        var cons = constructors[2].First();
                        var paramArr = cons.GetParameters();
                        var objParam1 = paramArr[0].ParameterType == typeof(string) ? model.ActionParameter : JsonHelper.JsonDeserialize(model.ActionParameter, paramArr[0].ParameterType);
                        var objParam2 = paramArr[1].ParameterType == typeof(string) ? model.RoleParameter : JsonHelper.JsonDeserialize(model.RoleParameter, paramArr[1].ParameterType);
                        obj = Activator.CreateInstance(model.Action, new object[] { objParam1, objParam2 });
                    }
                    else if (!string.IsNullOrEmpty(model.RoleParameter) && constructors.Contains(1))
                    {
                        var cons = constructors[1].First();
                        var paramArr = cons.GetParameters();
                        var objParam1 = paramArr[0].ParameterType == typeof(string) ? model.RoleParameter : JsonHelper.JsonDeserialize(model.RoleParameter, paramArr[0].ParameterType);
                        obj = Activator.CreateInstance(model.Action, new object[] { objParam1 });
                    }
                    else if (!string.IsNullOrEmpty(model.ActionParameter) && constructors.Contains(1))
                    {
                        var cons = constructors[1].First();
                        var paramArr = cons.GetParameters();
                        var objParam1 = paramArr[0].ParameterType == typeof(string) ? model.ActionParameter : JsonHelper.JsonDeserialize(model.ActionParameter, paramArr[0].ParameterType);
                        obj = Activator.CreateInstance(model.Action, new object[] { objParam1 });
                    }
                }
                var uctFrm = obj as BaseUctFrm;
                if (uctFrm != null)
                {
                    // Menu settings are copied onto the form before it is shown; Tag lets the form
                    // reach the main window.
                    uctFrm.ResidenceTime = menuModel.ResidenceTime;
                    uctFrm.AccessType = (AccessTypes)Convert.ToInt32(model.AccessType);
                    uctFrm.MenuId = model.MenuID;
                    uctFrm.ID = model.MenuName;
                    uctFrm.Title = model.MenuName;
                    uctFrm.UnCloseWhenLogoff = model.UnCloseWhenLogoff;
                    uctFrm.Tag = mainwd;
                    // Pop-up forms are shown in their own window and return here, so they skip the
                    // read-only and admin flags and are not added as child windows.
                    if (model.IsPop)
                    {
                        var window = new WrapWindow()
                        {
                            FontSize = 14,
                            Content = uctFrm,
                            Title = uctFrm.Title,
                            Icon = Application.Current.MainWindow.Icon
                        };
                        // Closing the host window also closes the hosted form.
                        window.Closed += (s, e) =>
                        {
                            if (window.Content is BaseUctFrm frm)
                            {
                                frm.Close();
                            }
                        };
                        if (model.IsFullScreen)
                        {
                            window.WindowState = WindowState.Maximized;
                        }
                        window.Show();
                        return;
                    }
                    // Read gives a read-only form, any higher level an editable one; lower levels
                    // keep the form's own defaults.
                    if (uctFrm.AccessType == AccessTypes.Read)
                    {
                        uctFrm.IsReadOnly = true;//参数窗体设为只读
                        uctFrm.IsEditable = false;
                    }
                    else if (uctFrm.AccessType > AccessTypes.Read)
                    {
                        uctFrm.IsReadOnly = false;
                        uctFrm.IsEditable = true;
                    }
                    // Administrator also sets IsAdmin on top of being editable.
                    if (uctFrm.AccessType == AccessTypes.Administrator)
                    {
                        uctFrm.IsAdmin = true;
                    }
                    mainwd.AddChildWindow(uctFrm, model.CanClose);
                }
                else if (obj is Window win)
                {
                    // Plugin types that are windows open modally instead.
                    win.ShowDialog();
                }
                else
                {
                    System.Diagnostics.Trace.Fail($"{model.Action} is not baseuctfrm");
                }
            }
        }
    }

    /// <summary>
    /// Inverts a bool; any other value is formatted as text and parsed as an int, returning true
    /// only for zero, e.g. "0" gives true and 5 gives false.
    /// </summary>
    internal class NumToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }
            return int.Parse($"{value}") == 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns 0, whatever the input.
            return 0;
        }
    }
    /// <summary>
    /// 菜单管理窗口
    /// </summary>
    [UctMenu("菜单管理", Icon = "菜单")]
    public class UctFrmMenuManage : BaseMenuMange
    {
        /// <summary>
        /// Manages desktop menus, which have no path, so the path column is hidden.
        /// </summary>
        public UctFrmMenuManage():base()
        {
            MenuType = MenuType.Normal;
            Col_Path.Visibility = Visibility.Collapsed;//非web时，隐藏路径
        }
        /// <summary>
        /// Offers the same prefix-filtered plugin form types that GetAllMenu can bind; a type
        /// without a UctMenuAttribute gets a null name and icon and NoVisible access.
        /// </summary>
        protected override List<MenuInfoModel> GetLocalMenu()
        {
            var app = Application.Current as IApp;
            Types = ClassDescription.GetClassDescriptions(app.ServiceHost.GetPluginTypes<BaseUctFrm>().Where(t => t.Name.StartsWith(app.RuntimeInfo.MenuNameMatch))).ToList();

            List<MenuInfoModel> menuSource = new List<MenuInfoModel>();
            foreach (var item in Types)
            {
                var att = item.ClassType.GetCustomAttribute<UctMenuAttribute>();
                menuSource.Add(new MenuInfoModel()
                {
                    MenuName = att?.MenuName,
                    ActionName = item.ClassFullName,
                    Namespace = item.ClassType.Namespace,
                    Action = item.ClassType,
                    Icon = att?.Icon,
                    DefaultAccess = att?.DefaultAccess ?? AccessTypes.NoVisible
                });
            }
            return menuSource;
        }
    }
    /// <summary>
    /// 页面菜菜单管理窗口
    /// </summary>
    [UctMenu("Web菜单管理", Icon = "Material.WebCheck")]
    public class UctFrmWebMenuMange : BaseMenuMange
    {
        /// <summary>
        /// Manages web menus and adds a folder picker that imports .vue pages as candidate actions.
        /// </summary>
        public UctFrmWebMenuMange():base()
        {
            MenuType = MenuType.RESTful;
            var prevButton = new ToolBarFolderSelect
            {
                Title = "导入动作",
                ToolTip = "导入可选菜单动作,一般目为 @/src/views"
            };
            prevButton.Click += PrevButton_Click;
            this.ToolBar.Items.Add(prevButton);
            Col_Path.Visibility = Visibility.Visible;
        }

        protected override List<MenuInfoModel> GetLocalMenu()
        {
            // Candidates come from the table filled by the folder import below.
            var ls = Env.Sys_WebMenuSrc.GetData<MenuInfoModel>();
            foreach (var item in ls)
            {
                item.Icon = NormalIcon.CreateIcon(item.IconName);
                // The module name is the second backslash segment, e.g. "\views\Foo.vue" splits
                // into "", "views" and "Foo.vue", giving "views"; a path with no backslash gets a
                // lone backslash.
                var spl = item.ActionName.Split('\\');
                item.ModleName = spl.Length > 1 ? spl[1] : "\\";
            }
            // Types mirror the rows, pairing each menu name with its action path.
            Types = ls.Select(t => new ClassDescription { Name = t.MenuName, ClassFullName = t.ActionName }).ToList();
            return ls;
        }

        /// <summary>
        /// Runs Query to refresh the grid even when the chosen folder does not exist.
        /// </summary>
        private async void PrevButton_Click(object sender, FolderBrowserMouseEventArgs e)
        {
            if (System.IO.Directory.Exists(e.SelectPath))
            {
                List<MenuInfoModel> menuSource = new List<MenuInfoModel>();
                menuSource.Clear();
                var rootDir = new System.IO.DirectoryInfo(e.SelectPath);

                // Searches all subfolders for .vue files whose names start with the runtime
                // MenuNameMatch prefix.
                foreach (var item in rootDir.GetFiles((Application.Current as IApp).RuntimeInfo.MenuNameMatch + "*.vue", System.IO.SearchOption.AllDirectories))
                {
                    // ActionName is the path relative to the chosen folder and keeps its leading
                    // backslash.
                    var name = item.FullName.Replace(e.SelectPath, "");
                    var spl = name.Split('\\');
                    MenuInfoModel model = new MenuInfoModel()
                    {
                        ActionName = name,
                        ModleName = spl.Length > 1 ? spl[1] : "\\",
                        MenuName = System.IO.Path.GetFileNameWithoutExtension(name)
                    };
                    var lines = System.IO.File.ReadAllLines(item.FullName, System.Text.Encoding.UTF8);
                    // Leading blank lines are skipped so the header check sees the first real
                    // line.
                    lines = lines.SkipWhile(t => string.IsNullOrEmpty(t.Trim())).ToArray();
                    if (lines.FirstOrDefault()?.Trim() == "<!--")
                    {
                        //取头部的备注
                        var comments = lines.SkipWhile(t => t.Trim() == "<!--").TakeWhile(t => t.Trim() != "-->").ToList();
                        if (comments.Count > 0)
                        {
                            var parameter = JsonHelper.JsonDeserialize<WebMenuComment>(string.Join("", comments));
                            if (parameter != null)
                            {
                                model.MenuName = parameter.MenuName;
                                model.IconName = parameter.Icon;
                            }
                        }
                    }
                    menuSource.Add(model);
                }
                // Every existing row is deleted first, so the table holds only this import; just
                // icon, name and action columns are written.
                Env.Sys_WebMenuSrc.Delete("1=1");
                Env.Sys_WebMenuSrc.Insert(menuSource, t => new
                {
                    t.IconName,
                    t.MenuName,
                    t.ActionName
                });
            }
            await Query();
        }
    }

    /// <summary>
    /// Shape of the JSON header at the top of an imported .vue file.
    /// </summary>
    public class WebMenuComment
    {
        public string MenuName { get; set; }
        public string Icon { get; set; }
    }
}
