/*
 * Builds the MELLARIA management screen: a query form and an editable grid of MELLARIA_Info rows,
 * with buttons for import, add, delete, the web page and remote desktop. Add and delete go through
 * CommonHelper and then rerun Query, which first asks MellariaManagementServer to refresh the
 * stored info. After the first load, a background task repeats that refresh and patches the
 * matching grid rows in place on the UI thread. The header buttons act on the grid's current item,
 * converted to a MellariaInfoModel.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.MellariaManagement.Helper;
using SCADA_DAQ.Plugin.MellariaManagement.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.MellariaManagement.Uct
{
    /// <summary>
    /// Query and data grid screen for MELLARIA instances; the base class runs queries from
    /// MellariaInfoQueryModel and shows rows as MellariaInfoModel.
    /// </summary>
    [UctMenu("SMDC状态管理")]
    public class UctFrmMellariaInfoQuery : CommonQueryFrm<MellariaInfoQueryModel, MellariaInfoModel>
    {
        private MellariaManagementServer? mellariaManagementServer;

        public UctFrmMellariaInfoQuery()
        {
            this.propertyMap = new Dictionary<string, SmartGridHeaderMapping>();
            this.DAL = Env.DAL as BaseDB;

            // The mapping built from MellariaInfoModel replaces the empty dictionary above; its keys
            // are the DataTable column names that UpdateMainGrid writes into.
            this.propertyMap = SmartGridHeaderMapping.CreateMapping<MellariaInfoModel>();

            // The header buttons and the background refresh are created in the FirstLoaded
            // handler, not in the constructor.
            this.FirstLoaded += UctFrmMellariaInfoQuery_FirstLoaded;
            // May stay null when the host has not registered MellariaManagementServer; Query then
            // warns the user and UpdateMellariaStatus does nothing.
            mellariaManagementServer = (System.Windows.Application.Current as IApp).ServiceHost.GetService<MellariaManagementServer>();

            #region 将导入按钮配置在工具栏上
            // Both Excel formats are combined as flags; the click passes the chosen path to
            // ImportFile.
            ToolBarOpenFile ImportButton = new ToolBarOpenFile
            {
                ButtonKind = SCADA.CommonCtrl.ButtonKind.上传,
                Title = "导入",
                FileType = SCADA.CommonLib.FileType.Excel07 | SCADA.CommonLib.FileType.Excel,
                Margin = new Thickness(10, 0, 0, 0)
            };

            ToolBar.Items.Add(ImportButton);
            ImportButton.Click += ImportBtn_Click;
            #endregion
        }
        /// <summary>
        /// Each value's PropertyName is the path that UpdateMainGrid reads from a model for that
        /// entry's column.
        /// </summary>
        private Dictionary<string, SmartGridHeaderMapping> propertyMap;


        #region 导入
        private async void ImportBtn_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
        {
            await this.ImportFile(e.OpenFileName, MainDataGrid.ExportSheetName);
        }
        #endregion

        private void UctFrmMellariaInfoQuery_FirstLoaded(object? sender, EventArgs e)
        {
            // UpdateMellariaStatus runs as this background task, which is why it sends its grid
            // writes through Dispatcher.
            this.CreateBackGroundTask(UpdateMellariaStatus, 10000, 1000, false, "更新SMDC信息");
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            IconButton btnDelete = new IconButton
            {
                Margin = new Thickness(10, 0, 0, 0),
                ButtonKind = SCADA.CommonCtrl.ButtonKind.删除,
                Title = "删除"
            };
            btnDelete.Click += BtnDelete_Click;
            stackPanel.Children.Add(btnDelete);

            IconButton btnMellariaWeb = new IconButton
            {
                Margin = new Thickness(10, 0, 10, 0),
                ButtonKind = SCADA.CommonCtrl.ButtonKind.网页,
                Title = "SMDC网页端"
            };
            btnMellariaWeb.Click += BtnOpenBrowser_Click;
            stackPanel.Children.Add(btnMellariaWeb);

            IconButton btnRemote = new IconButton
            {
                Margin = new Thickness(0, 0, 10, 0),
                ButtonKind = SCADA.CommonCtrl.ButtonKind.穿透,
                Title = "远程桌面"
            };
            btnRemote.Click += BtnRemote_Click;
            stackPanel.Children.Add(btnRemote);


            // Rows can be edited, including several at once, but cannot be added from the grid, so
            // new entries come only through the OnAdd dialog.
            this.MainDataGrid.HeaderExControl = stackPanel;
            this.MainDataGrid.CanMulEdit = true;
            this.MainDataGrid.CanUserAddRows = false;
            this.MainDataGrid.IsReadOnly = false;
            this.MainDataGrid.FrozenColumnCount = 6;

        }

        public override Action<object?> OnAdd
        {
            get
            {
                return AddMellaria;
            }
        }

        /// <summary>
        /// Shows a dialog with the IP, Port, RemotePort, UserName and PassWord of a new model. On
        /// confirm, it inserts the model and reruns Query. A duplicate IP and Port, or a failed
        /// insert, throws from AddSmdeInfo; the catch only logs it, and no refresh follows.
        /// </summary>
        private void AddMellaria(object? obj)
        {
            MellariaInfoModel model = new MellariaInfoModel();
            ShowChildWindow(new AutoView(model, new List<string>() { nameof(model.IP), nameof(model.Port), nameof(model.RemotePort), nameof(model.UserName), nameof(model.PassWord) }, 1, Orientation.Horizontal, Orientation.Horizontal), true, true, "添加SMDC信息", new Action(() =>
            {
                try
                {
                    CommonHelper.AddSmdeInfo(model);
                    // Query is awaited synchronously through Dispatcher so it runs on the UI
                    // thread, where it may show a MessageBox.
                    Dispatcher.Invoke(() => Query().GetAwaiter().GetResult());
                }
                catch (Exception ex)
                {
                    this.Log.Error("SMDC信息添加失败：" + ex.Message);
                }
            }));
        }

        protected override Task Query()
        {
            // The server refreshes its stored MELLARIA info before the base query reads the table, so
            // the grid shows current data.
            if (mellariaManagementServer != null)
            {
                mellariaManagementServer.UpdateMellariaInfo();
            }
            else
            {
                // With the server missing, this warning appears on every query, and the base query
                // still reads the stored table.
                MessageBox.Show(Application.Current.MainWindow, "MDC管理服务没有加载,请添加MDC管理服务", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            return base.Query();
        }
        public override bool OnSave()
        {
            return base.OnSave();
        }

        /// <summary>
        /// Copies values from freshly read models into the rows of sourceDt that have the same ID,
        /// column by column through propertyMap. For ID 7 the row filter is "ID = 7", and the first
        /// match is used. Models with no matching row are skipped, so rows added to the database
        /// since the last Query appear only after the next one.
        /// </summary>
        private void UpdateMainGrid(DataTable sourceDt, List<MellariaInfoModel> data)
        {
            // 获取 T 类型的所有公共属性
            Type type = typeof(MellariaInfoModel);
            PropertyInfo[]? properties = type.GetProperties();

            // 遍历查询结果
            foreach (var item in data)
            {
                // 查找主 DataTable 中匹配的行
                DataRow? rowToUpdate = sourceDt.Select($"ID = {item.ID}").FirstOrDefault();

                // A row being edited is left as it is; committed edits are already written to the
                // table by the grid.
                if (rowToUpdate != null && !rowToUpdate.HasVersion(DataRowVersion.Proposed))
                {
                    // 更新主 DataTable 的行数据
                    foreach (var propKey in propertyMap)
                    {
                        // This writes to columns in place, so the grid keeps its rows and selection.
                        rowToUpdate[propKey.Key] = item.GetValueByPath(propKey.Value.PropertyName);
                    }

                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The current grid row is converted to a model; with no current row the model is null,
            // and a toast asks for a selection.
            MellariaInfoModel? model = DataTableHelper.RowToT<MellariaInfoModel>(MainDataGrid.GetCurrentItem() as DataRowView, true);
            if (model == null)
            {
                SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("请先选择smdc信息", 2000);
                return;
            }
            MessageBoxResult result = MessageBox.Show("确定要删除该SMDC信息吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // DelSmdeInfo catches its own errors into its returned result, so
                        // exceptions reaching the catch below come from the Query rerun.
                        CommonHelper.DelSmdeInfo(model);
                        this.Query().GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("删除SMDC信息失败：" + ex.Message, 2000);
                        this.Log.Error("删除SMDC信息失败：" + ex.Message);
                    }

                }

            }

        }

        private void BtnOpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            MellariaInfoModel? model = DataTableHelper.RowToT<MellariaInfoModel>(MainDataGrid.GetCurrentItem() as DataRowView, true);
            if (model != null)
            {
                if (model.RunStatus != "运行中")
                {
                    MessageBox.Show("SMDC网页端只能打开运行中的SMDC");
                    return;
                }
                string url = $"http://{model.IP}:7675/";
                OpenUrl(url);
            }


        }
        /// <summary>
        /// UseShellExecute lets the system's default handler open the URL; failures are only
        /// logged.
        /// </summary>
        public void OpenUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                this.Log.Error($"打开网页失败：{url}，{ex.Message}");
            }
        }


        private void BtnRemote_Click(object sender, RoutedEventArgs e)
        {
            MellariaInfoModel? model = DataTableHelper.RowToT<MellariaInfoModel>(MainDataGrid.GetCurrentItem() as DataRowView, true);
            if (model == null)
            {
                SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("请先选择smdc信息", 2000);
                return;
            }

            // A row counts as Windows when OSVersion contains "Windows" (case-sensitive) or is
            // null or empty, so rows with an unknown OS still try remote desktop; any other OS
            // gets a toast.
            if (model.OSVersion?.Contains("Windows") == true || String.IsNullOrEmpty(model.OSVersion))
            {
                try
                {
                    if (string.IsNullOrEmpty(model.IP) || string.IsNullOrEmpty(model.UserName))
                    {
                        SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("远程控制信息不完整，请检查IP、用户名是否填写", 2000);
                        return;
                    }
                    // RemotePort and PassWord are passed as stored; only IP and UserName are
                    // checked for emptiness above.
                    SCADA.CommonLib.Helper.MstscHelper.StartMstsc(model.IP, model.RemotePort, model.UserName, model.PassWord);

                }
                catch (Exception ex)
                {
                    SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("远程控制失败：" + ex.Message, 2000);
                    this.Log.Error("远程控制失败：" + ex.Message);
                }

            }
            else
            {
                SCADA.CommonCtrl.WpfHelper.ToastHelper.Error("暂时只支持远程windows系统", 2000);
                return;
            }
        }

        /// <summary>
        /// Without the server it returns at once, so the background refresh leaves the grid
        /// unchanged. Otherwise it refreshes the stored info, reads the rows through DAL.GetData
        /// and then patches the grid on the UI thread.
        /// </summary>
        private void UpdateMellariaStatus()
        {
            if (mellariaManagementServer == null)
            {
                return;
            }
            mellariaManagementServer?.UpdateMellariaInfo();

            var data = this.DAL.GetData<MellariaInfoModel>(null);

            this.Dispatcher.Invoke(new Action(() =>
            {
                var sourceDt = this.MainDataGrid.DataSource;

                // With no DataSource there are no rows to patch, and the data read above is
                // dropped.
                if (sourceDt != null)
                {
                    UpdateMainGrid(sourceDt, data);
                }
            }));
        }

    }
}
