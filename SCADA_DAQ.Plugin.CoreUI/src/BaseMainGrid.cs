/*
 * Hosts the main window's child screens as closable tabs, keeps the menu and message pane
 * expansion state in the application's SystemConfig, and lets derived shells react when the menu
 * opens or closes. AddChildWindow wraps each BaseUctFrm in a CloseTabItem whose Closing event is
 * routed to Closetab_Closing. That handler closes one tab or a range of neighbouring tabs through
 * CloseCloseItem, and a tab leaves Childrens only after its form's Close() returns true. Tabs are
 * looked up by FilePath, which holds the form's ID. Derived classes must assign MainTabControl
 * before the page navigation and current-page methods are used.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// Derived shells supply MainTabControl and may override MenuStateChanged; the constructor
    /// makes the view model the DataContext so that bindings such as UserMenu.MenuOpen resolve
    /// against it.
    /// </summary>
    public abstract class BaseMainGrid : BaseUserControl
    {

        /// <summary>
        /// 子界面
        /// </summary>
        public static readonly DependencyProperty ChildrensProperty =
                    DependencyProperty.Register("Childrens", typeof(ObservableCollection<CloseTabItem>),
                    typeof(BaseMainGrid),
                    new PropertyMetadata(null));

        /// <summary>
        /// 菜单是否展开
        /// </summary>
        public static readonly DependencyProperty MenuIsExpandedProperty =
           DependencyProperty.Register("MenuIsExpanded", typeof(bool),
           typeof(BaseMainGrid),
           new PropertyMetadata(false));

        /// <summary>
        /// 消息是否展开
        /// </summary>
        public static readonly DependencyProperty MsgIsExpandedProperty =
           DependencyProperty.Register("MsgIsExpanded", typeof(bool),
           typeof(BaseMainGrid),
           new PropertyMetadata(false, (d, e) => ((BaseMainGrid)d).app.SystemConfig.MsgIsExpanded = (bool)e.NewValue));

        /// <summary>
        /// 菜单当前打开
        /// </summary>
        public static readonly DependencyProperty MenuOpenProperty =
                    DependencyProperty.Register("MenuOpen", typeof(bool),
                    typeof(BaseMainGrid),
                    new PropertyMetadata(true, OnMenuOpenPropertyChanged));

        /// <summary>
        /// Comes from Application.Current; if the running application does not implement IApp this
        /// is null, and reading or setting MenuIsExpanded or MsgIsExpanded then throws.
        /// </summary>
        protected IApp app;

        /// <summary>
        /// 主界面TAB控件
        /// </summary>
        public MyTabControl MainTabControl { get; protected set; }

        private MainWindowViewModel MainWindowViewModel { get; set; }
        public BaseMainGrid(MainWindowViewModel mainWindowViewModel)
        {
            app = Application.Current as IApp;
            Childrens = new ObservableCollection<CloseTabItem>();
            this.MainWindowViewModel = mainWindowViewModel;
            DataContext = this.MainWindowViewModel;
            // The binding is set before the next assignment, so that assignment goes through the
            // two-way binding to UserMenu.MenuOpen and the menu starts from the saved expansion
            // state.
            this.SetBinding(MenuOpenProperty, new Binding("UserMenu.MenuOpen") { Mode = BindingMode.TwoWay });
            MenuOpen = MenuIsExpanded;
            // The message pane's expander binds the dependency property; it starts from the saved state.
            MsgIsExpanded = MsgIsExpanded;
        }
        /// <summary>
        /// 增加子界面
        /// </summary>
        /// <param name="uct">界面</param>
        /// <param name="canClose">是否可关闭</param>
        public void AddChildWindow(BaseUctFrm uct, bool canClose = true)
        {
            // FilePath holds the form's ID and is the key that SelectItem and SetChildAccesstype
            // search on; the icon comes from the form type's UctMenuAttribute, or falls back to a
            // Create icon.
            CloseTabItem item = new CloseTabItem()
            {
                Content = uct,
                FilePath = uct.ID,
                Header = uct.Title,
                CanClosed = canClose,
                OnSave = new Func<bool>(uct.OnSave),
                Icon = uct?.GetType().GetCustomAttribute<UctMenuAttribute>()?.Icon ??
                       new PackIconMaterial() { Kind = PackIconMaterialKind.Create },
                ContextMenuIcon = uct?.GetType().GetCustomAttribute<UctMenuAttribute>()?.Icon ??
                       new PackIconMaterial() { Kind = PackIconMaterialKind.Create },
            };
            // Only icons that are ContentControls get the gray foreground; any other icon keeps
            // its own colour.
            if (item.Icon is ContentControl control)
            {
                control.Foreground = Brushes.Gray;
            }
            // These bindings make the tab follow the form's unsaved-change flag and access type
            // for as long as the tab exists.
            item.SetBinding(CloseTabItem.IsValueChangedProperty, new Binding("IsValueChanged") { Source = uct });
            item.SetBinding(CloseTabItem.AccessTypeProperty, new Binding("AccessType") { Source = uct });
            item.Closing += Closetab_Closing;
            // Marked selected before it is added, so each new child becomes the active tab.
            item.IsSelected = true;
            Childrens.Add(item);
        }

        public ObservableCollection<CloseTabItem> Childrens
        {
            get { return (ObservableCollection<CloseTabItem>)GetValue(ChildrensProperty); }
            set { SetValue(ChildrensProperty, value); }
        }
        /// <summary>
        /// The getter reads SystemConfig rather than the dependency property, so it returns the
        /// saved value; the setter updates both.
        /// </summary>
        public bool MenuIsExpanded
        {
            get { return app.SystemConfig.MenuIsExpanded; }
            set { SetValue(MenuIsExpandedProperty, value); app.SystemConfig.MenuIsExpanded = value; }
        }

        /// <summary>
        /// Unlike MenuIsExpandedProperty, this property's change callback also writes SystemConfig,
        /// so a change made through a binding is saved too.
        /// </summary>
        public bool MsgIsExpanded
        {
            get { return app.SystemConfig.MsgIsExpanded; }
            set { SetValue(MsgIsExpandedProperty, value); app.SystemConfig.MsgIsExpanded = value; }
        }
        /// <summary>
        /// Closes the given tabs whose content is a BaseUctFrm and whose Close() returns true; any
        /// other tab stays. Unless isWindowClose is set, tabs with CanClosed false are skipped. An
        /// empty or null list does nothing.
        /// </summary>
        void CloseCloseItem(List<CloseTabItem> items, bool isWindowClose = false)
        {
            if (items == null || items.Count <= 0)
            {
                return;
            }

            List<CloseTabItem> closeItems = new List<CloseTabItem>();
            if (isWindowClose)
            {
                foreach (CloseTabItem item in items)
                {
                    BaseUctFrm frm = item.Content as BaseUctFrm;
                    if (frm != null && frm.Close())
                    {
                        closeItems.Add(item);
                    }
                }
            }
            else
            {
                foreach (CloseTabItem item in items)
                {
                    if (item.CanClosed)
                    {
                        BaseUctFrm frm = item.Content as BaseUctFrm;
                        if (frm != null && frm.Close())
                        {
                            closeItems.Add(item);
                        }
                    }
                }

            }
            // Removal happens after the loop, on the tabs that agreed to close, so Childrens is
            // not changed while the close decisions are being made.
            foreach (CloseTabItem item in closeItems)
            {
                this.Childrens.Remove(item);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="closeMode"></param>
        private void Closetab_Closing(object sender, ChildCloseModel closeMode)
        {
            // For Self, content that is neither null nor a BaseUctFrm makes the cast below throw.
            var tab = (CloseTabItem)sender;

            switch (closeMode)
            {
                case ChildCloseModel.Self:
                    if (tab.Content == null || ((BaseUctFrm)tab.Content).Close())
                    {
                        Childrens.Remove(tab);

                    }
                    break;
                case ChildCloseModel.Left:
                    // The ranges are snapshots taken with ToList before any removal; with tabs A,
                    // B, C, D and C closing, Left closes A and B, and Right skips 3 tabs and
                    // closes D.
                    CloseCloseItem(Childrens.Take(Childrens.IndexOf(tab)).ToList());
                    break;
                case ChildCloseModel.Right:
                    CloseCloseItem(Childrens.Skip(Childrens.IndexOf(tab) + 1).ToList());
                    break;
                case ChildCloseModel.ALL:
                    CloseCloseItem(Childrens.ToList());
                    break;
                case ChildCloseModel.OtherAll:
                    CloseCloseItem(Childrens.Where(t => !t.Equals(tab)).ToList());
                    break;
            }
        }

        /// <summary>
        /// 选中指定路径界面
        /// </summary>
        /// <param name="path"></param>
        public bool SelectItem(string path)
        {
            // Matches the first tab whose FilePath equals the path; returns false when none does.
            var selectedItem = Childrens.FirstOrDefault(t => t.FilePath == path);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
                return true;
            }
            return false;
        }
        public void SetChildAccesstype(string path, AccessTypes accessType)
        {
            // With no matching tab, nothing changes.
            var selectedItem = Childrens.FirstOrDefault(t => t.FilePath == path);
            if (selectedItem != null)
            {
                selectedItem.AccessType = accessType;
            }
        }
        /// <summary>
        /// 关闭所有标签
        /// </summary>
        public bool CloseAll(bool isMainWindowClose = true)
        {
            // On main window close every tab is tried, even ones that cannot be closed by the
            // user; the result is true only when no tab remains, so a form whose Close() refuses
            // makes this return false.
            if (isMainWindowClose)
            {
                CloseCloseItem(Childrens?.ToList(), true);
                return Childrens.Count <= 0;
            }
            else
            {
                // The logoff path keeps forms marked UnCloseWhenLogoff and tabs with CanClosed
                // false, and it always returns true whatever stays open.
                CloseCloseItem(Childrens?.ToList().Where(t => !(t.Content is BaseUctFrm frm) || frm.UnCloseWhenLogoff == false).ToList());
            }
            return true;
        }
        /// <summary>
        /// 关闭子界面
        /// </summary>
        /// <param name="frm"></param>
        public bool CloseChild(BaseUctFrm frm)
        {
            // The form's Parent is a CloseTabItem when it was added through AddChildWindow; true
            // means the tab was asked to close, not that the form agreed.
            if (frm.Parent is CloseTabItem cti)
            {
                cti.Close(ChildCloseModel.Self);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 菜单打开
        /// </summary>
        public bool MenuOpen
        {
            get { return (bool)GetValue(MenuOpenProperty); }
            set { SetValue(MenuOpenProperty, value); }
        }
        /// <summary>
        /// Runs on every MenuOpen change, including changes that arrive from the view model through
        /// the two-way binding.
        /// </summary>
        private static void OnMenuOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BaseMainGrid)?.MenuStateChanged();
        }
        protected virtual void MenuStateChanged()
        {

        }

        /// <summary>
        /// 选择前一个界面
        /// </summary>
        public void SelectPrePage()
        {
            // With fewer than two tabs there is nothing to cycle through.
            if (MainTabControl.Items.Count < 2)
            {
                return;
            }
            // A home tab that cannot close (tab-navigation shells) is left out of the cycle.
            // With 4 tabs and a home tab, going back from index 1 wraps to index 3.
            if (MainTabControl.SelectedIndex == FirstPageIndex)
            {
                MainTabControl.SelectedIndex = MainTabControl.Items.Count - 1;
            }
            else
            {
                MainTabControl.SelectedIndex -= 1;
            }
        }
        /// <summary>
        /// 选择下一个界面
        /// </summary>
        public void SelectNexPage()
        {
            if (MainTabControl.Items.Count < 2)
            {
                return;
            }
            // Without a non-closable first tab, FirstPageIndex is 0 and the cycle covers every
            // tab; with no tabs at all it is also 0.
            if (MainTabControl.SelectedIndex == MainTabControl.Items.Count - 1)
            {
                // Going forward from the last tab wraps to the first page, past a home tab.
                MainTabControl.SelectedIndex = FirstPageIndex;
            }
            else
            {
                MainTabControl.SelectedIndex += 1;
            }
        }
        /// <summary>
        /// 第一个可切换的界面:不可关闭的首页标签(菜单)不参与切换
        /// </summary>
        private int FirstPageIndex => Childrens.FirstOrDefault()?.CanClosed == false ? 1 : 0;

        /// <summary>
        /// 获取当前界面
        /// </summary>
        /// <returns></returns>
        public object GetCurrentPage()
        {
            // This is the selected tab's content, normally the BaseUctFrm, or null when no tab is
            // selected.
            return this.MainTabControl.SelectedContent;
        }
        /// <summary>
        /// 关闭当前界面
        /// </summary>
        public void CloseCurrentPage()
        {
            // A tab with CanClosed false (such as the home menu tab) is never closed by this.
            if (MainTabControl.SelectedIndex >= 0 && (MainTabControl.Items[MainTabControl.SelectedIndex] is CloseTabItem tabItem) && tabItem.CanClosed)
            {
                // An index of -1, meaning nothing is selected, is skipped by the check above.
                tabItem.Close(ChildCloseModel.Self);
            }
        }
    }
}
