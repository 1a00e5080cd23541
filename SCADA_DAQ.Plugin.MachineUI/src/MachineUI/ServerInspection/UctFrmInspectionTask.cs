/*
 * Provides a WPF query screen for server inspection task rows in the SVR_Inspection table, with
 * two child tabs that list the notification targets and message robots linked to the selected
 * task. The constructor gets InspectionServer and MachineServer from the application's service
 * host. When InspectionServer is missing it shows a message and skips building the tabs, and
 * OnApplyTemplate then skips the toolbar. Moving to another task row renames both tabs and reloads
 * both child lists, looking up each relation name through MachineServer. The add dialogs show a
 * checklist of all accounts or robots with the linked ones pre-checked, and their callbacks
 * compare the checks with the stored relations to add and delete them, then call
 * UpdateRelationInfo and refresh the list.
 */
using LiveCharts.Helpers;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json.Linq;
using NPOI.OpenXmlFormats.Dml.Diagram;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.Machine.ServerInspection;
using SCADA_DAQ.Plugin.MachineUI.ServerInspection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace SCADA_DAQ.Plugin.MachineUI.ServerInspection
{
    [UctMenu("服务器巡检任务", Icon = "Material.ServerSecurity")]
    public class UctFrmInspectionTask : CommonQueryFrm<SVRInspectionTaskQuery, SVRInspectionTask>
    {
        /// <summary>
        /// Null when the host has no InspectionServer; OnApplyTemplate and OnCurrentItemChanged
        /// test for this before touching the toolbar or the tabs.
        /// </summary>
        InspectionServer inspectionServer;
        /// <summary>
        /// Looks up accounts by name for the notification tab and supplies the robot configuration
        /// for the robot add dialog.
        /// </summary>
        MachineServer machineServer;
        public UctFrmInspectionTask()
        {
            // The as cast yields null if GlobalDB is not a BaseDB.
            DAL = Env.AppRunTime.GlobalDB as SCADA.CommonLib.Data.DIL.BaseDB;
            // The table is keyed on "ID", which is the column MainDataGrid_RowDeleted reads to
            // find a deleted task.
            QueryModel.SourceTable = Env.AppRunTime.GlobalDB.CreateTable("ID", "SVR_Inspection");
            inspectionServer = (Application.Current as SCADA.CommonLib.IApp).ServiceHost.GetService<InspectionServer>();
            machineServer = (Application.Current as SCADA.CommonLib.IApp).ServiceHost.GetService<MachineServer>();
            // Returning here leaves mytabcontrol empty and never assigns Child, so later code that
            // indexes the tabs must stay behind the inspectionServer null check.
            if (inspectionServer == null)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, "请先安装并启用服务器巡检插件");
                return;
            }
            TabContentInit();
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (inspectionServer == null)
            {
                return;
            }
            // The import and validate buttons go into the main grid's header area once the base
            // template has been applied.
            var stPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            var ImportButton = new OpenFileButton() { ButtonKind = ButtonKind.Import, Margin = new Thickness(10, 0, 5, 0) };
            ImportButton.Click += ImportButton_Click;
            stPanel.Children.Add(ImportButton);

            var ValidateButton = new IconButton() { ButtonKind = ButtonKind.Validate, Margin = new Thickness(5, 0, 5, 0), Title = "验证", ToolTip = "验证关联机器人、通知列表信息" };
            ValidateButton.Click += ValidateButton_Click;
            stPanel.Children.Add(ValidateButton);

            MainDataGrid.HeaderExControl = stPanel;
            // With this subscription, deleting task rows in the main grid also removes their
            // relations through MainDataGrid_RowDeleted.
            this.MainDataGrid.RowDeleted += MainDataGrid_RowDeleted;
        }


        private void MainDataGrid_RowDeleted(object sender, DataGridRowDeletedEventArgsEx e)
        {
            foreach (var deletedItem in e.DeletedItems)
            {
                if (deletedItem is DataRowView row)
                {
                    // Each deleted row gives its task ID (the view reads a deleted row's original
                    // values) so the server can find the relations. Other items are ignored.
                    var task = new SVRInspectionTask { ID = Convert.ToInt64(row["ID"]) };
                    inspectionServer.DelSVRInspectionTaskRelation(task);
                    // Both child lists are emptied because their rows belonged to the task whose
                    // relations were just deleted.
                    _notificationList.Clear();
                    _robotSource.Clear();
                }
            }
        }
        protected override void OnCurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            base.OnCurrentItemChanged(sender, e);
            // Items[0] and Items[1] rely on TabContentInit adding the notification tab first and
            // the robot tab second.
            if (inspectionServer != null && this.MainDataGrid.CurrentItem is System.Data.DataRowView row)
            {
                var current = row.RowToT<SVRInspectionTask>(true);
                (this.mytabcontrol.Items[0] as SCADA.CommonCtrl.WpfControl.CloseTabItem).Header = current.TaskName + "-通知列表";
                (this.mytabcontrol.Items[1] as SCADA.CommonCtrl.WpfControl.CloseTabItem).Header = current.TaskName + "-机器人列表";
                // Both refreshes read MainDataGrid.CurrentItem again rather than using current.
                RefreshNotificationChildGrid();
                RefreshRobotChildGrid();
            }


        }
        /// <summary>
        /// The loading animation is hidden only after the import finishes. An exception in
        /// ImportData is shown to the user and the animation is hidden.
        /// </summary>
        private async void ImportButton_Click(object sender, SCADA.CommonCtrl.WpfControl.OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            AnimationConfig.Show();
            try
            {
                // e.OpenFileName is the path the user picked in the OpenFileButton dialog.
                await ImportData(e.OpenFileName);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                Log.Warn(ex.Message);
            }
            finally
            {
                AnimationConfig.Hide();
            }
        }

        /// <summary>
        /// Reads the rows from the file, saves them through the inspection service, and re-queries
        /// the main grid before reporting the result.
        /// </summary>
        private async Task ImportData(string fileName)
        {
            string msg = null;
            // Reads from the sheet that has the same name the main grid uses as its export sheet
            // name.
            var ListData = ExcelHelper.GetImportData<SVRInspectionTask>(fileName, MainDataGrid.ExportSheetName, 1);
            // A non-empty msg reports a problem. A null or empty msg counts as success.
            inspectionServer.AddOrUpdateSVRInspectionTask(ListData, out msg);
            // The query runs before any message is shown, so the grid already shows whatever the
            // service saved when the user reads the result.
            await Query();
            if (!string.IsNullOrEmpty(msg))
            {
                System.Windows.MessageBox.Show(msg);
                Log.Warn(msg);
            }
            else
            {
                ToastHelper.Success("导入成功");
                Log.Info("导入成功");
            }
        }

        /// <summary>
        /// ValidateTasks runs on the UI thread. Its ErrorMessage is taken only if it is a string;
        /// any other value becomes null and is shown as success.
        /// </summary>
        private async void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            var result = inspectionServer.ValidateTasks().ErrorMessage as string;
            if (result != null && !string.IsNullOrEmpty(result))
            {
                System.Windows.MessageBox.Show(result);
            }
            else
            {
                ToastHelper.Success("验证成功");
                Log.Info("验证成功");
            }
            // Re-queries after either outcome so the main grid reflects any state the validation
            // wrote.
            await Query();
        }


        #region
        /// <summary>
        /// Created when the field is initialised, so it already exists when TabContentInit adds
        /// tabs and when OnCurrentItemChanged reads them.
        /// </summary>
        SCADA.CommonCtrl.WpfControl.MyTabControl mytabcontrol = new SCADA.CommonCtrl.WpfControl.MyTabControl();
        SmartGrid notificationChildGrid;
        /// <summary>
        /// Bound to notificationChildGrid as its ItemsSource. It is cleared and refilled in place
        /// so the grid follows the changes.
        /// </summary>
        ObservableCollection<NotificationViewModel> _notificationList = new ObservableCollection<NotificationViewModel>();
        SmartGrid robotChildGrid;
        /// <summary>
        /// Bound to robotChildGrid as its ItemsSource and refilled in place by
        /// RefreshRobotChildGrid.
        /// </summary>
        ObservableCollection<InspectionRobotViewModel> _robotSource = new ObservableCollection<InspectionRobotViewModel>();
        ComboBox selectGridComboBox;


        /// <summary>
        /// Builds both child grids before the tabs so each tab gets a grid as its content, then
        /// puts the tab control into the form's Child area.
        /// </summary>
        public void TabContentInit()
        {
            NotificationSmartGridInit();
            RobotSmartGridInit();
            var tab1 = new CloseTabItem
            {
                CanClosed = false,
                Header = "通知列表"
            };
            var tab2 = new CloseTabItem
            {
                CanClosed = false,
                Header = "机器人列表"
            };
            tab1.Content = notificationChildGrid;
            tab2.Content = robotChildGrid;
            // The tab order set here (notifications at index 0, robots at index 1) is the order
            // OnCurrentItemChanged depends on when it renames the headers.
            mytabcontrol.Items.Add(tab1);
            mytabcontrol.Items.Add(tab2);
            this.Child = mytabcontrol;

        }

        #region 通知列表
        /// <summary>
        /// The grid is read-only. Relations change only through its Add and Delete buttons and the
        /// Detail button in each row.
        /// </summary>
        public void NotificationSmartGridInit()
        {
            notificationChildGrid = new SmartGrid();

            notificationChildGrid.CanMulEdit = false;
            notificationChildGrid.IsReadOnly = true;
            notificationChildGrid.ShowRowTips = false;


            notificationChildGrid.CanUserDeleteRows = false;
            var StPanel = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5, 0, 5, 0)
            };
            var AddBtn = new IconButton() { ButtonKind = ButtonKind.Add, Title = "添加" };
            AddBtn.Click += AddNotificationBtn_Click;
            StPanel.Children.Add(AddBtn);
            var DelBtn = new IconButton() { ButtonKind = ButtonKind.Delete };
            DelBtn.Click += DelNotificationBtn_Click;
            DelBtn.Margin = new Thickness(5, 0, 5, 0);
            StPanel.Children.Add(DelBtn);
            notificationChildGrid.HeaderExControl = StPanel;

            notificationChildGrid.Columns.Add(new DataGridTextColumn() { Header = "账户类型", Binding = new Binding("ResType") });
            notificationChildGrid.Columns.Add(new DataGridTextColumn() { Header = "名称", Binding = new Binding("ResName") });
            notificationChildGrid.Columns.Add(new DataGridTextColumn() { Header = "详情", Binding = new Binding("Detail"), MaxWidth = 400 });
            notificationChildGrid.Columns.Add(new DataGridTextColumn() { Header = "状态", Binding = new Binding("Status") });

            //操作
            DataGridTemplateColumn dgOperation = new DataGridTemplateColumn() { Header = "操作" };

            var detailBtn = new FrameworkElementFactory(typeof(IconButton));
            detailBtn.SetValue(IconButton.TitleProperty, "详情");
            detailBtn.SetValue(IconButton.ButtonStyleProperty, ControlStyle.Info);
            // A Binding with no path sets Tag to the row's own NotificationViewModel, which
            // DetailBtn_Click reads back from the sender.
            detailBtn.SetBinding(IconButton.TagProperty, new Binding());
            detailBtn.AddHandler(IconButton.ClickEvent, new RoutedEventHandler(DetailBtn_Click));
            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = detailBtn;
            dgOperation.CellTemplate = dataTemplate;

            // The template column goes last, after the four text columns.
            notificationChildGrid.Columns.Add(dgOperation);
            notificationChildGrid.ItemsSource = _notificationList;
        }

        /// <summary>
        /// Looks up the accounts behind the grid's current notification row and shows them in a
        /// child window titled with the clicked row's ResName.
        /// </summary>
        private void DetailBtn_Click(object sender, RoutedEventArgs e)
        {

            List<BaseAccount> details = new List<BaseAccount>();
            var notification = notificationChildGrid.CurrentItem as NotificationViewModel;
            if (notification != null)
            {
                // A group expands to all of its member accounts. Any other type gives a list with
                // the single account, or an empty list when the name is not found.
                if (notification.ResType == AccountType.Group)
                {
                    details = (machineServer.GetAccount(notification.ResName) as AccountGroupConfig).Accounts.Select(t => t as BaseAccount).ToList();
                }
                else
                {
                    if (machineServer.GetAccount(notification.ResName) != null)
                    {
                        details = new List<BaseAccount>() { machineServer.GetAccount(notification.ResName) };
                    }
                }
            }
            // An empty list means no account was found (or no row was current), so a message is
            // shown instead of the window.
            if (details.Count == 0)
            {
                System.Windows.MessageBox.Show("未找到账号信息");
                return;
            }
            // The title comes from the clicked button's Tag, while the lookup above used the
            // grid's current item.
            NotificationViewModel vm = (sender as Button).Tag as NotificationViewModel;
            this.ShowChildWindow(GetNotificationDetailGrid(details), true, false, vm.ResName + "详情");

        }

        /// <summary>
        /// Deletes the selected notification rows, or the current row when nothing is selected.
        /// Does nothing when there is neither.
        /// </summary>
        private void DelNotificationBtn_Click(object sender, RoutedEventArgs e)
        {
            List<NotificationViewModel> selectedItems = new List<NotificationViewModel>();
            if (notificationChildGrid.SelectedItems.Count == 0)
            {
                var item = notificationChildGrid.CurrentItem as NotificationViewModel;
                if (item != null)
                {
                    selectedItems.Add(item);
                }
            }
            else
            {
                foreach (var t_item in notificationChildGrid.SelectedItems)
                {
                    selectedItems.Add(t_item as NotificationViewModel);
                }
            }
            if (selectedItems.Count > 0)
            {
                inspectionServer.DelSVRInspectionRelation(selectedItems.Select(t => t.ID).ToList());
                // Every row in the list was built for the same task, so the first row's task
                // stands for all of them.
                inspectionServer.UpdateRelationInfo(selectedItems.First().InspectionTask);
                RefreshNotificationChildGrid();
            }


        }

        /// <summary>
        /// Opens the add dialog for the task in the main grid's current row. The callback passed to
        /// ShowChildWindow writes the changes back.
        /// </summary>
        private void AddNotificationBtn_Click(object sender, RoutedEventArgs e)
        {
            SVRInspectionTask inspectionTask;
            if (this.MainDataGrid.GetCurrentItem() is DataRowView row)
            {
                inspectionTask = row.RowToT<SVRInspectionTask>(true);
                this.ShowChildWindow(GetAddNotificationGrid(), "添加通知列表", () =>
                {
                    if (inspectionTask != null)
                    {
                        // Fetches the stored relations again when the callback runs, so the
                        // comparison uses the current database state rather than the displayed
                        // list.
                        var notificationList = inspectionServer.GetSVRInspectionRelation(inspectionTask).Data;
                        var addList = new List<SVRInspectionRelation>();
                        var delList = new List<string>();
                        foreach (var item in _selectNotificationSource)
                        {
                            // Matching is by ResName only. Example: "ops" checked with no stored
                            // relation is added under a new GUID, "ops" unchecked but stored has
                            // its ID deleted, and a checked and stored or unchecked and unstored
                            // "ops" is left alone.
                            var tarItem = notificationList.FirstOrDefault(t => t.ResName == item.ResName);
                            // IsNullOrEmpty on tarItem?.ID treats both "no match" and "match with
                            // an empty ID" as not yet stored.
                            if (item.IsChecked && string.IsNullOrEmpty(tarItem?.ID))
                            {
                                // ResType is the group or account type shown in the row.
                                var notification = new SVRInspectionRelation { ID = System.Guid.NewGuid().ToString("N"), InspectionID = inspectionTask.ID, ResType = item.ResType.ToString(), ResName = item.ResName };
                                addList.Add(notification);
                            }
                            else if (!item.IsChecked && tarItem != null)
                            {
                                delList.Add(tarItem.ID);
                            }
                        }
                        // Adds run before deletes, then UpdateRelationInfo runs for the task.
                        // Either list may be empty.
                        inspectionServer.AddSVRInspectionRelation(addList);

                        inspectionServer.DelSVRInspectionRelation(delList);

                        inspectionServer.UpdateRelationInfo(inspectionTask);
                        RefreshNotificationChildGrid();

                        // Returns true once changes are written, and false when no task was
                        // captured.
                        return true;
                    }
                    return false;

                });
                // Fills the checklist after ShowChildWindow is called. The dialog grid is bound to
                // the same collection, so it shows the items as they are added.
                AddNoitificationGridDataInit();
            }
            else
            {
                System.Windows.MessageBox.Show("请先选择巡检任务");
            }
        }
        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke. It does nothing if the
        /// main grid has no current row, and leaves the list empty if the service call fails.
        /// </summary>
        private void RefreshNotificationChildGrid(RobotConfigViewModel curRobot = null)
        {
            this.Dispatcher?.Invoke(() =>
            {
                if (MainDataGrid.CurrentItem is DataRowView row)
                {
                    // Clearing first means a failed call leaves an empty list rather than the rows
                    // of the previous task.
                    _notificationList.Clear();
                    var curInspection = row.RowToT<SVRInspectionTask>(true);
                    var NotificationList = new List<NotificationViewModel>();


                    var res = inspectionServer.GetSVRInspectionRelation(curInspection);
                    if (res.IsSucceed)
                    {
                        foreach (var item in res.Data)
                        {
                            var tarAccount = machineServer.GetAccount(item.ResName);
                            // A name MachineServer cannot resolve is still listed, typed as User,
                            // with the status text "未验证" and no detail.
                            if (tarAccount == null)
                            {
                                NotificationList.Add(new NotificationViewModel
                                {
                                    ID = item.ID,
                                    InspectionTask = curInspection,
                                    IsNewItem = false,
                                    ResType = AccountType.User,
                                    ResName = item.ResName,
                                    Status = "未验证"
                                });
                            }
                            else
                            {
                                var viewModel = new NotificationViewModel
                                {
                                    ID = item.ID,
                                    InspectionTask = curInspection,
                                    IsNewItem = false,
                                    ResName = item.ResName,
                                    ResType = tarAccount.AccountType
                                };
                                if (tarAccount.AccountType == AccountType.Group)
                                {
                                    // A group's detail is its member IDs joined by commas.
                                    viewModel.Detail = string.Join(",", ((AccountGroupConfig)tarAccount).AccountIDs);
                                }
                                else
                                {
                                    var tmp = tarAccount as AccountInfoConfig;
                                    // A user's detail joins the three IDs in a fixed order. For
                                    // example, WxID "a", a null DingDingID and FeiShuID "c" give
                                    // "a,,c", because string concatenation treats null as empty.
                                    viewModel.Detail = tmp.WxID + "," + tmp.DingDingID + "," + tmp.FeiShuID;
                                }
                                NotificationList.Add(viewModel);
                            }


                        }
                        // Groups rows by ResType in the enum's order. OrderBy is stable, so rows
                        // with the same type keep the order the service returned.
                        NotificationList.OrderBy(t => t.ResType).ForEach(t =>
                        {
                            _notificationList.Add(t);
                        });
                    }

                }
            });
        }

        /// <summary>
        /// The checklist behind the add-notification dialog. It is rebuilt by
        /// AddNoitificationGridDataInit each time the dialog opens.
        /// </summary>
        ObservableCollection<NotificationViewModel> _selectNotificationSource = new ObservableCollection<NotificationViewModel>();
        private AccountType SelectedNotificationType { get; set; }
        /// <summary>
        /// Builds the dialog contents: a checkbox column whose header checks or unchecks every row,
        /// followed by name, type and detail columns over _selectNotificationSource.
        /// </summary>
        private object GetAddNotificationGrid()
        {
            StackPanel stPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(5, 0, 5, 0) };

            var stPanel2 = new StackPanel();
            stPanel2.Orientation = Orientation.Horizontal;
            stPanel2.Margin = new Thickness(5, 0, 5, 0);
            stPanel.Children.Add(stPanel2);

            var selectGrid = new SmartGrid();
            selectGrid.CanMulEdit = false;
            selectGrid.IsReadOnly = true;
            selectGrid.CanUserDeleteRows = false;


            //全选     
            DataTemplate headdertemplate = new DataTemplate();
            FrameworkElementFactory heaaderElement = new FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            heaaderElement.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            heaaderElement.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            heaaderElement.SetValue(CheckBox.ToolTipProperty, "全选/取消全选");
            heaaderElement.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(HeaderCheckBox_Checked));
            heaaderElement.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(HeaderCheckBox_Unchecked));
            headdertemplate.VisualTree = heaaderElement;
            DataGridTemplateColumn headerColumn = new DataGridTemplateColumn();
            headerColumn.HeaderTemplate = headdertemplate;
            DataTemplate datatemplate = new DataTemplate();
            FrameworkElementFactory dateElement = new FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            Binding bind_mulCon_cmdParams = new Binding("IsChecked");
            bind_mulCon_cmdParams.Mode = BindingMode.TwoWay;
            // Each click writes straight back to the item's IsChecked, which the dialog callback
            // reads.
            bind_mulCon_cmdParams.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            dateElement.SetValue(CheckBox.IsCheckedProperty, bind_mulCon_cmdParams);
            dateElement.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            dateElement.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            datatemplate.VisualTree = dateElement;
            headerColumn.CellTemplate = datatemplate;
            selectGrid.Columns.Add(headerColumn);

            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "名称", Binding = new Binding("ResName") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "类型", Binding = new Binding("ResType") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "详情", Binding = new Binding("Detail") });
            selectGrid.ItemsSource = _selectNotificationSource;
            stPanel.Children.Add(selectGrid);

            return stPanel;
        }
        /// <summary>
        /// Changes only the checklist. Stored relations change only when the dialog callback runs.
        /// </summary>
        private void HeaderCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _selectNotificationSource.ForEach(t =>
            {
                t.IsChecked = false;
            });
        }

        private void HeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _selectNotificationSource.ForEach(t =>
            {
                t.IsChecked = true;
            });
        }
        /// <summary>
        /// Lists every group and user account from MachineServer and skips accounts of any other
        /// type. It then pre-checks those already linked to the task.
        /// </summary>
        private void AddNoitificationGridDataInit()
        {
            _selectNotificationSource.Clear();
            foreach (BaseAccount account in machineServer.GetAllAccounts())
            {
                if (account is AccountGroupConfig tmp1)
                {
                    _selectNotificationSource.Add(new NotificationViewModel
                    {
                        ResType = AccountType.Group,
                        IsNewItem = false,
                        ResName = tmp1.Name,
                        Detail = string.Join(",", tmp1.AccountIDs),
                        IsModified = false
                    });
                }
                else if (account is AccountInfoConfig tmp2)
                {
                    _selectNotificationSource.Add(new NotificationViewModel
                    {
                        ResType = AccountType.User,
                        IsNewItem = false,
                        ResName = tmp2.Name,
                        Detail = tmp2.WxID + "," + tmp2.DingDingID + "," + tmp2.FeiShuID,
                        IsModified = false
                    });
                }
            }
            foreach (var item in _selectNotificationSource)
            {
                // Pre-checks by name against the displayed notification list, so the marks match
                // the last refresh of that list.
                if (_notificationList.Any(t => t.ResName == item.ResName))
                {
                    item.IsChecked = true;
                    // Resets IsModified after the check so the pre-check itself is not counted as
                    // a user change.
                    item.IsModified = false;
                }

            }

        }






        /// <summary>
        /// Builds a read-only grid over the given accounts that shows each account's name and its
        /// three messaging IDs.
        /// </summary>
        private object GetNotificationDetailGrid(List<BaseAccount> details)
        {
            return new SmartGrid()
            {
                CanMulEdit = false,
                IsReadOnly = true,
                CanUserDeleteRows = false,
                Columns =
                {
                    new DataGridTextColumn() { Header = "账号名称", Binding = new Binding("Name") },
                    new DataGridTextColumn() { Header = "微信ID", Binding = new Binding("WxID") },
                    new DataGridTextColumn() { Header = "钉钉ID", Binding = new Binding("DingDingID") },
                    new DataGridTextColumn() { Header = "飞书ID", Binding = new Binding("FeiShuID") }
                },
                ItemsSource = details
            };
        }

        #endregion

        #region 机器人显示
        /// <summary>
        /// Same layout as the notification grid, but without a detail button column. The enabled
        /// state is shown through the text property IsEnable_Str.
        /// </summary>
        public void RobotSmartGridInit()
        {
            robotChildGrid = new SmartGrid();

            robotChildGrid.CanMulEdit = false;
            robotChildGrid.IsReadOnly = true;
            robotChildGrid.ShowRowTips = false;


            robotChildGrid.CanUserDeleteRows = false;
            var StPanel = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5, 0, 5, 0)
            };
            var AddBtn = new IconButton() { ButtonKind = ButtonKind.Add, Title = "添加" };
            AddBtn.Click += AddRobotBtn_Click;
            StPanel.Children.Add(AddBtn);
            var DelBtn = new IconButton() { ButtonKind = ButtonKind.Delete };
            DelBtn.Click += DelRobotBtn_Click;
            DelBtn.Margin = new Thickness(5, 0, 5, 0);
            StPanel.Children.Add(DelBtn);
            robotChildGrid.HeaderExControl = StPanel;

            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "启用", Binding = new Binding("IsEnable_Str") });
            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "机器人名称", Binding = new Binding("RobotName") });
            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "机器人类型", Binding = new Binding("RobotType") });
            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "WebHook地址", Binding = new Binding("WebHookUrl") });
            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "备注", Binding = new Binding("Remark") });
            robotChildGrid.Columns.Add(new DataGridTextColumn() { Header = "状态", Binding = new Binding("Status") });
            robotChildGrid.ItemsSource = _robotSource;
        }

        /// <summary>
        /// Prefers the selected rows, falls back to the current row, and returns early when there
        /// is neither.
        /// </summary>
        private void DelRobotBtn_Click(object sender, RoutedEventArgs e)
        {
            List<InspectionRobotViewModel> selectedItems = new List<InspectionRobotViewModel>();
            if (robotChildGrid.SelectedItems.Count > 0)
            {
                foreach (var item in robotChildGrid.SelectedItems)
                {
                    selectedItems.Add(item as InspectionRobotViewModel);
                }

            }
            else if (robotChildGrid.CurrentItem != null)
            {
                var item = robotChildGrid.CurrentItem as InspectionRobotViewModel;
                selectedItems.Add(item);
            }
            else
            {
                return;
            }
            if (selectedItems.Count > 0)
            {
                // Deletes by relation ID, the ID each robot row copies from its stored relation.
                inspectionServer.DelSVRInspectionRelation(selectedItems.Select(t => t.ID).ToList());
                // Each robot row carries its task, set for both unresolved and resolved robots.
                inspectionServer.UpdateRelationInfo(selectedItems.First().InspectionTask);
                // Reloads from the service so deleted robots drop out of the list.
                RefreshRobotChildGrid();

            }

        }

        /// <summary>
        /// Unlike the notification dialog, the checklist is filled before ShowChildWindow is
        /// called.
        /// </summary>
        private void AddRobotBtn_Click(object sender, RoutedEventArgs e)
        {
            SVRInspectionTask inspectionTask;
            if (this.MainDataGrid.GetCurrentItem() is DataRowView row)
            {
                inspectionTask = row.RowToT<SVRInspectionTask>(true);
                SelectRobotSourceInit();
                this.ShowChildWindow(GetAddRobotGrid(), "添加机器人列表", () =>
                {
                    if (inspectionTask != null)
                    {
                        // Stored robot relations keep the robot's name in ResName, which is why
                        // they are matched against RobotName.
                        var robotList = inspectionServer.GetSVRInspectionRobot(inspectionTask).Data;
                        var addList = new List<SVRInspectionRelation>();
                        var delList = new List<string>();
                        foreach (var item in _selectrobotSource)
                        {
                            var tarItem = robotList.FirstOrDefault(t => t.ResName == item.RobotName);
                            if (item.IsChecked && string.IsNullOrEmpty(tarItem?.ID))
                            {
                                // Robot relations are stored with the fixed ResType text "机器人"
                                // rather than an AccountType value.
                                var notification = new SVRInspectionRelation { ID = System.Guid.NewGuid().ToString("N"), InspectionID = inspectionTask.ID, ResType = "机器人", ResName = item.RobotName };
                                addList.Add(notification);
                            }
                            else if (!item.IsChecked && tarItem != null)
                            {
                                delList.Add(tarItem.ID);
                            }
                        }


                        inspectionServer.AddSVRInspectionRelation(addList);

                        inspectionServer.DelSVRInspectionRelation(delList);

                        // Runs after the adds and deletes so the task's relation info reflects
                        // both.
                        inspectionServer.UpdateRelationInfo(inspectionTask);
                        RefreshRobotChildGrid();

                        return true;
                    }
                    return false;
                });
            }
            else
            {
                System.Windows.MessageBox.Show("请先选择巡检任务");
            }
        }

        private object GetAddRobotGrid()
        {
            StackPanel stPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(5, 0, 5, 0) };
            var selectGrid = new SmartGrid();
            selectGrid.CanMulEdit = false;
            selectGrid.IsReadOnly = true;
            selectGrid.CanUserDeleteRows = false;


            //全选     
            DataTemplate headdertemplate = new DataTemplate();
            FrameworkElementFactory heaaderElement = new FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            heaaderElement.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            heaaderElement.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            heaaderElement.SetValue(CheckBox.ToolTipProperty, "全选/取消全选");
            heaaderElement.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(RobotHeaderCheckBox_Checked));
            heaaderElement.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(RobotHeaderCheckBox_Unchecked));
            headdertemplate.VisualTree = heaaderElement;
            DataGridTemplateColumn headerColumn = new DataGridTemplateColumn();
            headerColumn.HeaderTemplate = headdertemplate;
            DataTemplate datatemplate = new DataTemplate();
            FrameworkElementFactory dateElement = new FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            Binding bind_mulCon_cmdParams = new Binding("IsChecked");
            bind_mulCon_cmdParams.Mode = BindingMode.TwoWay;
            bind_mulCon_cmdParams.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            dateElement.SetValue(CheckBox.IsCheckedProperty, bind_mulCon_cmdParams);
            dateElement.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            dateElement.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            datatemplate.VisualTree = dateElement;
            headerColumn.CellTemplate = datatemplate;
            selectGrid.Columns.Add(headerColumn);

            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "启用", Binding = new Binding("IsEnable_Str") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "机器人名称", Binding = new Binding("RobotName") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "机器人类型", Binding = new Binding("RobotType") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "WebHook地址", Binding = new Binding("WebHookUrl") });
            selectGrid.Columns.Add(new DataGridTextColumn() { Header = "备注", Binding = new Binding("Remark") });
            selectGrid.ItemsSource = _selectrobotSource;
            stPanel.Children.Add(selectGrid);
            return stPanel;
        }

        private void RobotHeaderCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _selectrobotSource.ForEach(t =>
            {
                t.IsChecked = false;
            });
        }

        private void RobotHeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _selectrobotSource.ForEach(t =>
            {
                t.IsChecked = true;
            });
        }

        /// <summary>
        /// Rebuilds the robot list for the current task. Each stored relation is resolved through
        /// the MachineServer instance from GetInstance, not through the machineServer field.
        /// </summary>
        private void RefreshRobotChildGrid(RobotConfigViewModel curRobot = null)
        {
            this.Dispatcher?.Invoke(() =>
            {
                if (MainDataGrid.CurrentItem is DataRowView row)
                {
                    var current = row.RowToT<SVRInspectionTask>(true);
                    _robotSource.Clear();
                    var res = inspectionServer.GetSVRInspectionRobot(current);
                    if (res.IsSucceed)
                    {
                        MachineServer msgRobotConfig;
                        msgRobotConfig = MachineServer.GetInstance();
                        foreach (var item in res.Data)
                        {
                            var tmp = InspectionRobotViewModel.Create(msgRobotConfig.GetMsgRobot(item.ResName));
                            // When Create returns null, the row keeps only the relation ID, the
                            // task, the name and the status text "未验证".
                            if (tmp == null)
                            {
                                _robotSource.Add(new InspectionRobotViewModel
                                {
                                    ID = item.ID,
                                    InspectionTask = current,
                                    RobotName = item.ResName,
                                    Status = "未验证"
                                });
                            }
                            else
                            {
                                // The relation ID and task are copied onto the created view model
                                // so that delete and UpdateRelationInfo can use them.
                                tmp.ID = item.ID;
                                tmp.InspectionTask = current;
                                _robotSource.Add(tmp);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The checklist behind the add-robot dialog. It is built from the configured robots each
        /// time the dialog opens.
        /// </summary>
        ObservableCollection<InspectionRobotViewModel> _selectrobotSource = new ObservableCollection<InspectionRobotViewModel>();
        /// <summary>
        /// 加载机器人信息
        /// </summary>
        private void SelectRobotSourceInit()
        {
            //加载机器人信息
            _selectrobotSource.Clear();
            // Copies Config.Robots with ToList before iterating, so the loop works on a snapshot
            // of the configured robots.
            machineServer.Config.Robots.ToList().ForEach(t =>
            {
                _selectrobotSource.Add(InspectionRobotViewModel.Create(t));
            });
            //初始为选中状态
            _selectrobotSource.ForEach(t =>
            {
                // Marks a robot as checked when a row with the same RobotName is in the displayed
                // robot list. This scans the whole list for each robot.
                _robotSource.ToList().ForEach(r =>
                {
                    if (t.RobotName == r.RobotName)
                    {
                        t.IsChecked = true;
                    }
                });
                // IsModified is reset on every item, checked or not, so a freshly opened dialog
                // starts with no pending changes.
                t.IsModified = false;
            });
        }


        #endregion
        #endregion
    }
}
