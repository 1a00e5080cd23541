/*
 * Edits the data-forwarding tasks of a DeviceCfgViewModel in a grid. The full list is
 * DataTransmitTasks, and the grid shows DisplayDataTransmitTasks, a filtered copy that
 * OnGroupFilterChange rebuilds whenever the selected groups change or rows are imported. Creating,
 * copying, importing from an Excel sheet, reordering and deleting all work on DataTransmitTasks,
 * and the display list is either patched alongside it or rebuilt through the filter. Source and
 * destination channel parameters are edited through two commands that open an AutoView on a JSON
 * clone and write the clone back only when the edit is confirmed. Most members rely on the
 * collections, column sources and bindings set by the parameterized constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MahApps.Metro.IconPacks;

using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;

using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.DataTransmit;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctDataTransmitDataGrid.xaml 的交互逻辑
    /// </summary>  
    public partial class UctDataTransmitDataGrid : BaseEditGrid
    {
        /// <summary>
        /// Holds the same collection instance as deviceConfig.DataTransmitItems, so adds, removes,
        /// moves and clears here change the device configuration itself.
        /// </summary>
        private ObservableCollection<DataTransmitItemConfigViewModel> DataTransmitTasks { get; set; }
        /// <summary>
        /// The grid's ItemsSource holds this instance, so it is cleared and refilled rather than
        /// replaced. It contains only the tasks of the selected groups and must be updated together
        /// with DataTransmitTasks.
        /// </summary>
        private ObservableCollection<DataTransmitItemConfigViewModel> DisplayDataTransmitTasks { get; set; } = new ObservableCollection<DataTransmitItemConfigViewModel>();

        /// <summary>
        /// Channel types available for forwarding, taken from DataTransmitTask.DataTransmitComms;
        /// CreateDevice matches their FullName against the channel strings chosen in the dialog.
        /// </summary>
        private List<Type> DistributeCommType { get; set; }
        /// <summary>
        /// Descriptions of those types. They supply the choices for the channel columns and are
        /// passed to each imported row's conversion.
        /// </summary>
        private List<ClassInfo> DistributeCommInfo { get; set; }

        public UctDataTransmitDataGrid()
        {
            InitializeComponent();
            HelpUrl = "37-端口转发";
            // Edits the source channel parameters of the row passed as the command parameter. The
            // dialog works on a clone, so cancelling leaves the row untouched, and the clone
            // replaces SrcComInfo only when the callback runs, through the parent's dispatcher.
            // The CanExecute half disables the command for rows that have no SrcComInfo.
            this.CommInfoEditCommand = new DelegateCommand(
             (object obj) =>
             {
                 var comInfo = obj as DataTransmitItemConfigViewModel;
                 if (comInfo != null)
                 {
                     var title = "正在修改【" + comInfo.TransmitTask + "】的源通道参数";
                     BaseTransmitComViewModel newComm = null;
                     // An out argument writes straight into newComm, so the callback sees the
                     // clone even when the modal path invokes it before CommEidt returns.
                     this.CommEidt(comInfo.SrcComInfo, title, out newComm, () =>
                     {
                         this.Parent.Dispatcher.Invoke(() =>
                         {
                             comInfo.SrcComInfo = newComm;
                         });
                         return true;
                     }
                     );
                 }
             }, (object obj) => (obj as DataTransmitItemConfigViewModel)?.SrcComInfo != null);

            // Same flow as the source command, applied to DstComInfo and the destination column.
            this.DstCommInfoEditCommand = new DelegateCommand(
           (object obj) =>
           {
               var comInfo = obj as DataTransmitItemConfigViewModel;
               if (comInfo != null)
               {
                   var title = "正在修改【" + comInfo.TransmitTask + "】的分发参数";
                   BaseTransmitComViewModel newComm = null;
                   this.CommEidt(comInfo.DstComInfo, title, out newComm, () =>
                   {
                       this.Parent.Dispatcher.Invoke(() =>
                       {
                           comInfo.DstComInfo = newComm;
                       });
                       return true;
                   }
                   );
               }
           }, (object obj) => (obj as DataTransmitItemConfigViewModel)?.DstComInfo != null);
        }
        /// <summary>
        /// Shows commInfo for editing and hands back a JSON clone through newCommInfo. The clone is
        /// made with commInfo's runtime type, so derived parameter classes keep their own fields.
        /// Inside a BaseUctFrm it opens as a child window and callBack decides the result;
        /// otherwise it opens a modal AutoView and callBack runs once the dialog is confirmed.
        /// </summary>
        void CommEidt(BaseTransmitComViewModel commInfo, string title, out BaseTransmitComViewModel newCommInfo, Func<bool> callBack)
        {
            newCommInfo = null;
            try
            {
                // If commInfo is null, GetType throws inside the try block, so no dialog opens and
                // newCommInfo stays null.
                newCommInfo = (BaseTransmitComViewModel)commInfo.JsonClone(commInfo.GetType());
                AutoView autoView = new AutoView(newCommInfo);
                BaseUctFrm parent = this.GetParentObject<BaseUctFrm>();
                if (parent != null)
                {
                    parent.ShowChildWindow(autoView, title, callBack);
                }
                else
                {
                    if (autoView.ShowDialog() == true)
                    {
                        callBack?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            { 
            
            }
        }

        /// <summary>
        /// The command is held in a dependency property and handed to Col_DstCommInfo in the
        /// parameterized constructor.
        /// </summary>
        public System.Windows.Input.ICommand DstCommInfoEditCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(DstCommInfoEditCommanddProperty); }
            set { SetValue(DstCommInfoEditCommanddProperty, value); }
        }

        /// <summary>
        /// The name registered here, "DstCommInfoEditCommand", is the one XAML bindings resolve;
        /// the field name itself plays no part in binding.
        /// </summary>
        public static readonly DependencyProperty DstCommInfoEditCommanddProperty =
            DependencyProperty.Register("DstCommInfoEditCommand", typeof(System.Windows.Input.ICommand), typeof(UctDataTransmitDataGrid), new PropertyMetadata(null));


        /// <summary>
        /// The order matters: DataTransmitTasks must be assigned before the group filter runs,
        /// because OnGroupFilterChange reads it.
        /// </summary>
        public UctDataTransmitDataGrid(DeviceCfgViewModel deviceConfig, bool isReadOnly) : this()
        {
            try
            {
                DeviceCfgViewModel = deviceConfig;
                DataTransmitTasks = deviceConfig.DataTransmitItems;

                var parent = this.GetParentObject<BaseUctFrm>();

                // The lookup keys give each distinct GroupName once, and a null GroupName forms a
                // group of its own.
                var groups = DataTransmitTasks.ToLookup(t => t.GroupName).Select(t => t.Key);
                this.InitGroupFilter(groups);
                // Fills DisplayDataTransmitTasks for the first time; until this runs the grid has
                // no rows.
                this.OnGroupFilterChange(SelectedGroups);
                //绑定复制的响应函数  
                var deviceCopyCmdBind = new CommandBinding(ApplicationCommands.Copy);
                deviceCopyCmdBind.CanExecute += DeviceCopyCmd_CanExecute;


                // Grid deletions go through this handler, which handles removal itself and cancels
                // the grid's own removal.
                this.BeginRowDelete += UctDeviceItemDataGrid_BeginRowDelete;

                this.CommandBindings.Add(deviceCopyCmdBind);

                //绑定粘贴的响应函数  
                var deviceCopyCmdBindPaste = new CommandBinding(ApplicationCommands.Paste);
                deviceCopyCmdBindPaste.CanExecute += DevicePasteCmd_CanExecute;
                deviceCopyCmdBindPaste.Executed += DevicePasteCmd_Executed;
                this.CommandBindings.Add(deviceCopyCmdBindPaste);
                this.IsReadOnly = isReadOnly;
                this.Col_CommInfo.OperateCommand = this.CommInfoEditCommand;
                // The extended edit button is turned off in read-only mode, while the column
                // itself stays editable.
                this.Col_CommInfo.CanExtendEdit = isReadOnly ? false : true;
                this.Col_CommInfo.IsReadOnly = false;
                this.Col_CommInfo.CanClear = false;

                this.Col_DstCommInfo.OperateCommand = this.DstCommInfoEditCommand;
                this.Col_DstCommInfo.CanExtendEdit = isReadOnly ? false : true;
                this.Col_DstCommInfo.IsReadOnly = false;
                this.Col_DstCommInfo.CanClear = false;
                this.ExportSheetName = "数据转发";


                this.FileDragDrop += UctDeviceItemDataGrid_FileDragDrop;
                // The grid binds to the filtered copy, not to the configuration collection.
                this.ItemsSource = (IEnumerable)DisplayDataTransmitTasks;



                DistributeCommType = DataTransmitTask.DataTransmitComms;
                DistributeCommInfo = DeviceHelper.GetTypeDesc(DistributeCommType).ToList();

                // Each column gets its own list built from the same descriptions.
                this.Col_CommWay.ItemsSource = DistributeCommInfo.ToList();
                this.Col_DstCommWay.ItemsSource = DistributeCommInfo.ToList();
                // The transmit-mode choices are the display names of the TransmitModel enum.
                this.Col_TransmitModel.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(TransmitModel));
            }
            catch (Exception ex)
            {
                // Any failure during setup is only traced, so the control can come up with part of
                // its setup missing.
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the display list from the full list. For example, with tasks in groups A and B
        /// and {A} selected, only the A rows are shown; a null or empty selection shows every task.
        /// </summary>
        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            List<DataTransmitItemConfigViewModel> temp = new List<DataTransmitItemConfigViewModel>();
            if (selectedGroups?.Count() > 0)
            {
                temp = DataTransmitTasks.Where(t => selectedGroups.Any(p => p == t.GroupName)).ToList();
            }
            else
            {
                temp = DataTransmitTasks.ToList();
            }

            this.DisplayDataTransmitTasks.Clear();
            foreach (var item in temp)
            {
                this.DisplayDataTransmitTasks.Add(item);
            }
        }

        /// <summary>
        /// Walks the deleted rows from the last one back. A row added in this session is removed
        /// from both collections. A saved row is only flagged IsDeleted and stays in the lists, so
        /// the deletion can be applied when the configuration is saved.
        /// </summary>
        private void UctDeviceItemDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {

            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var configViewModel = e.DeletedItems[i] as DataTransmitItemConfigViewModel;
                    if (configViewModel != null)
                    {
                        if (configViewModel.IsNewItem)
                        {
                            this.DataTransmitTasks.Remove(configViewModel);
                            this.DisplayDataTransmitTasks.Remove(configViewModel);

                        }
                        else
                        {
                            configViewModel.IsDeleted = true;
                        }
                    }
                }
            }

            // Cancelling stops the grid from removing rows itself, because the handler above has
            // already dealt with them.
            e.Cancel = true;
        }


        /// <summary>
        /// Shows the hosting form's busy animation while the dropped file is imported. The finally
        /// block hides it even when the import fails, and since the method is async void, errors
        /// are traced here rather than thrown.
        /// </summary>
        private async void UctDeviceItemDataGrid_FileDragDrop(object sender, FileDragEventArgs e)
        {
            var parent = this.GetParentObject<BaseUctFrm>();
            parent?.AnimationConfig?.Show();
            try
            {
                await ImportData(e.FileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                parent?.AnimationConfig?.Hide();
            }
        }

        /// <summary>
        /// Stamps LastEditTime only when the row's data context is a modified
        /// DeviceConfigViewModel; any other row passes through unchanged.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            var configModel = e.Row.DataContext as DeviceConfigViewModel;
            if (configModel != null)
            {
                if (configModel.IsModified)
                {
                    (e.Row.DataContext as DeviceConfigViewModel).LastEditTime = DateTime.Now;
                }
            }
        }

        public override void EndInit()
        {
            base.EndInit();
        }


        /// <summary>
        /// 处理"粘贴"的后置操作  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DevicePasteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {


        }
        /// <summary>
        /// 处理"粘贴"的执行能力  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DevicePasteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            // Paste is always reported as available.
            e.CanExecute = true;
        }


        /// <summary>
        /// 处理是否"复制"的执行能力  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceCopyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// A new row goes through CreateDevice without a source, which asks for its details in a
        /// dialog.
        /// </summary>
        public override void CreateNew() => CreateDevice();

        /// <summary>
        /// Copying duplicates the current row just below it without any dialog; nothing happens if
        /// no task row is current.
        /// </summary>
        public override void Copy()
        {
            var device = this.GetCurrentItem() as DataTransmitItemConfigViewModel;
            if (device != null)
            {
                CreateDevice(device);
            }
        }

        /// <summary>
        /// Runs on a worker thread. A file without a "数据转发" sheet counts as success and imports
        /// nothing.
        /// </summary>
        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                var sheet = ExcelHelper.GetSheet(fileName, "数据转发");
                if (sheet == null)
                {
                    return true;
                }
                var taskParam = ExcelHelper.GetImportData<DataTransmitImportModel>(sheet);
                // models is a deferred query, so each row is converted during the foreach inside
                // Dispatcher.Invoke, on the UI thread.
                var models = taskParam.Select(t => t.ToDataTransmitItemItem(DistributeCommInfo));
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var item in models)
                    {
                        DataTransmitTasks.Add(item);
                    }
                    // Re-running the filter makes imported rows visible when their group is
                    // selected.
                    this.OnGroupFilterChange(SelectedGroups);
                });
                return true;
            });
        }

        /// <summary>
        /// Builds a new task, either blank or copied from copySource. It starts with the name
        /// "数据转发1". If tasks exist, StringHelper.Increase derives the name from the last task's
        /// name, checked against all existing names; if that throws, the exception is shown and the
        /// last task's name is kept.
        /// </summary>
        private void CreateDevice(DataTransmitItemConfigViewModel copySource = null)
        {
            DataTransmitItemConfigViewModel currentItem;
            DataTransmitItemConfigViewModel transmitItem = new DataTransmitItemConfigViewModel() { TransmitTask = "数据转发1" };
            if (DataTransmitTasks.Count > 0)
            {
                currentItem = DataTransmitTasks.LastOrDefault();
                var devName = currentItem.TransmitTask;
                try
                {
                    devName = StringHelper.Increase(currentItem.TransmitTask, DataTransmitTasks.Select(t => t.TransmitTask), 1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, $"{ex}");
                }
                transmitItem.TransmitTask = devName;
            }
            // Without a source, the dialog shows only the listed properties, and the row is added
            // to both lists only when onConfirm runs.
            if (copySource == null)
            {
                currentItem = DataTransmitTasks.LastOrDefault();
                var autoView = new AutoView(transmitItem, "TransmitTask", "SrcChannel", "SrcComInfoStr", "DstChannel", "DstComInfoStr");
                transmitItem.SrcCommWays = DistributeCommInfo.ToList();
                transmitItem.DstCommWays = DistributeCommInfo.ToList();
                autoView.Title = "添加转发";
                Func<bool> onConfirm = () =>
                {
                    var srcComType = DistributeCommType.FirstOrDefault(t => t.FullName == transmitItem.SrcChannel);
                    var dstComType = DistributeCommType.FirstOrDefault(t => t.FullName == transmitItem.DstChannel);
                    this.Dispatcher.Invoke(() =>
                    {
                        if (copySource != null)
                        {
                            var index = DataTransmitTasks.IndexOf(copySource);
                            this.DataTransmitTasks.Insert(index + 1, transmitItem);
                            var index2 = DisplayDataTransmitTasks.IndexOf(copySource);
                            this.DisplayDataTransmitTasks.Insert(index2 + 1, transmitItem);
                        }
                        else
                        {
                            DataTransmitTasks.Add(transmitItem);
                            this.DisplayDataTransmitTasks.Add(transmitItem);
                        }
                    });
                    return true;
                };
                // Inside a BaseUctFrm the dialog opens as a child window that receives onConfirm.
                // Otherwise it is modal, and onConfirm runs only if ShowDialog returns true.
                var parentFrm = this.GetParentObject<BaseUctFrm>();
                if (parentFrm != null)
                {
                    parentFrm.ShowChildWindow(autoView, "添加转发", onConfirm);
                }
                else if (autoView.ShowDialog() == true)
                {
                    onConfirm();
                }
            }
            else
            {
                // The copy takes the enable flag, channel types and serialized parameter strings
                // of the source, so its parameters are rebuilt from those strings rather than
                // shared with the source.
                currentItem = copySource;
                transmitItem.IsEnable = currentItem.IsEnable;
                transmitItem.SrcCommWays = currentItem.SrcCommWays.ToList();
                transmitItem.DstCommWays = currentItem.DstCommWays.ToList();
                transmitItem.SrcChannel = currentItem.SrcChannel;
                transmitItem.DstChannel = currentItem.DstChannel;
                transmitItem.SrcComInfoStr = currentItem.SrcComInfoStr;
                transmitItem.DstComInfoStr = currentItem.DstComInfoStr;
                transmitItem.TransmitTask = StringHelper.Increase(currentItem.TransmitTask, DataTransmitTasks.Select(t => t.TransmitTask), 1);
                // When a channel is a TCP server and its parameters read back as
                // TcpServerTransmitComViewModel, LocalPort goes up by one (9000 becomes 9001),
                // giving the copy a different port from the source.
                if (transmitItem.DstChannel == "SCADA.Comm.TcpServer")
                {
                    var temp = transmitItem.DstComInfo as TcpServerTransmitComViewModel;
                    if (temp != null)
                    {
                        temp.LocalPort += 1;
                    }
                }

                if (transmitItem.SrcChannel == "SCADA.Comm.TcpServer")
                {
                    var temp = transmitItem.SrcComInfo as TcpServerTransmitComViewModel;
                    if (temp != null)
                    {
                        temp.LocalPort += 1;
                    }
                }
                // Inserts the copy right after the source in both lists. If the source is hidden
                // by the group filter, IndexOf returns -1 and the copy goes to the top of the
                // display list (-1 + 1 = 0).
                var index = DataTransmitTasks.IndexOf(copySource);
                this.DataTransmitTasks.Insert(index + 1, transmitItem);
                var index2 = DisplayDataTransmitTasks.IndexOf(copySource);
                this.DisplayDataTransmitTasks.Insert(index2 + 1, transmitItem);
                var rowIndex = this.DisplayDataTransmitTasks.IndexOf(transmitItem);
                // IsModified is cleared after the property assignments above, so the fresh copy
                // does not count as an edited row.
                transmitItem.IsModified = false;
                // Scrolls so the copy shows with up to five rows above it. A copy at row 12
                // scrolls to row 7; rows 0 to 4 scroll to the top.
                if (rowIndex < 5)
                {
                    this.ScrollTo(0);
                }
                else
                {
                    this.ScrollTo(rowIndex - 5);
                }
                this.SelectedItem = transmitItem;
            }
        }
        /// <summary>
        /// Imports the file picked with the button; failures are only traced.
        /// </summary>
        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            try
            {
                await ImportData(e.OpenFileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Sets IsEnable on every task, including tasks hidden by the group filter; the unselect
        /// button below clears it the same way.
        /// </summary>
        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var param in this.DataTransmitTasks)
            {
                param.IsEnable = true;
            }
        }

        private void Btn_UnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var param in this.DataTransmitTasks)
            {
                param.IsEnable = false;
            }
        }

        /// <summary>
        /// Rebuilds the group choices from the current tasks before the base save, so newly added
        /// or renamed groups can be picked.
        /// </summary>
        public override void OnSave()
        {
            var groups = DataTransmitTasks.ToLookup(t => t.GroupName).Select(t => t.Key);
            this.InitGroupFilter(groups);
            base.OnSave();
        }


        /// <summary>
        /// With selected rows, each one moves down a step, starting from the last entry of
        /// SelectedItems. A row moves only while its index plus one is below the grid's item count.
        /// With no selection, the current row moves unless it is last or not found, and that early
        /// return also skips base.MoveDown.
        /// </summary>
        public override void MoveDown()
        {
            if (DataTransmitTasks != null)
            {
                var itemSelect = this.GetCurrentItem() as DataTransmitItemConfigViewModel;

                if (itemSelect != null)
                {
                    int index = this.DataTransmitTasks.IndexOf(itemSelect);
                    if (base.SelectedItems.Count > 0)
                    {
                        for (int i = base.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            var item = base.SelectedItems[i] as DataTransmitItemConfigViewModel;
                            var oldIndex = this.DataTransmitTasks.IndexOf(item);
                            if (oldIndex + 1 < base.Items.Count)
                            {
                                this.DataTransmitTasks.Move(oldIndex, oldIndex + 1);
                            }
                        }
                    }
                    else
                    {
                        if (index + 1 >= base.Items.Count || index < 0)
                        {
                            return;
                        }
                        this.DataTransmitTasks.Move(index, index + 1);
                    }

                }
            }

            base.MoveDown();
        }

        /// <summary>
        /// If the current row is first or not found (index &lt;= 0), nothing moves and
        /// base.MoveDown is skipped. Otherwise each selected row moves up one step in SelectedItems
        /// order, and rows already at the top stay put.
        /// </summary>
        public override void MoveUp()
        {
            if (DataTransmitTasks != null)
            {
                var itemSelect = this.GetCurrentItem() as DataTransmitItemConfigViewModel;
                if (itemSelect != null)
                {
                    int index = this.DataTransmitTasks.IndexOf(itemSelect);
                    if (index <= 0)
                    {
                        return;
                    }
                    if (base.SelectedItems.Count > 0 && index > 0)
                    {
                        foreach (var v in base.SelectedItems)
                        {
                            // The index is taken from DataTransmitTasks, the collection the
                            // move is applied to.
                            var selectedIndex = this.DataTransmitTasks.IndexOf(v as DataTransmitItemConfigViewModel);
                            if (selectedIndex > 0)
                            {
                                this.DataTransmitTasks.Move(selectedIndex, selectedIndex - 1);
                            }
                        }
                    }
                    else
                    {
                        this.DataTransmitTasks.Move(index, index - 1);
                    }
                }
            }
            base.MoveUp();
        }

        /// <summary>
        /// Checks the whole task list through DeviceCfgViewModel.DataTransmitConfigCheck. A
        /// non-empty message is shown in a message box; otherwise a brief info toast confirms there
        /// are no errors.
        /// </summary>
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            var errMsg = this.DeviceCfgViewModel.DataTransmitConfigCheck(DataTransmitTasks);
            if (!string.IsNullOrEmpty(errMsg))
            {
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, errMsg);
            }
            else
            {
                ((SCADA.CommonLib.IApp)Application.Current).ShowToast("当前页面无错误", ControlStyle.Info, 1000);
            }
        }

        /// <summary>
        /// Unhooks the delete handler and clears both lists. Because DataTransmitTasks is the
        /// configuration's own collection, this also empties deviceConfig.DataTransmitItems.
        /// </summary>
        public override void Dispose()
        {
            this.BeginRowDelete -= UctDeviceItemDataGrid_BeginRowDelete;
            DataTransmitTasks.Clear();
            DisplayDataTransmitTasks.Clear();
        }
    }
}
