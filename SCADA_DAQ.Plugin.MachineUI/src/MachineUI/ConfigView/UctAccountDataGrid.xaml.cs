/*
 * Shows and edits the device configuration's account list in an editable grid, with a filtered
 * copy bound to the grid and the full list kept underneath. The full list is the configuration's
 * own collection, while the display collection is a separate copy. Because of that, adding or
 * removing rows updates both, and filtering, importing and saving rebuild the copy from the full
 * list. Moves go by indexes in the full list, deletes mark saved accounts instead of removing
 * them, and a commit is rejected when its name is already in use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System.Collections.ObjectModel;
using SCADA.CommonLib.Helper;
using System.Threading.Tasks;
using System.Collections.Generic;
using SCADA.CommonCtrl;
using SCADA_DAQ.Plugin.MachineUI.AccountManagement;
using SCADA.CommonCtrl.WpfHelper;
namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// 权限账号
    /// </summary>
    public partial class UctAccountDataGrid : BaseEditGrid
    {
        /// <summary>
        /// 处理后的账号列表
        /// </summary>
        public ObservableCollection<AccountViewModel> dsplayAccountInfo { set; get; } = new ObservableCollection<AccountViewModel>();

        /// <summary>
        /// 账号列表
        /// </summary>
        private readonly ObservableCollection<AccountViewModel> AccountInfoList;

        public UctAccountDataGrid()
        {
            InitializeComponent();
        }
        public UctAccountDataGrid(DeviceCfgViewModel deviceConfig, bool isReadOnly) : this()
        {
            HelpUrl = "312-账号管理";
            DeviceCfgViewModel = deviceConfig;
            IsReadOnly = isReadOnly;


            // This stores a reference, not a copy, so adds, removes, moves and clears on
            // AccountInfoList change DeviceCfgViewModel.AccountInfos itself.
            AccountInfoList = DeviceCfgViewModel.AccountInfos;
            // The display list is a separate collection built from the same items, so any later
            // membership change must be made on both lists.
            dsplayAccountInfo = new ObservableCollection<AccountViewModel>(AccountInfoList);
            ItemsSource = dsplayAccountInfo;
        }

        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            if (selectedGroups == null)
            {
                // 如果没有筛选条件，展示全部
                dsplayAccountInfo = new ObservableCollection<AccountViewModel>(AccountInfoList);
            }
            else
            {
                // Keeps accounts whose Name equals one of the selected strings exactly, with a
                // case-sensitive comparison, and keeps their order in the full list.
                dsplayAccountInfo = new ObservableCollection<AccountViewModel>(AccountInfoList.Where(t => selectedGroups.Any(p => p == t.Name)).ToList());
            }
            // Assigning a new collection is needed because the grid stays bound to the previous
            // instance until ItemsSource is replaced.
            ItemsSource = dsplayAccountInfo;
        }


        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
        }


        public override void CreateNew()
        {
            try
            {
                // Any exception from creating the row is swallowed, so a failed create leaves no
                // message.
                CreateAccoutInfo();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnExecutedDelete(System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (SelectedItems?.Count > 0)
            {
                // The selection is copied first so that removing rows from the bound collections
                // does not change SelectedItems while it is being enumerated.
                List<AccountViewModel> deleteAccountInfos = new List<AccountViewModel>();
                foreach (object item in SelectedItems)
                {
                    if (item is AccountViewModel account)
                    {
                        deleteAccountInfos.Add(account);
                    }
                }

                foreach (var item in deleteAccountInfos)
                {
                    // Unsaved rows can simply be dropped, while saved accounts are only flagged
                    // with IsDeleted and stay in both lists.
                    if (item.IsNewItem)
                    {
                        AccountInfoList.Remove(item);
                        dsplayAccountInfo.Remove(item);
                    }
                    else
                    {
                        item.IsDeleted = true;
                    }
                }
            }
        }


        /// <summary>
        /// 创建账号信息
        /// </summary>
        /// <param name="account">如果为空，则创建一个新账号，否则以当前账号为模板创建新账号</param>
        private void CreateAccoutInfo(AccountViewModel account = null)
        {
            var newAccount = new AccountViewModel();

            if (account != null)
            {
                // 克隆模板
                newAccount = ReflectionHelper.Clone<AccountViewModel>(account, null, false);

                if (!string.IsNullOrEmpty(newAccount.Name))
                {
                    // The count is taken before the clone is added. For example, with "op", "op_1"
                    // and "operator" present, a copy of "op" is named "op_3".
                    var sameAccount = AccountInfoList.Where(t => !string.IsNullOrEmpty(t.Name) && t.Name.StartsWith(newAccount.Name));
                    newAccount.Name = $"{newAccount.Name}_{sameAccount.Count()}";
                }
                // A fresh ID written without hyphens keeps the copy from sharing the template's
                // identity. A blank account created without a template gets no ID here.
                newAccount.ID = Guid.NewGuid().ToString("N");
            }

            AccountInfoList.Add(newAccount);
            dsplayAccountInfo.Add(newAccount);
            SelectedItem = newAccount;
        }


        public override void Copy()
        {
            if (GetCurrentItem() is AccountViewModel account)
            {
                CreateAccoutInfo(account);
            }
        }


        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The Excel file is read on a worker thread, and only the collection changes
                    // below are sent to the UI thread, which owns the bound collections.
                    var dt = ExcelHelper.GetImportData<AccountViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        // A null result leaves the list untouched, but the method still returns
                        // true.
                        if (dt != null)
                        {
                            while (AccountInfoList.Count > 0)
                            {
                                // Clearing item by item empties the shared configuration
                                // collection in place, so the reference held by DeviceCfgViewModel
                                // stays valid.
                                AccountInfoList.RemoveAt(0);
                            }

                            foreach (var item in dt)
                            {
                                AccountInfoList.Add(item);
                            }

                            // The display copy is rebuilt so the imported rows appear under the
                            // current group filter.
                            OnGroupFilterChange(SelectedGroups);
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    // Read or parse failures are reported only through the false result.
                    return false;
                }
            });
        }

        protected override void OnExecutedCommitEdit(System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var editors = e.Source;
            // The name is checked against every account in the configuration, not only the
            // filtered rows. Plain equality is used, so names differing only in case pass.
            if (editors is AccountViewModel account && DeviceCfgViewModel.AccountInfos.Any(t => t.Name == account.Name))
            {
                MessageBox.Show("用户名重复，请修改用户名！");
                e.Handled = true;
                // Returning before the base call leaves the edit uncommitted.
                return;
            }
            base.OnExecutedCommitEdit(e);
        }


        public override void OnSave()
        {
            // The display copy is refreshed from the full list before the base save runs.
            OnGroupFilterChange(SelectedGroups);
            base.OnSave();
        }


        /// <summary>
        /// 向下移动
        /// </summary>
        public override void MoveDown()
        {
            if (AccountInfoList != null)
            {
                if (GetCurrentItem() is AccountViewModel account)
                {
                    // This index is used only when nothing is selected; with a selection, each
                    // selected row's own index is looked up.
                    int index = AccountInfoList.IndexOf(account);

                    if (SelectedItems.Count > 0)
                    {
                        // When SelectedItems is in row order, walking it backwards moves the lower
                        // row first. For example, rows 2 and 3 become 3 and 4 instead of swapping
                        // places.
                        for (int i = SelectedItems.Count - 1; i >= 0; i--)
                        {
                            if (SelectedItems[i] is AccountViewModel ac)
                            {
                                int newIndex = AccountInfoList.IndexOf(ac);
                                // The upper bound comes from the grid's displayed row count, while
                                // the index comes from the full list.
                                if (newIndex + 1 < Items.Count)
                                {
                                    AccountInfoList.Move(newIndex, newIndex + 1);
                                }
                            }
                        }
                    }
                    else if (index < 0 || index + 1 >= Items.Count)
                    {
                        // Returning here also skips the base move.
                        return;
                    }
                    else
                    {
                        AccountInfoList.Move(index, index + 1);
                    }
                }
            }
            base.MoveDown();
        }



        /// <summary>
        /// 向上移动
        /// </summary>
        public override void MoveUp()
        {
            if (AccountInfoList != null)
            {
                if (GetCurrentItem() is AccountViewModel account)
                {
                    int index = AccountInfoList.IndexOf(account);
                    // A current row at the top, or missing from the full list (index -1), stops
                    // the whole move, including other selected rows.
                    if (index <= 0)
                    {
                        return;
                    }
                    if (SelectedItems.Count > 0)
                    {
                        if (index > 0)
                        {
                            foreach (var item in SelectedItems)
                            {
                                // The position is looked up in the full list, and the move is
                                // applied to the full list by that index.
                                int correctindex = AccountInfoList.IndexOf(item as AccountViewModel);
                                // Rows already at index 0 stay in place, and the rest each move up
                                // one slot.
                                if (correctindex > 0)
                                {
                                    AccountInfoList.Move(correctindex, correctindex - 1);
                                }
                            }
                        }
                    }
                    else
                    {
                        AccountInfoList.Move(index, index - 1);
                    }
                }
            }
            base.MoveUp();
        }

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            // Groups and accounts are checked together as one sequence, because AccountConfigCheck
            // receives them both as BaseAccountViewModel.
            var accounts = DeviceCfgViewModel.AccountGroups.OfType<BaseAccountViewModel>().Concat(DeviceCfgViewModel.AccountInfos.OfType<BaseAccountViewModel>());
            var errorMessage = DeviceCfgViewModel.AccountConfigCheck(accounts);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // The message box is owned by the window containing this grid, falling back to the
                // main window when no parent window is found.
                MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, errorMessage);
            }
            else
            {
                (Application.Current as SCADA.CommonLib.IApp).ShowToast("当前页面无错误", SCADA.CommonLib.ControlStyle.Success, 1000);
            }
        }

        public override void Dispose()
        {
            // Because AccountInfoList is the configuration's own collection, disposing the grid
            // also empties DeviceCfgViewModel.AccountInfos.
            AccountInfoList.Clear();
            dsplayAccountInfo.Clear();
        }
    }
}
