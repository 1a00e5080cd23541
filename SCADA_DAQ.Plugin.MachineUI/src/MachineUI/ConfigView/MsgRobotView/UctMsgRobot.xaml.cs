/*
 * Shows a device configuration's message robots in an editable grid that is bound straight to the
 * view model's Robots collection, so adding rows here, or clearing them in Dispose, changes that
 * same collection. A "Hello" button column built in code opens a child window with a text box for
 * a JSON recipient list. The window's callback sends a greeting to the current row's robot through
 * Robot.SendMsg and shows the result as a toast. New robots are either cloned from the current row
 * or filled in through an AutoView dialog, and their name is passed through Increase against the
 * existing names. Toolbar handlers check all robots with RobotConfigCheck and set IsEnable on
 * every row.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView.MsgRobotView
{
    /// <summary>
    /// UctMsgRobot.xaml 的交互逻辑
    /// </summary>
    public partial class UctMsgRobot : BaseEditGrid
    {
        /// <summary>
        /// Holds the same instance as deviceCfgViewModel.Robots, assigned in the constructor.
        /// </summary>
        private readonly ObservableCollection<RobotConfigViewModel> _robots;
        public UctMsgRobot(DeviceCfgViewModel deviceCfgViewModel,bool isReadOnly)
        {
            InitializeComponent();
            this.HelpUrl = "311-消息机器人";

            DeviceCfgViewModel = deviceCfgViewModel;
            this.ExportSheetName = "数据存储任务";

            _robots = deviceCfgViewModel.Robots;
            ItemsSource = _robots;
            this.IsReadOnly = isReadOnly;

            // Runs after InitializeComponent, so the button column is added after the grid's other
            // columns.
            this.AddHelloColumn();
        }

        private void AddHelloColumn()
        {
            DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();
            templateColumn.Header = "操作";
            FrameworkElementFactory elment = new FrameworkElementFactory(typeof(IconButton));
            elment.SetValue(BaseIconButton.TitleProperty, "Hello");
            elment.SetValue(BaseIconButton.ButtonStyleProperty, ControlStyle.Primary);
            // An empty Binding sets each button's Tag to its row's data item.
            elment.SetBinding(FrameworkElement.TagProperty,new Binding());
            elment.AddHandler(IconButton.ClickEvent, new RoutedEventHandler(HelloClick));
            DataTemplate dt = new DataTemplate();
            dt.VisualTree = elment;
            templateColumn.CellTemplate = dt;
            this.Columns.Add(templateColumn);
        }

        /// <summary>
        /// Holds the last text typed into the test window's list box. It stays empty until the user
        /// edits the box, because the default text is set before the TextChanged handler is
        /// attached.
        /// </summary>
        private string testList= string.Empty;
        private void HelloClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the grid sits inside a BaseUctFrm.
            var parent = this.GetParentObject<BaseUctFrm>();
            if(parent != null)
            {
                parent.ShowChildWindow(GetTestWindow(),true,true, "机器人测试", () => {
                    // The current row is read when the callback runs, then cast explicitly to
                    // RobotConfig for sending.
                    var cur = (RobotConfig)(this.GetCurrentItem() as RobotConfigViewModel);
                    try
                    {
                        var msg = "hello 我是 " + cur.RobotName;
                        // An exception from deserializing the list or from sending goes to the
                        // catch below and is reported as a list-format message.
                        var list = JsonHelper.JsonDeserialize<List<string>>(testList);
                        var rsp = Robot.SendMsg(cur, msg, list);
                        // The toast is raised through the Dispatcher so it runs on the UI thread,
                        // whatever thread runs the callback.
                        this.Dispatcher.Invoke(() => {
                            if (!rsp.IsSucceed)
                            {
                                (Application.Current as IApp).ShowToast("消息内容:"+msg+"\r\n发送失败:"+ rsp.Errmsg, ControlStyle.Danger, 2000);
                            }
                            else
                            {
                                (Application.Current as IApp).ShowToast("发送成功", ControlStyle.Success, 2000);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            MessageBox.Show($"通知列表格式有误，请检查!\r\n{ex}");
                        });
                    }
                    return true;
                });
            }
        }
        /// <summary>
        /// Builds a plain panel as the child window's content. Its only input is the recipient list
        /// box, which feeds testList.
        /// </summary>
        private object GetTestWindow()
        {
            var sp1 = new StackPanel() { Orientation = Orientation.Vertical };

            var sp2 = new StackPanel();

            sp2.Orientation = Orientation.Vertical;
            sp2.Children.Add(new Label() { Content= "通知列表：" });
            
            var txtList = new TextBox();

            // The default text is a JSON array holding one empty string, in the shape the tooltip
            // describes.
            txtList.Text = "[\"\"]";
            txtList.TextWrapping = TextWrapping.Wrap;
            txtList.ToolTip = "格式：[\"账号1\",\"账号2\"]";

            txtList.Width = 300;
            txtList.Height = 150;
            txtList.HorizontalAlignment = HorizontalAlignment.Left;

            sp2.Children.Add(txtList);



            sp1.Children.Add(sp2);

            txtList.TextChanged += (s, e) =>
            {
                testList = txtList.Text;
            };
            return sp1;
        }


        public override void CreateNew()
        {
            CreateoRobot();
        }

        public override void Copy()
        {
            var robot = this.GetCurrentItem() as RobotConfigViewModel;
            if (robot != null)
            {
                CreateoRobot(robot);
            }
        }

        /// <summary>
        /// A non-null argument copies that row directly. A null argument opens a dialog to fill in
        /// a new robot.
        /// </summary>
        private void CreateoRobot(RobotConfigViewModel robotConfig = null)
        {
               
            if (robotConfig != null)
            {
                RobotConfigViewModel currentRobot = robotConfig.JsonClone();
                // Passes the clone's name through Increase against every existing robot name
                // before the clone is added.
                currentRobot.RobotName = currentRobot.RobotName.Increase(_robots.Select(t => t.RobotName), 1);
                _robots.Add(currentRobot);
            }
            else
            {
                // The dialog edits newTask. The callback then adds a JsonClone of it, not newTask
                // itself.
                RobotConfigViewModel newTask = new RobotConfigViewModel()
                {
                    RobotName = "Robot".Increase(_robots.Select(t => t.RobotName), 1),
                };
                
                AutoView reportTaskInfoView = new AutoView(newTask)
                {
                    Title = "添加消息机器人"
                };

                // With no BaseUctFrm parent, the ?. skips the dialog and no robot is added.
                this.GetParentObject<BaseUctFrm>()?.ShowChildWindow(reportTaskInfoView, "添加消息机器人", () =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        var src = newTask.JsonClone();
                        _robots.Add(src);
                    });
                    return true;
                });
            }
        }

        public override System.Threading.Tasks.Task<bool> ImportData(string filePath)
        {
            return null;
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // RobotConfigCheck returns error text for the whole collection. A null or empty result
            // counts as no errors.
            var errStr = DeviceCfgViewModel.RobotConfigCheck(_robots);
            if(!string.IsNullOrEmpty(errStr))
            {
                // The dialog is owned by the enclosing Window, or by the main window when there is
                // none.
                System.Windows.MessageBox.Show(this.GetParentObject<Window>()?? Application.Current.MainWindow, errStr);
            }
            else
            {
                (Application.Current as IApp).ShowToast("当前页面无错误", ControlStyle.Success, 1000);
            }
        }

        private void Btn_UnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _robots)
            {
                item.IsEnable = false;
            }
        }

        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _robots)
            {
                item.IsEnable = true;
            }
        }

        private void Btn_Reload_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the shared collection, so deviceCfgViewModel.Robots is emptied as well.
        /// </summary>
        public override void Dispose()
        {
            _robots.Clear();
        }
    }
}
