/*
 * Edits the account groups of a device configuration and the members of the selected group. The
 * main grid shows either the full group list or a filtered copy of it. Adds, deletes, imports and
 * moves are applied to the full list and mirrored in the shown copy. A side panel, built once in
 * the constructor, lists the current group's members and is rebuilt from the group's Accounts
 * whenever the current row changes or members are added or removed. Adding members opens a child
 * window with a checkbox grid whose rows live in selectAccounts and are read back when the window
 * is confirmed.
 */
using LiveCharts.Helpers;
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.MachineUI.AccountManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// uctAccountGroupDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctAccountGroupDataGrid : BaseEditGrid
    {
        /// <summary>
        /// The full group list taken from the config view model; every change to the groups is made
        /// here, whatever the grid shows.
        /// </summary>
        private readonly ObservableCollection<AccountGroupViewModel> AccountGroupList;
        /// <summary>
        /// The copy shown while a group filter is applied; it holds the same group objects as
        /// AccountGroupList, so edits to a row reach both.
        /// </summary>
        private ObservableCollection<AccountGroupViewModel> dsplayAccountGroups;
        private GroupBox groupBox;
        private SmartGrid childGrid;
        /// <summary>
        /// Rows of the member panel, rebuilt by ReflushChildGrid as fresh AccountViewModel objects,
        /// not the group's own member objects.
        /// </summary>
        private ObservableCollection<AccountViewModel> displayAccounts = new ObservableCollection<AccountViewModel>();
        /// <summary>
        /// Rows of the member picker; replaced by GetAccountInfoGrid each time the picker opens and
        /// read by the header checkbox handlers and the confirm callback.
        /// </summary>
        private ObservableCollection<SelectAccountModel> selectAccounts = new ObservableCollection<SelectAccountModel>();
        public UctAccountGroupDataGrid()
        {
            InitializeComponent();
        }
        public UctAccountGroupDataGrid(Config.DeviceCfgViewModel deviceCfgViewModel, bool isReadOnly):this()
        {
            try
            {
                // The grid starts bound to the config's AccountGroups itself; once a filter is
                // applied, ItemsSource becomes the dsplayAccountGroups copy instead.
                DeviceCfgViewModel = deviceCfgViewModel;
                AccountGroupList = DeviceCfgViewModel.AccountGroups;
                dsplayAccountGroups = new ObservableCollection<AccountGroupViewModel>(DeviceCfgViewModel.AccountGroups);
                ItemsSource = DeviceCfgViewModel.AccountGroups;
                IsReadOnly = isReadOnly;
                // Clears the modified flag on every loaded group, so the grid starts with nothing
                // marked as changed.
                foreach (var group in AccountGroupList)
                    group.IsModified = false;
                // The member panel follows the current row, so the handler needs groupBox and
                // displayAccounts, which GetChildGrid sets up on the next line.
                CurrentItemChanged += UctAccountGroupDataGrid_CurrentItemChanged;
                ChildContent = GetChildGrid();
            }
            catch (Exception e)
            {
                // Any failure while binding is written to the trace log and the control is left
                // partly set up.
                Trace.TraceError(e.ToString());
            }
        }

        private void UctAccountGroupDataGrid_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            // Rows that are not groups, such as a blank new row, leave the member panel as it was.
            if(e.CurrentItem is AccountGroupViewModel accountGroup)
            {
                groupBox.Header = accountGroup.Name + "-成员";
                ReflushChildGrid(accountGroup);
            }
        }

        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            // A null filter means no filter: the shown copy gets every group. Otherwise only
            // groups whose Name equals one of the selected names are kept; for example, selecting
            // "A" shows only groups named "A".
            if (selectedGroups == null)
            {
                dsplayAccountGroups = new ObservableCollection<AccountGroupViewModel>(AccountGroupList);
            }
            else
            {
                dsplayAccountGroups = new ObservableCollection<AccountGroupViewModel>(AccountGroupList.Where(t => selectedGroups.Any(p => p == t.Name)).ToList());
            }
            // After any filter change the grid is bound to the copy, so MoveInView from then on
            // moves the copy and mirrors the move in the full list.
            ItemsSource = dsplayAccountGroups;
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
        }

        public override void CreateNew()
        {
            try
            {
                CreateAccoutGroup();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
            // The selected groups are gathered first because removing them below changes the
            // grid's rows and with them SelectedItems.
            var accountGroups = new List<AccountGroupViewModel>();
            foreach (var item in SelectedItems)
            {
                if (item is AccountGroupViewModel accountGroup)
                    accountGroups.Add(accountGroup);
            }

            foreach (var accountGroup in accountGroups)
            {
                // A group that was never saved is dropped from both lists; a saved one stays in
                // the lists with IsDeleted set.
                if (accountGroup.IsNewItem)
                {
                    AccountGroupList.Remove(accountGroup);
                    dsplayAccountGroups.Remove(accountGroup);
                }
                else
                {
                    accountGroup.IsDeleted = true;
                }
            }
        }

        /// <summary>
        /// Adds a blank group, or a copy of the given one with its Desc and a numbered name, to
        /// both lists and selects it.
        /// </summary>
        void CreateAccoutGroup(AccountGroupViewModel accountGroup = null)
        {
            var accountNew = new AccountGroupViewModel();
            if (accountGroup != null)
            {
                if (!string.IsNullOrEmpty(accountGroup.Name))
                {
                    // The suffix counts groups whose name starts with the source name. For
                    // example, copying "Line" while "Line" and "Line_0" exist gives a count of 2
                    // and the name "Line_2".
                    var accounts = AccountGroupList.Where(t => !string.IsNullOrEmpty(t.Name) && t.Name.StartsWith(accountGroup.Name));
                    accountNew.Name = $"{accountGroup.Name}_{accounts.Count()}";
                }
                accountNew.Desc = accountGroup.Desc;
            }

            dsplayAccountGroups.Add(accountNew);
            AccountGroupList.Add(accountNew);
            SelectedItem = accountNew;
        }

        public override void Copy()
        {
            var accountGroup = GetCurrentItem() as AccountGroupViewModel;
            if (accountGroup != null)
                CreateAccoutGroup(accountGroup);
        }

        public override async Task<bool> ImportData(string fileName)
        {
            // The file is read on a worker thread; the collections are bound to the grid, so they
            // are changed only inside Dispatcher.Invoke on the UI thread.
            return await Task.Run(() =>
            {
                try
                {
                    var dt = SCADA.CommonCtrl.ExcelHelper.GetImportData<AccountGroupViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        if (dt != null)
                        {
                            // The imported groups replace the whole list. When nothing is read
                            // back (dt is null), the list is left unchanged and the method still
                            // returns true.
                            while (AccountGroupList.Count > 0)
                            {
                                AccountGroupList.RemoveAt(0);
                            }
                            foreach (var item in dt)
                            {
                                AccountGroupList.Add(item);
                            }
                            // Rebuilds the shown copy from the new list, keeping the group filter
                            // that is in force.
                            OnGroupFilterChange(SelectedGroups);
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public override void OnSave()
        {
            base.OnSave();
        }

        public override void MoveDown()
        {
            if (AccountGroupList != null)
            {
                var curItem = GetCurrentItem() as AccountGroupViewModel;
                if (curItem != null)
                {
                    if (SelectedItems.Count > 0)
                    {
                        // The loop walks the selected rows from last to first, so a lower row
                        // moves before the one above it. For example, with B and C selected in
                        // [A,B,C,D], C moves first and then B, giving [A,D,B,C] with B still above
                        // C.
                        for (int k = SelectedItems.Count-1;k>=0;k--)
                        {
                            var selItem = SelectedItems[k] as AccountGroupViewModel;
                            // The move is made among the rows shown in the grid and mirrored in
                            // AccountGroupList.
                            MoveInView(selItem, 1);
                        }
                    }
                    else
                    {
                        MoveInView(curItem, 1);
                    }
                    // MoveInView has moved the shown rows as well; base.MoveDown would move them again.
                    return;
                }
            }
            // The base moves rows in ItemsSource; when that is the full list it was moved above already.
            if (!ReferenceEquals(ItemsSource, AccountGroupList))
            {
                base.MoveDown();
            }
        }

        public override void MoveUp()
        {
            if (AccountGroupList != null)
            {
                var curItem = GetCurrentItem() as AccountGroupViewModel;
                if (curItem != null)
                {
                    // The position is checked in the full list. A current row already first there
                    // blocks the whole move, including any other selected rows.
                    int i = AccountGroupList.IndexOf(curItem);
                    if (i <= 0) return;
                    if (SelectedItems.Count > 0 && i > 0)
                    {
                        // The loop walks the selected rows from first to last, so an upper row
                        // moves before the one below it and their relative order is kept.
                        foreach (var item in SelectedItems)
                        {
                            // The move is made among the rows shown in the grid and mirrored in
                            // AccountGroupList; a row already at the top stays.
                            MoveInView(item as AccountGroupViewModel, -1);
                        }
                    }
                    else
                    {
                        MoveInView(curItem, -1);
                    }
                    // MoveInView has moved the shown rows as well; base.MoveUp would move them again.
                    return;
                }
            }
            // The base moves rows in ItemsSource; when that is the full list it was moved above already.
            if (!ReferenceEquals(ItemsSource, AccountGroupList))
            {
                base.MoveUp();
            }
        }

        /// <summary>
        /// Moves a group one place among the rows shown and puts it at its new neighbour's index in
        /// the full list. Returns false when the group is not shown or would move past either end.
        /// </summary>
        private bool MoveInView(AccountGroupViewModel item, int offset)
        {
            // When the grid shows the full list, only that one list is moved. Otherwise the
            // filtered copy is moved, and the full list is moved once below.
            var shown = ReferenceEquals(ItemsSource, AccountGroupList) ? AccountGroupList : dsplayAccountGroups;
            int from = shown.IndexOf(item);
            int to = from + offset;
            if (from < 0 || to < 0 || to >= shown.Count) return false;
            var target = shown[to];
            if (!ReferenceEquals(shown, AccountGroupList))
                shown.Move(from, to);
            // Moves the group to the index the neighbour held in the full list. For example, with
            // full [A,B,C,D] and shown [A,C], moving C up makes the target A: shown becomes [C,A]
            // and the full list Move(2,0) gives [C,A,B,D].
            AccountGroupList.Move(AccountGroupList.IndexOf(item), AccountGroupList.IndexOf(target));
            return true;
        }

        /// <summary>
        /// Checks that every group has a name and that no two names are the same. errMsg holds the
        /// message to show, or an empty string on success.
        /// </summary>
        bool Validate(out string errMsg)
        {
            var names = AccountGroupList.Select(t => t.Name);
            if (names.Any(t => string.IsNullOrEmpty(t)))
            {
                errMsg = "分组名称不能为空！";
                return false;
            }

            // Equal counts mean there are no repeats. For example, names [A,A,B] give 2 distinct
            // against 3, so the check fails.
            if (names.Distinct().Count() != names.Count())
            {
                errMsg = $"分组名称不能重复！";
                return false;
            }

            errMsg = "";
            return true;
        }

        //右侧子列表
        private object GetChildGrid()
        {            
            groupBox = new GroupBox() { Header="用户组成员"};
            childGrid = new SmartGrid
            {
                CanMulEdit = false,
                CanUserDeleteRows = true,                
            };
            var headEx = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5, 0, 5, 0)
            };
            var btnAdd = new IconButton()
            {
                ButtonKind = ButtonKind.Add,                
            };

            btnAdd.Click += AddBtn_Click;
            btnAdd.Title = "添加";
            headEx.Children.Add(btnAdd);

            var btnDel = new IconButton()
            {
                ButtonKind = ButtonKind.Delete,
                Margin = new Thickness(5, 0, 5, 0)
            };
            btnDel.Click += DelBtn_Click;
            headEx.Children.Add(btnDel);

            childGrid.HeaderExControl = headEx;

            var columnName = new DataGridTextColumn()
            {
                Header = "用户名称",
                Binding = new Binding("Name")
            };

            var columnDesc = new DataGridTextColumn()
            {
                Header = "描述",
                Binding = new Binding("Desc")
            };

            var columnWxID = new DataGridTextColumn()
            {
                Header = "微信ID",
                Binding = new Binding("WxID")
            };
            var columnDingID = new DataGridTextColumn()
            {
                Header = "钉钉ID",
                Binding = new Binding("DingDingID")
            };
            childGrid.Columns.Add(columnName);
            childGrid.Columns.Add(columnDesc);
            childGrid.Columns.Add(columnWxID);
            childGrid.Columns.Add(columnDingID);

            // Members are changed only through the header buttons, not by editing cells.
            childGrid.IsReadOnly = true;
            childGrid.ItemsSource = displayAccounts;
            groupBox.Content = childGrid;
            return groupBox;
        }

        /// <summary>
        /// Removes the chosen members from the current group's Accounts, then marks the group
        /// modified and rebuilds the panel.
        /// </summary>
        private void DelBtn_Click(object sender, RoutedEventArgs e)
        {
            var accountGroup = GetCurrentItem() as AccountGroupViewModel;
            if (accountGroup == null) return;
            // With rows selected, those rows are looked up by ID in the group. Otherwise the
            // current row is looked up by ID in the group.
            if (childGrid.SelectedItems.Count > 0)
            {
                // The panel rows are copies made in ReflushChildGrid, so they are matched to the
                // group's members by ID; removing the row object itself would find nothing.
                foreach (var item in childGrid.SelectedItems)
                {
                    if (item is AccountViewModel acount && accountGroup != null)
                    {
                        var selDel = accountGroup.Accounts.FirstOrDefault(t => t.ID == acount.ID);
                        if (selDel != null)
                            accountGroup.Accounts.Remove(selDel);
                    }
                }
            }
            else
            {
                var curItem = childGrid.CurrentItem as AccountViewModel;
                var itemDel = curItem == null ? null : accountGroup.Accounts.FirstOrDefault(t => t.ID == curItem.ID);
                if (itemDel != null)
                {
                    accountGroup.Accounts.Remove(itemDel);
                }
            }
            accountGroup.IsModified = true;
            ReflushChildGrid();
        }

        /// <summary>
        /// Rebuilds the member rows for the given group, or for the current row when none is given,
        /// and refreshes the group's AccountIds text.
        /// </summary>
        private void ReflushChildGrid(AccountGroupViewModel accountGroup = null)
        {
            if (accountGroup == null)
            {
                accountGroup = GetCurrentItem() as AccountGroupViewModel;
            }
            // Invoke runs the rebuild on the UI thread and waits for it, because displayAccounts
            // is bound to the panel grid.
            Dispatcher?.Invoke(() =>
            {
                displayAccounts.Clear();
                // Each member is joined to the config's account list by ID. A member with no
                // matching account is not shown; one with several matching accounts shows once per
                // match.
                accountGroup.Accounts.ForEach(t =>
                {
                    DeviceCfgViewModel.AccountInfos.Where(p => p.ID == t.ID).ToList().ForEach(p =>
                    {
                        displayAccounts.Add(new AccountViewModel { ID = p.ID, Name = p.Name, WxID = p.WxID, DingDingID = p.DingDingID, FeiShuID = p.FeiShuID });
                    });
                });
                // AccountIds is rebuilt from member names, not IDs. For example, members "op1" and
                // "op2" give "op1,op2".
                accountGroup.AccountIds = string.Join(",", accountGroup.Accounts.Select(t => t.Name));
            });
            
        }

        //addBtn
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // A group must be the current row before the picker opens; otherwise the user is told
            // to choose a group first.
            if (AccountGroupList != null && GetCurrentItem() is AccountGroupViewModel)
            {
                var parent = SCADA.CommonCtrl.WpfHelper.VisualHelper.GetParentObject<BaseUctFrm>(this);
                if (parent != null)
                {                   
                    // The callback runs when the child window is confirmed and returns true only
                    // when there is a current group to update. The picker rows it reads are the
                    // ones GetAccountInfoGrid has just stored in selectAccounts.
                    parent.ShowChildWindow(GetAccountInfoGrid(), "添加分组成员", () =>
                    {
                        var curAccountGroup = GetCurrentItem() as AccountGroupViewModel;
                        if (curAccountGroup != null)
                        {
                            foreach (var item in selectAccounts)
                            {
                                // Here a member is matched to a picker row by Name, while the
                                // picker's initial ticks are set by ID.
                                var account = curAccountGroup.Accounts?.FirstOrDefault(t => t.Name == item.Name);
                                // A ticked row is added only if no member of that name exists. An
                                // unticked row removes the member of that name, so clearing a tick
                                // removes an existing member.
                                if (item.IsChecked)
                                {
                                    if (string.IsNullOrEmpty(account?.Name))
                                    {
                                        var newAccount = new AccountViewModel
                                        {
                                            ID = item.ID,
                                            Name = item.Name
                                        };
                                       curAccountGroup.Accounts.Add(newAccount);
                                    }
                                }
                                else
                                {
                                    if (account != null)
                                        curAccountGroup.Accounts.Remove(account);
                                }
                            }

                            // Drops members whose name no longer appears in the config's account
                            // list.
                            curAccountGroup.Accounts.Where(t => !DeviceCfgViewModel.AccountInfos.Any(p=>p.Name==t.Name))?.ToList().ForEach(t =>
                            {
                                curAccountGroup.Accounts.Remove(t);
                            });
                            ReflushChildGrid();
                            curAccountGroup.IsModified = true;
                            return true;
                        }                        
                        return false;
                    });
                }
            }
            else
            {
                MessageBox.Show("请先选择分组");
            }

        }
        /// <summary>
        /// Builds the member picker: one checkbox column added by hand, and the other columns
        /// generated from SelectAccountModel. It has one row per account in the config.
        /// </summary>
        private object GetAccountInfoGrid()
        {
            var accountGrid = new SmartGrid()
            {
                CanMulEdit = false,
                CanUserDeleteRows = false,
                IsReadOnly = true,
                AutoGenerateColumns = true
            };

            var headerTemplate = new DataTemplate();
            var headerCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            headerCheckBox.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            headerCheckBox.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            headerCheckBox.SetValue(CheckBox.ToolTipProperty, "全选/取消全选");
            headerCheckBox.SetValue(CheckBox.ContentProperty, "选择");
            // The header checkbox ticks or clears every picker row through the two handlers below.
            headerCheckBox.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(HeaderCheckBox_Checked));
            headerCheckBox.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(HeaderCheckBox_Unchecked));
            headerTemplate.VisualTree = headerCheckBox;
            DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();
            templateColumn.HeaderTemplate = headerTemplate;
            var cellTemplate = new DataTemplate();
            var cellCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            var cellBinding = new Binding("IsChecked");
            cellBinding.Mode = BindingMode.TwoWay;
            // The tick is written to IsChecked as soon as it is clicked, not when the cell loses
            // focus, so the confirm callback sees every change.
            cellBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            cellCheckBox.SetValue(CheckBox.IsCheckedProperty, cellBinding);
            cellCheckBox.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            cellCheckBox.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);

            cellTemplate.VisualTree = cellCheckBox;
            templateColumn.CellTemplate = cellTemplate;
            accountGrid.Columns.Add(templateColumn);

            var selAccounts = DeviceCfgViewModel.AccountInfos.ToList().Select(t => new SelectAccountModel(t)).ToList();
            foreach (var item in selAccounts)
            {
                // Accounts already shown as members of the current group start ticked, matched by
                // ID.
                if (displayAccounts.Any(p => p.ID == item.ID))
                {
                    item.IsChecked = true;
                }
            }

            selectAccounts = new ObservableCollection<SelectAccountModel>(selAccounts);

            accountGrid.ItemsSource = selectAccounts;
            return accountGrid;
        }
               

        /// <summary>
        /// Clears the tick on every picker row when the header checkbox is cleared.
        /// </summary>
        private void HeaderCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var item in selectAccounts)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// Ticks every picker row when the header checkbox is ticked.
        /// </summary>
        private void HeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var item in selectAccounts)
            {
                item.IsChecked = true;
            }
        }

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            // Groups and account infos are checked together as one sequence of
            // BaseAccountViewModel.
            var accounts = DeviceCfgViewModel.AccountGroups.OfType<AccountManagement.BaseAccountViewModel>().Concat(DeviceCfgViewModel.AccountInfos.OfType<AccountManagement.BaseAccountViewModel>());
            // A non-empty result is shown in a message box owned by the enclosing window, or by
            // the main window when there is none; an empty result shows a success toast instead.
            var errStr = DeviceCfgViewModel.AccountConfigCheck(accounts);
            if (!string.IsNullOrEmpty(errStr))
            {
                MessageBox.Show(SCADA.CommonCtrl.WpfHelper.VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, errStr);
            }
            else
            {
                ((SCADA.CommonLib.IApp)Application.Current).ShowToast("当前页面无错误", SCADA.CommonLib.ControlStyle.Success, 1000);
            }
        }

        /// <summary>
        /// Empties every collection this control holds, including the group list taken from the
        /// config view model.
        /// </summary>
        public override void Dispose()
        {
            AccountGroupList.Clear();
            dsplayAccountGroups.Clear();
            displayAccounts.Clear();
            selectAccounts.Clear();
        }

    }

}
