/*
 * Provides an editing grid for a device configuration's database resources, bound to the same
 * collection the DeviceCfgViewModel holds, so every add, remove or import here changes that view
 * model directly. The grid's delete handling, the add, copy and edit dialogs, and the spreadsheet
 * import all work on `_dataBaseresources`. Edits made in dialogs reach the rows only through their
 * callbacks. Import reads the file on a thread-pool thread and applies the rows on the UI thread
 * through Dispatcher.Invoke.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// 数据库资源
    /// </summary>
    public partial class UctDataBaseResourceDataGrid : BaseEditGrid
    {
        /// <summary>
        /// Same instance as `deviceCfgViewModel.DataBaseResources`, not a copy, once the main
        /// constructor has run.
        /// </summary>
        ObservableCollection<DatabaseResourceViewModel> _dataBaseresources;
        Dictionary<string, RegInfo> regDic = new Dictionary<string, RegInfo>();

        public UctDataBaseResourceDataGrid()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 数据库资源控件
        /// </summary>
        public UctDataBaseResourceDataGrid(DeviceCfgViewModel deviceCfgViewModel, bool isReadOnly) : this()
        {
            HelpUrl = "34-数据库资源";
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                _dataBaseresources = deviceCfgViewModel.DataBaseResources;
                ItemsSource = _dataBaseresources;
                BeginRowDelete += UctDataBaseResourceDataGrid_BeginRowDelete;
                // The dialog edits a clone of the row's DataBaseConfig; only the callback writes
                // back, and only the seven fields listed, into the row's existing config object.
                Col_DataBase.OperateCommand = new DelegateCommand((task) =>
                {
                    var childModel = ((task as DatabaseResourceViewModel)).DataBaseConfig.Clone();
                    VisualHelper.GetParentObject<BaseUctFrm>(this).ShowChildWindow(new AutoView(childModel), true, true, "数据库配置", () =>
                    {
                        ((DatabaseResourceViewModel)task).DataBaseConfig.ResourceName = childModel.ResourceName;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.DBType = childModel.DBType;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.FilePath = childModel.FilePath;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.DatabaseServer = childModel.DatabaseServer;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.DataBaseName = childModel.DataBaseName;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.UserName = childModel.UserName;
                        ((DatabaseResourceViewModel)task).DataBaseConfig.Password = childModel.Password;
                    });
                }, (task) => true);
            }
            catch (Exception ex)
            {
                // A failure here is only traced, so the grid can be left without a source or an
                // edit command.
                Trace.TraceError(ex.ToString());
            }
        }

        private void UctDataBaseResourceDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid's own deletion is cancelled, and the rows are handled below instead.
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var mdl = e.DeletedItems[i] as DatabaseResourceViewModel;
                    if (mdl != null)
                    {
                        // Rows marked IsNewItem are removed outright. Other rows stay in the
                        // collection and are only flagged IsDeleted.
                        if (mdl.IsNewItem)
                        {
                            _dataBaseresources.Remove(mdl);
                        }
                        else
                        {
                            mdl.IsDeleted = true;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 创建新的列表项
        /// </summary>
        public override void CreateNew()
        {
            CreateAnnotation();
        }

        /// <summary>
        /// 复制新的列表项
        /// </summary>
        public override void Copy()
        {
            DatabaseResourceViewModel source = GetCurrentItem() as DatabaseResourceViewModel;
            // Nothing happens when there is no current item or it is not a
            // DatabaseResourceViewModel.
            if (source != null) CreateAnnotation(source);
        }

        /// <summary>
        /// With a source row, a copy is added at once. Without one, a dialog collects the settings
        /// first.
        /// </summary>
        private void CreateAnnotation(DatabaseResourceViewModel databseResource = null)
        {
            if (databseResource != null)
            {
                DatabaseResourceViewModel childModel =databseResource.JsonClone();
                // Computes the copy's name from the original name and the list of all current
                // names.
                childModel.ResourceName = StringHelper.Increase(childModel.ResourceName, _dataBaseresources.Select(t => t.ResourceName).ToList());
                // A fresh Id keeps the copy from sharing the source's identifier.
                childModel.Id = Guid.NewGuid().ToString();
                _dataBaseresources.Add(childModel);
                SelectedItem = childModel;
                return;
            }
            DatabaseResourceViewModel newDatabaseResource = new DatabaseResourceViewModel();

            var windowView = new AutoView(newDatabaseResource.DataBaseConfig)
            {
                Title = "添加数据库资源"
            };
            var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
            // If no BaseUctFrm ancestor is found, no dialog opens and nothing is added.
            if (parent != null)
                parent.ShowChildWindow(windowView, "添加数据库资源", () => {
                    Dispatcher.Invoke(() =>
                    {
                        newDatabaseResource.Id = Guid.NewGuid().ToString();
                        // The collection gets a JSON clone, so it does not hold the object the
                        // dialog edited. The callback returns true.
                        var addedResource = newDatabaseResource.JsonClone();
                        _dataBaseresources.Add(addedResource);
                        this.SelectedItem = addedResource;
                    });

            return true;
        });
        }

        /// <summary>
        /// Fire-and-forget wrapper for file drops. ImportData catches its own exceptions.
        /// </summary>
        public async  void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }

        public async override Task<bool> ImportData(string fileName)
        {
            // The spreadsheet is read off the UI thread, but the bound collection is changed only
            // inside Dispatcher.Invoke.
            return await Task.Run<bool>(() =>
            {
                try
                {
                    List<DatabaseResourceViewModel> dt = ExcelHelper.GetImportData<DatabaseResourceViewModel>(fileName, this.ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        // A null result leaves the rows untouched, yet the method still returns
                        // true.
                        if (dt != null)
                        {
                            //导入时先删除所有行
                            while (_dataBaseresources.Count > 0)
                            {
                                // Import replaces everything. Existing rows are removed outright
                                // rather than flagged IsDeleted.
                                _dataBaseresources.RemoveAt(0);
                            }

                            foreach (var tag in dt)
                            {
                                _dataBaseresources.Add(tag);
                            }
                        }
                    });

                    return true;
                }
                catch (Exception)
                {
                    // Any exception gives false with no message shown.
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
            // A non-empty message means the check failed. It is shown in a message box owned by
            // the enclosing window, or by the main window if there is none.
            string message = DeviceCfgViewModel.DataBaseResourcesCheck(_dataBaseresources);
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, message);
                return;
            }
            (Application.Current as IApp).ShowToast("当前页面无错误", ControlStyle.Info, 1000);
        }
        /// <summary>
        /// Clearing `_dataBaseresources` also empties the view model's DataBaseResources, because
        /// both refer to the same collection.
        /// </summary>
        public override void Dispose()
        {
            _dataBaseresources.Clear();
            regDic.Clear();
        }
    }
}
