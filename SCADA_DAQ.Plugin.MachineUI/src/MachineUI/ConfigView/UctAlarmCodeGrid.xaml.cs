/*
 * An editable grid over a device configuration's alarm codes. The constructor binds the grid to
 * the view model's AlarmCodes, resets each item's modified flag and subscribes to its property
 * changes. New and copied rows are appended to that collection and selected. Deletion is
 * intercepted so that unsaved rows are removed and loaded rows are only flagged. Importing from a
 * dragged or chosen spreadsheet replaces the whole collection on the UI thread, and the OK button
 * shows either the view model's check message or a success toast.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Collections.ObjectModel;
using SCADA.CommonCtrl.WpfHelper;
using System.Threading.Tasks;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using SCADA.CommonLib.Helper;
using SCADA.CommonCtrl;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// 报警码块
    /// </summary>
    public partial class UctAlarmCodeGrid : BaseEditGrid
    {
        /// <summary>
        /// Taken from DeviceCfgViewModel.AlarmCodes in the constructor; every add, remove and clear
        /// below goes through this reference.
        /// </summary>
        private readonly ObservableCollection<AlarmCodeModel> alarmCodes;

        public UctAlarmCodeGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 报警码块
        /// </summary>
        /// <param name="deviceCfgViewModel"></param>
        /// <param name="isReadOnly"></param>
        public UctAlarmCodeGrid(DeviceCfgViewModel deviceCfgViewModel, bool isReadOnly) : this()
        {
            HelpUrl = "";
            // Any exception during binding is only traced, so the grid can be left partly set up.
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                this.alarmCodes = DeviceCfgViewModel.AlarmCodes;
                this.ItemsSource = DeviceCfgViewModel.AlarmCodes;
                FileDragDropHander = FileDrapImport;
                this.BeginRowDelete += UctAnnotationDataGrid_BeginRowDelete;
                this.IsReadOnly = isReadOnly;
                // Loaded items start unmodified, so only edits made after opening set IsModified.
                foreach (var item in alarmCodes)
                {
                    item.IsModified = false;
                    item.PropertyChanged += Item_PropertyChanged;
                }
                this.ExportSheetName = "报警码";
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void UctAnnotationDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // Cancelling stops the base grid from removing rows itself; this handler decides for
            // each item instead.
            e.Cancel = true;
            // Walks DeletedItems from last to first. For example, deleting one new row and one
            // loaded row removes the new row from the collection and keeps the loaded row with
            // IsDeleted true.
            if (e.DeletedItems != null)
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    if (e.DeletedItems[i] is AlarmCodeModel item1)
                    {
                        if (item1.IsNewItem)
                        {
                            alarmCodes.Remove(item1);
                        }
                        else
                        {
                            item1.IsDeleted = true;
                        }
                        item1.PropertyChanged -= Item_PropertyChanged;
                    }
                }
        }
        /// <summary>
        /// 新建
        /// </summary>
        public override void CreateNew()
        {
            CreateDicItem();
        }
        /// <summary>
        /// 复制
        /// </summary>
        public override void Copy()
        {
            if (this.GetCurrentItem() is AlarmCodeModel item)
            {
                CreateDicItem(item);
            }
        }
        private void CreateDicItem(AlarmCodeModel dicItem = null)
        {
            AlarmCodeModel newDicItem;
            if (dicItem != null)
            {
                // The JSON round trip gives a separate copy; Parent is then set from the source so
                // the copy has the same parent.
                newDicItem = JsonHelper.JsonClone(dicItem);
                newDicItem.Parent = dicItem.Parent;
            }
            else
            {
                newDicItem = new AlarmCodeModel();
            }
            alarmCodes.Add(newDicItem);

            newDicItem.PropertyChanged += Item_PropertyChanged;
            // Selecting the new row brings it into view as the current item.
            this.SelectedItem = newDicItem;
        }

        /// <summary>
        /// 鼠标文件拖动进入
        /// </summary>
        /// <param name="fileName"></param>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }
        public override async Task<bool> ImportData(string fileName)
        {
            // The spreadsheet is read on a worker thread, and changes to the bound collection are
            // sent to the UI thread through Dispatcher.Invoke.
            return await Task.Run(() =>
            {
                try
                {
                    List<AlarmCodeModel> dt = ExcelHelper.GetImportData<AlarmCodeModel>(fileName, this.ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        // A null result leaves the current codes untouched, but the method still
                        // returns true.
                        if (dt != null)
                        {
                            // Empties the collection one item at a time, then appends the imported
                            // rows in file order. Imported rows get no PropertyChanged
                            // subscription.
                            while (alarmCodes.Count > 0)
                            {
                                alarmCodes.RemoveAt(0);
                            }
                            foreach (var item in dt)
                            {
                                alarmCodes.Add(item);
                            }
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    // Any failure while reading returns false, and the collection is not changed.
                    return false;
                }
            });
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // A non-empty message means the check failed. It is shown over the owning window, or
            // over the main window if there is none.
            string message = DeviceCfgViewModel.AlarmCodeCheck(alarmCodes);
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, message);
                return;
            }
            (Application.Current as IApp).ShowToast("当前页面无错误", toastType: ControlStyle.Success);
        }

        public override void Dispose()
        {
            // Clearing empties the collection that this grid shares with the view model.
            alarmCodes.Clear();
        }
    }
}
