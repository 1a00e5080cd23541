/*
 * Displays one machine's registers in two views: tabs that group annotated listen registers and
 * memory registers by group name, and a grid of system, listen and memory registers filtered by
 * toggle buttons. Init(BaseMachine) stores the machine and calls Init(IEnumerable), which reads
 * BaseMachine, so the machine must be set before the register overload runs. Tab panels are built
 * only when a tab is first selected, using the regGroups lookup. The grid is bound to
 * dg_listenRegs, which the filter buttons refill in place. Double-clicking a grid row opens an
 * edit dialog that writes the value back to the register, and CloseThis releases the panels and
 * the log box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using SCADA.CommonCtrl;
using SCADA.CommonCtrl.SCADAUI;
using SCADA.CommonCtrl.SCADAUI.RegView;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using Loggerhelper = SCADA.CommonCtrl.Loggerhelper;
using SCADA.Drive;

using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Uct
{
    /// <summary>
    /// RegViewPanelGroup.xaml 的交互逻辑
    /// </summary>
    public partial class RegViewPanelGroup : Card
    {
        /// <summary>
        /// Backing list for DG_Listen; Init and the filter buttons clear and refill it instead of
        /// replacing it, so the grid keeps the same ItemsSource.
        /// </summary>
        private ObservableCollection<RegInfo> dg_listenRegs { get; set; } = new ObservableCollection<RegInfo>() ;
        public RegViewPanelGroup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set only by Init(BaseMachine); the grid setup, the setup dialog, the pop-out window and
        /// the edit dialog all read it.
        /// </summary>
        private BaseMachine BaseMachine { get; set; }
        /// <summary>
        /// 寄存器分组
        /// </summary>
        ILookup<string, RegInfo> regGroups { get; set; }
        /// <summary>
        /// 寄存器样式
        /// </summary>
        public RegStyleModel RegStyleModel
        {
            get { return (RegStyleModel)GetValue(RegStyleModelProperty); }
            set { SetValue(RegStyleModelProperty, value); }
        }
        /// <summary>
        /// Handed to every tab's RegViewPanel and copied into pop-out windows; each tab panel's
        /// item width is bound to its ItemWidth.
        /// </summary>
        public static readonly DependencyProperty RegStyleModelProperty =
            DependencyProperty.Register(nameof(RegStyleModel), typeof(RegStyleModel), typeof(RegViewPanelGroup), new PropertyMetadata(default(RegStyleModel)));
        public void Init(BaseMachine device)
        {
            BaseMachine = device;
            this.DataContext = device;

            // Tab registers are listen registers with a non-empty annotation, plus every memory
            // register; unannotated listen registers still appear in the grid.
            var regs = device.ListenReg.Where(t => !string.IsNullOrEmpty(t.Value.Comment.Annotation)).Select(t => t.Value).Concat(device.MemonryReg.Values);

            Init(regs);
            // Detaches the log text box before attaching it to this device's ID, so the box is
            // re-pointed when Init runs again.
            Loggerhelper.LoggerEx.RemoveLogContainer(Txt_DeviceLog);
            Loggerhelper.LoggerEx.PutToAvalonEdit(Txt_DeviceLog, device.DeviceConfig.DeviceID);
            // Set after Init(regs) has filled dg_listenRegs, so the grid shows the full list at
            // once.
            DG_Listen.ItemsSource = dg_listenRegs;
        }
        /// <summary>
        /// Rebuilds both views; it dereferences BaseMachine.BaseDevice, so it needs a machine
        /// stored by Init(BaseMachine).
        /// </summary>
        public void Init(IEnumerable<RegInfo> regs)
        {
            //释放
            foreach (var item in Main_Tab.Items)
            {

                // Existing tab panels are closed before the tabs are cleared, because clearing
                // alone would not release them.
                if (item is CloseTabItem closeTab)
                {
                    if (closeTab.Content is RegViewPanel regpanel)
                    {
                        regpanel.Close();
                    }
                }

            }

            Main_Tab.Items.Clear();
            // Group keys come from Comment.GroupName; a null key is grouped under "", matching its
            // tab Tag so the lookup in Main_Tab_SelectionChanged finds it.
            regGroups = regs.ToLookup(t => t.Comment.GroupName ?? "");

            // regGroups is assigned before any tab is added because selecting a tab fires
            // Main_Tab_SelectionChanged, which reads the lookup.
            foreach (var grp in regGroups)
            {
                Main_Tab.Items.Add(new CloseTabItem()
                {
                    Header = string.Format("{0}({1})", grp.Key, grp.Count()),
                    Tag = grp.Key ?? "",
                    Icon = new Viewbox()
                    {
                        Child = new MahApps.Metro.IconPacks.PackIconMaterial() { Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.BookmarksOutline },
                    },
                    CanClosed = false
                });

                // Selecting index 0 after the first tab is added fills that tab through the
                // selection handler; later iterations keep the same selection, and with no groups
                // no tab is selected.
                Main_Tab.SelectedIndex = 0;
            }
            #region 关联监听的寄存器
            // The grid source differs from the tab source: it adds system registers and includes
            // listen registers with no annotation.
            IEnumerable<RegInfo> tableRegSource = BaseMachine.BaseDevice.SystemReg.Values.Concat(BaseMachine?.ListenReg.Values).Concat(BaseMachine.MemonryReg.Values); ;
            var tableRegGroup = tableRegSource.ToLookup(t => t.Comment.GroupName ?? "");
            DG_Listen.HeaderExControl = null;
            var sp = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(12, 2, 2, 2)
            };
            // The "all" button starts solid, matching the unfiltered grid that is filled at the
            // end of this method.
            var allBtn = new IconButton()
            {
                ButtonStyle = ControlStyle.Info,
                Title = "全部",
                IsSolid = true,
                Margin = new Thickness(2)
            };

            sp.Children.Add(allBtn);
            // One button per group, titled with the group key; a group with a null GroupName gets
            // the title "".
            foreach (var grp in tableRegGroup)
            {

                var iconButton = new IconButton()
                {
                    ButtonStyle = ControlStyle.Info,
                    Title = grp.Key,
                    IsSolid = false,
                    Margin = new Thickness(2)
                };

                sp.Children.Add(iconButton);
            }

            foreach (var child in sp.Children)
            {
                if (child is IconButton iconButton)
                {
                    iconButton.Click += (s, e) =>
                    {
                        iconButton.IsSolid = !iconButton.IsSolid;

                        // Skip(1) leaves out allBtn, which was added to the panel first.
                        var childs = sp.Children.OfType<IconButton>().Skip(1).ToList();
                        /*1、设置控件的选择状态*/
                        if (s == (object)allBtn)
                        {

                            foreach (var btn in childs)
                            {
                                btn.IsSolid = false;
                            }
                        }
                        else
                        {
                            // Example with groups A and B: clicking A makes A solid and "all"
                            // hollow, so only A's registers show; clicking B next makes both
                            // solid, "all" becomes solid, and both groups show.
                            allBtn.IsSolid = childs.Any(t => !t.IsSolid) ? false : true;
                        }
                        /*2、设置分栏的显示*/
                        Dictionary<string, string> selectedBtns = (allBtn.IsSolid ? childs.ToDictionary(t => t.Title, t => t.Title) : new Dictionary<string, string>());

                        // ToDictionary throws on duplicate titles; each title is a distinct lookup
                        // key, so duplicates arise only if keys repeat; a null GroupName is
                        // grouped under "", so no title is null.
                        selectedBtns = selectedBtns.Count == 0 ? childs.Where(t => t.IsSolid == true).ToDictionary(t => t.Title, t => t.Title) : selectedBtns;
                        // 寄存器显示
                        dg_listenRegs.Clear();
                        // A register whose GroupName is null is matched under the "" key.
                        foreach (var reg in tableRegSource.Where(t => selectedBtns.ContainsKey(t.Comment.GroupName ?? "")).ToList())
                        {

                            // Example: clicking a solid "all" makes it hollow and resets every
                            // group button, so nothing is selected and the grid is left empty
                            // until a button is chosen.
                            dg_listenRegs.Add(reg);

                        }

                    };

                }

            }


            // The button bar is attached only after every button has its handler wired.
            DG_Listen.HeaderExControl = sp;
            dg_listenRegs.Clear();
            foreach (var reg in tableRegSource)
            {
                dg_listenRegs.Add(reg);
            }
            #endregion
        }
        /// <summary>
        /// 只读模式..
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(RegViewPanelGroup), new PropertyMetadata(false));

        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a second, independent copy of this card with the same style and read-only
            // setting, initialized from the same machine.
            var uct = new RegViewPanelGroup()
            {
                IsReadOnly = this.IsReadOnly,
                RegStyleModel = this.RegStyleModel,
            };

            // Init(BaseMachine) gives the copy its own tabs and grid list.
            uct.Init(BaseMachine);

            var view = new BaseUctFrm()
            {
                Content = uct,

            };

            view.Content = uct;
            view.ToolBar.Visibility = Visibility.Collapsed;
            var win = new WrapWindow()
            {
                Content = view,
                Title = "HMI人机界面" + $"({BaseMachine.DeviceConfig.DeviceID})",
                FontSize = this.FontSize
            };

            win.Show();
        }
        /// <summary>
        /// 快速配置与设备运行参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Setup_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits this copy, and the device is changed only in the confirm callback;
            // nothing is shown if no BaseUctFrm ancestor exists.
            var config = new DeviceConfigUpdateModel()
            {
                Simulated = BaseMachine.BaseDevice.Simulated,
                PollRate = BaseMachine.BaseDevice.PollRate,

            };

            var view = new AutoView(config);

            var pwin = VisualHelper.GetParentObject<BaseUctFrm>(this);

            pwin?.ShowChildWindow(view, "修改设备(仅本次有效)", () =>
            {
                BaseMachine.BaseDevice.Simulated = config.Simulated;
                // The poll rate goes through UpdatePollRate, while Simulated is assigned directly.
                BaseMachine.BaseDevice.UpdatePollRate(config.PollRate);

                return true;
            });
        }
        public string MachineType
        {
            get { return (string)GetValue(MachineTypeProperty); }
            set { SetValue(MachineTypeProperty, value); }
        }
        /// <summary>
        /// 发起通信的对象标志，发起控制的具体设备
        /// </summary>
        public static readonly DependencyProperty MachineTypeProperty =
            DependencyProperty.Register(nameof(MachineType), typeof(string), typeof(RegViewPanelGroup), new PropertyMetadata(default(string)));

        public string MachineDesc
        {
            get { return (string)GetValue(MachineDescProperty); }
            set { SetValue(MachineDescProperty, value); }
        }
        public static readonly DependencyProperty MachineDescProperty =
            DependencyProperty.Register(nameof(MachineDesc), typeof(string), typeof(RegViewPanelGroup), new PropertyMetadata(default(string)));

        private void Main_Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null Content marks a tab that has never been opened, so each tab's panel is built
            // once and reused on later selections.
            if (Main_Tab.SelectedItem is CloseTabItem closeTab && closeTab.Content == null)
            {
                var regview = new RegViewPanel()
                {
                    RegStyleModel = RegStyleModel,
                    IsReadOnly = IsReadOnly,
                    ShowHeader = false
                };

                regview.SetBinding(RegViewPanel.ItemWidthProperty, new Binding("ItemWidth") { Source = RegStyleModel });

                closeTab.Content = regview;
                // The Tag is turned into a string key for the lookup; a key with no group yields
                // an empty sequence, not an exception.
                regview.Init(regGroups[$"{closeTab.Tag}"]);


            }
        }

        private void DG_Listen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }

            //查询外层容器是谁
            var win = VisualHelper.GetParentObject<BaseUctFrm>(this);
            // Walks up through nested BaseUctFrm containers and keeps the outermost, so the edit
            // dialog is shown on the top-level frame.
            var headwin = win;
            while (win != null)
            {
                headwin = win;
                win = VisualHelper.GetParentObject<BaseUctFrm>(win);
            }

            if (headwin != null)
            {
                var reg = DG_Listen.CurrentItem as RegInfo;
                if (reg != null)
                {
                    if (!reg.Comment.IsReadOnly)
                    {
                        AutoViewProperty value = null;

                        List<AutoViewProperty> proSource = new List<AutoViewProperty>();
                        // ASCII registers are edited as text; all other view types are edited as a
                        // double.
                        if (reg.Comment.ViewType == RegViewType.Ascll)
                        {
                            var str = new AutoViewProperty<string>()
                            {
                                DisplayName = (Header as string) ?? reg.Comment.Annotation,
                                Value = reg.Reading==null?"": reg.Reading.Substring(0, reg.Reading.Length - reg.Comment.Unit.Length)
                            };
                            value = str;

                            proSource.Add(value);
                        }

                        else
                        {
                            var num = new AutoViewProperty<double>()
                            {
                                DisplayName = (Header as string) ?? reg.Comment.Annotation,
                                Value = reg.ScaleValue??0
                            };
                            value = num;

                            // With a data dictionary the number is picked from a list that shows
                            // the dictionary values and stores their keys.
                            if (reg.Comment.DataDictionary != null && reg.Comment.DataDictionary.Count > 0)
                            {
                                value.OptionItemsSource = reg.Comment.DataDictionary.ToDictionary(t => t.Key, t => t.Value);
                                value.DisplayMemberPath = "Value";
                                value.SelectedValuePath = "Key";
                            }
                            proSource.Add(value);
                        }

                        var title = "修改 " + reg.RegName + " " + ((reg.Comment.Annotation == null ? "" : "(" + reg.Comment.Annotation + ")") + " ");

                       
                        headwin.ShowChildWindow(new AutoView(proSource, 1, Orientation.Horizontal), title, () =>
                        {

                            // The edited value is read back through the "Value" path and written
                            // as text; a failed write shows the warning and returns false, and
                            // success returns true.
                            if (!reg.WriteReg($"{ReflectionHelper.GetValueByPath(value, "Value")}"))
                            {
                                // Dispatcher.Invoke puts the message box on this control's UI
                                // thread.
                                Dispatcher.Invoke(() => { MessageBox.Show(Application.Current.MainWindow, "数据写入失败,请确认通信后再试", "警告", MessageBoxButton.OK, MessageBoxImage.Stop); });
                                return false;
                            }
                            return true;
                        });


                    }
                }
            }
        }

        /// <summary>
        /// Teardown detaches data and the log box first, then closes the tab panels, then drops the
        /// controls before the base class closes.
        /// </summary>
        protected override void CloseThis()
        {
            DataContext = null;
            BindingOperations.ClearAllBindings(this);
            Loggerhelper.LoggerEx.RemoveLogContainer(Txt_DeviceLog);
            foreach (var item in Main_Tab.Items)
            {
                if (item is CloseTabItem closeTab && closeTab.Content is RegViewPanel view)
                {
                    view.Close();
                }
            }

            Main_Tab.Items.Clear();
            DG_Listen.ItemsSource = null;
            Main_Tab = null;
            // After this the card cannot be initialized again, because Init uses Main_Tab and
            // DG_Listen.
            DG_Listen = null;

            base.CloseThis();
        }
    }
}
