/*
 * Lists service modules from the Sys_Service table, lets the user add and edit them, and restarts
 * the service host. Service classes come from plugin types implementing IService. Selecting a
 * service fills the method grid from RpcService, with descriptions from XmlCommentHelper, and
 * attaches the log panel to that service's log source. Query must run before a selection is
 * handled, because it creates the XmlCommentHelper that the selection handler reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Loggerhelper;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;

namespace SCADA_DAQ.Plugin.CoreUI.SystemJob
{
    [UctMenu("服务模组", Icon = "菜单")]
    public partial class UctFrmServiceManage : BaseUctFrm
    {
        /// <summary>
        /// Plugin types implementing IService; when a row is edited, its ClassName is matched to
        /// their FullName.
        /// </summary>
        List<Type> serviceTypes;
        List<ClassDescription> serviceClasses { get; set; }

        public UctFrmServiceManage()
        {
            InitializeComponent();
            DG_Service.SourceTable = Env.Sys_Service;
            serviceTypes = (System.Windows.Application.Current as IApp).ServiceHost.GetPluginTypes<IService>();
            serviceClasses = ClassDescription.GetClassDescriptions(serviceTypes);
            (ToolBar.Items[1] as ToolBarButton).Title = "添加";
            OnAdd = o =>
            {
                var model = new ServiceViewModel();
                var av = new AutoView(model);
                av.SetDataContext("Type", serviceClasses, "Name", "ClassType");
                // The new service is placed after the current last one: the highest
                // StartSquence_Int plus one, or 1 when the table is empty. For example, a highest
                // value of 7 gives 8.
                var iid = Env.Sys_Service.GetTopOne("1=1", "StartSquence_Int", " StartSquence_Int desc")?.ReturnValue;

                model.StartSquence = iid == null ? 1 : Convert.ToInt32(iid) + 1;
                // Default start delay for a new service.
                model.StartDelay = 100;

                ShowChildWindow(av, "添加服务", () =>
                {
                    // Only the listed properties are written. On success the grid is reloaded;
                    // otherwise the error is shown.
                    var res = Env.Sys_Service.Insert(model, t => new { t.ServiceDescribe, t.ServiceName, t.ClassName, t.StartDelay, t.StartSquence, t.ServiceConfig });
                    Dispatcher.Invoke(() =>
                    {
                        if (res)
                        {
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, res.ErrorMessage.ToString());
                        }
                    });
                    return res;
                });
            };

            var editBtn = new ToolBarButton()
            {
                ButtonKind = ButtonKind.属性
            };
            ToolBar.Items.Add(editBtn);
            editBtn.Click += EditBtn_Click;

            var restBtn = new ToolBarButton()
            {
                ButtonKind = ButtonKind.刷新,
                Title = "重启Host"
            };
            // Enabled exactly when toolbar item 1, the item retitled above, is enabled.
            restBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsEnabled") { Source = ToolBar.Items[1] });
            restBtn.Click += (s, e) =>
            {
                RestartHost();
            };
            ToolBar.Items.Add(restBtn);
        }

        /// <summary>
        /// The host is read on the UI thread and restarted on a pool thread, so the UI stays
        /// responsive while the busy animation shows. The Stopwatch spans the whole await, and the
        /// toast reports that time in milliseconds.
        /// </summary>
        private async void RestartHost()
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在重启,请稍后……";
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var host = (System.Windows.Application.Current as IApp).ServiceHost;
            await Task.Run(() =>
            {
                host.Restart();
            });
            sw.Stop();
            AnimationConfig.Hide();
            (System.Windows.Application.Current as IApp).ShowToast($"Host已重启,耗时{sw.ElapsedMilliseconds}ms", ControlStyle.Success);
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            EidtServiceItem();
        }

        XmlCommentHelper xmlCommentHelper;

        /// <summary>
        /// Reloads services in ascending StartSquence_Int order, the numbering given to new
        /// services, and rebuilds the XmlCommentHelper used for method descriptions.
        /// </summary>
        protected override Task Query()
        {
            DG_Service.DataSource = Env.Sys_Service.GetData("1=1 order by StartSquence_Int ASC");

            xmlCommentHelper = new XmlCommentHelper();
            xmlCommentHelper.LoadAll();
            return Task.CompletedTask;
        }

        private void DG_Service_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EidtServiceItem();
        }

        /// <summary>
        /// Edits the name, description, start order, delay, enable flag and config of the selected
        /// row, and the update writes only these six columns. Type is resolved from ClassName and
        /// is null when no plugin type matches.
        /// </summary>
        private void EidtServiceItem()
        {
            if (DG_Service.CurrentItem is DataRowView row)
            {
                var model = DataTableHelper.RowToT<ServiceViewModel>(row, true);
                model.Type = serviceTypes.FirstOrDefault(t => t.FullName == model.ClassName);
                var av = new AutoView(model, "ServiceName", "ServiceDescribe", "StartSquence", "StartDelay", "IsEnable", "ServiceConfig");
                ShowChildWindow(av, "修改服务", () =>
                {
                    var res = Env.Sys_Service.Update($"ID={model.ID}", new UpdateItem("ServiceName_Str", model.ServiceName),
                        new UpdateItem("ServiceDescribe_Str", model.ServiceDescribe),
                        new UpdateItem("StartSquence_Int", model.StartSquence),
                        new UpdateItem("StartDelay_Int", model.StartDelay),
                        new UpdateItem("IsEnable_Bit", model.IsEnable),
                        new UpdateItem("ServiceConfig_Str", model.ServiceConfig));
                    Dispatcher.Invoke(() =>
                    {
                        if (res)
                        {
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, res.ErrorMessage.ToString());
                        }
                    });
                    return res;
                });
            }
        }

        /// <summary>
        /// 当选中服务的时候绑定方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DG_Service_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            var row = e.CurrentItem;
            if (row is DataRowView rowView)
            {
                var serviceType = $"{rowView["ServiceType_Str"]}";
                // Looks up RPC methods by the row's ServiceType_Str; a null result clears the
                // method grid.
                var serviceMethods = RpcService.GetInstance().GetRpcMethodsByClassName(serviceType);
                if (serviceMethods == null)
                {
                    DG_Method.ItemsSource = null;
                }
                else
                {
                    // Each group is one method name. The signature column lists every overload,
                    // one per line, while the description and parameter notes come from the first
                    // overload only. Parameter names are padded to 20 characters, so "id" is
                    // followed by 18 spaces before the closing bracket, and entries are separated
                    // by a blank line.
                    DG_Method.ItemsSource = serviceMethods.Select(t =>
                   {
                       return new MethonInfo()
                       {
                           MethodName = t.Key,
                           MethodDesc = xmlCommentHelper.GetMethodComment(t.FirstOrDefault(), "summary"),
                           MethodSingal = string.Join("\r\n", t.Select(m => m.ToString())),
                           MethodParameters = string.Join("\r\n\r\n", xmlCommentHelper.GetParameterComments(t.FirstOrDefault())
                                 .Select(p => "【" + p.Key?.PadRight(20) + "】: " + p.Value)),
                           IsNewItem = false,
                           IsModified = false
                       };
                   }).ToList();
                }

                // The log panel is detached from LoggerEx before it is attached to the newly
                // selected service's source.
                LoggerEx.RemoveLogContainer(Rtx_Log);
                // The log source is the text after the last dot in the type name; a name without a
                // dot is used whole.
                LoggerEx.PutToAvalonEdit(Rtx_Log, serviceType.Substring(serviceType.LastIndexOf('.') + 1));
            }
        }

        private void DG_Method_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {

        }

        /// <summary>
        /// Detaches the log panel from LoggerEx before the base close runs.
        /// </summary>
        protected override void CloseThis()
        {
            LoggerEx.RemoveLogContainer(Rtx_Log);
            base.CloseThis();
        }
    }

    /// <summary>
    /// Bindable row for the method grid. Each setter stores the value and raises PropertyChanged
    /// only when it differs from the current one, so assigning the same string raises no
    /// notification.
    /// </summary>
    class MethonInfo : ObservableObject
    {
        string _MethodSingal;
        public string MethodSingal
        {
            get { return _MethodSingal; }
            set
            {
                if (value != _MethodSingal)
                {
                    _MethodSingal = value;
                    OnPropertyChanged("MethodSingal");
                }
            }
        }
        string _MethodName;
        public string MethodName
        {
            get { return _MethodName; }
            set
            {
                if (value != _MethodName)
                {
                    _MethodName = value;
                    OnPropertyChanged("MethodName");
                }
            }
        }
        string _MethodDesc;
        public string MethodDesc
        {
            get { return _MethodDesc; }
            set
            {
                if (value != _MethodDesc)
                {
                    _MethodDesc = value;
                    OnPropertyChanged("MethodDesc");
                }
            }
        }

        string _MethodParameters;
        public string MethodParameters
        {
            get { return _MethodParameters; }
            set
            {
                if (value != _MethodParameters)
                {
                    _MethodParameters = value;
                    OnPropertyChanged("MethodParameters");
                }
            }
        }

    }

}
