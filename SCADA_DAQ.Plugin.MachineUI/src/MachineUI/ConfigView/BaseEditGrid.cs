/*
 * Provides an abstract WPF grid for editing device configuration rows, which subclasses finish by
 * supplying copy, create, import and dispose behaviour. The constructor wires a command that edits
 * a row's communication settings on a JSON clone and writes the clone back only when the editor
 * confirms. It also routes the Undo and Help application commands to the Restore callback and the
 * help document. InitGroupFilter fills the GroupFilter panel with toggle buttons whose clicks feed
 * OnGroupFilterChange, which keeps the chosen groups in SelectedGroups so that OnSave, through
 * OnInitGroup, can apply the same selection again.
 */
namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    using SCADA.CommonCtrl;
    using SCADA.CommonCtrl.Wpf;
    using SCADA.CommonCtrl.WpfControl;
    using SCADA.CommonCtrl.WpfHelper;
    using SCADA.CommonLib;
    using SCADA.CommonLib.Helper;
    using SCADA_DAQ.Plugin.MachineUI.Config;
    using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// 设备参数配置
    /// </summary>
    public abstract class BaseEditGrid : SmartGrid, IDisposable
    {

        public BaseEditGrid()
        {
            // The command can run only when the parameter is a BaseDeviceConfigViewModel with a
            // non-empty CommWay; otherwise the cast's null result fails the check.
            CommInfoEditCommand = new DelegateCommand(obj =>
            {
                try
                {
                    BaseDeviceConfigViewModel deviceItem = (BaseDeviceConfigViewModel)obj;
                    var str = deviceItem.ComInfo.JsonSerialize();
                    // The clone uses the runtime type of ComInfo, so subtype properties survive
                    // the copy, and the editor never touches the live object until it is
                    // confirmed.
                    var tempCommInfo = (BaseCommViewModel)deviceItem.ComInfo.JsonClone(deviceItem.ComInfo.GetType());
                    AutoView configPage = new AutoView(tempCommInfo);
                    if (tempCommInfo is SerialCommConfigViewModel serialCommConfigViewModel)
                    {
                        // The DataBits field of a serial configuration is limited to a choice of
                        // 5, 6, 7 or 8, each given as a pair whose key equals its value.
                        configPage.SetDataContext("DataBits", new[] { 5, 6, 7, 8 }.Select(t => new KeyValuePair<int, int>(t, t)).ToList(), "Key", "Value");
                    }
                    // Inside an enclosing BaseUctFrm the editor opens as an embedded child window;
                    // with no such parent it falls back to a modal dialog.
                    BaseUctFrm baseUctFrm = this.GetParentObject<BaseUctFrm>();
                    if (baseUctFrm != null)
                    {
                        baseUctFrm.ShowChildWindow(configPage, $"正在修改【{deviceItem.DeviceID}】的通道参数", delegate
                        {
                            // The assignment goes through the grid's Dispatcher, so ComInfo is
                            // replaced on the UI thread whichever thread runs the callback.
                            this.Dispatcher.Invoke(() => { deviceItem.ComInfo=tempCommInfo; });
                             return true; });
                    }
                    else if (configPage.ShowDialog() == true)
                    {
                        deviceItem.ComInfo = tempCommInfo;
                    }
                }
                catch (Exception)
                {
                }
            }, obj => !string.IsNullOrEmpty((obj as BaseDeviceConfigViewModel)?.CommWay));
            GroupFilter = new StackPanel() { Orientation = Orientation.Horizontal };
            // Undo and Help are both disabled while the grid is read-only.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => { Undo(); }, (s, e) => { e.CanExecute = !IsReadOnly; }));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (s, e) => { OnOpenHelp(); }, (s, e) => { e.CanExecute = !IsReadOnly; }));
            ShowPageConfig = false;
        }

       
        /// <summary>
        /// Holds the most recent selection passed to OnGroupFilterChange; it stays null until the
        /// first call, or whenever null is passed in.
        /// </summary>
        protected List<string> SelectedGroups;
        public string HelpUrl { get; set; } = "3-设备配置";
        protected bool IsFirstLoad { get; set; } = true;


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Only columns whose clipboard binding is a Binding get the validation flags, so data
            // errors and exceptions raised on those values are reported as validation errors.
            foreach (var item in Columns)
            {
                if (item.ClipboardContentBinding is Binding binding)
                {
                    binding.ValidatesOnDataErrors = true;
                    binding.ValidatesOnExceptions = true;
                    binding.ValidatesOnNotifyDataErrors = true;
                }
            }
        }

        public abstract void Copy();

        public abstract void CreateNew();

        public abstract Task<bool> ImportData(string filePath);

        public virtual void Close()
        {
        }

        protected DeviceCfgViewModel DeviceCfgViewModel
        {
            get;
            set;
        }
        /// <summary>
        /// OnRestore invokes this once for each row being restored; while it is null, Undo does
        /// nothing.
        /// </summary>
        public Action<object> Restore;
        public void Undo()
        {
            OnRestore();
        }

        public ICommand CommInfoEditCommand
        {
            get { return (ICommand)GetValue(CommInfoEditCommandProperty); }
            set { SetValue(CommInfoEditCommandProperty, value); }
        }

        public static readonly DependencyProperty CommInfoEditCommandProperty = DependencyProperty.Register("CommInfoEditCommand", typeof(ICommand), typeof(BaseEditGrid), new PropertyMetadata(null));


        public StackPanel GroupFilter
        {
            get
            {
                return (StackPanel)GetValue(GroupFilterProperty);
            }
            set
            {
                SetValue(GroupFilterProperty, value);
            }
        }

        public static readonly DependencyProperty GroupFilterProperty = DependencyProperty.Register("GroupFilter", typeof(StackPanel), typeof(BaseEditGrid), new PropertyMetadata(null));


        protected virtual void OnRestore()
        {
            // Multiple selected rows take priority over the current row; the message box appears
            // only when neither exists.
            if (SelectedItems.Count > 0)
            {
                foreach (var item in SelectedItems)
                {
                    Restore?.Invoke(item);
                }
            }
            else if (CurrentItem != null)
            {
                Restore?.Invoke(CurrentItem);
            }
            else
            {
                MessageBox.Show("请选择要恢复的行");
            }
        }

        public virtual void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            SelectedGroups = selectedGroups?.ToList();
        }

        protected virtual void OnOpenHelp()
        {
            // Opens the help document at an anchor, for example HelpDocPath followed by "#3-设备配置"
            // for the default HelpUrl; this relies on the running application implementing IApp.
            if (!string.IsNullOrEmpty(HelpUrl))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = (Application.Current as IApp).RuntimeInfo.HelpDocPath + "#" + HelpUrl,
                    UseShellExecute = true
                });
            }
        }

        public virtual void OnSave()
        {
            // Saving applies the stored group selection again, so the filtered view follows the
            // saved data.
            OnInitGroup();
        }

        public virtual void OnInitGroup()
        {
            OnGroupFilterChange(SelectedGroups);
        }

        /// <summary>
        /// Index 0 is always the "全部" button and the rest follow in group order, matching
        /// GroupFilter.Children; the click handlers depend on this order.
        /// </summary>
        List<IconButton> filterGroupButton = new List<IconButton>();

        protected void InitGroupFilter(IEnumerable<string> groupNames)
        {
            GroupFilter.Children.Clear();
            filterGroupButton.Clear();
            // With null group names the panel is left empty, not even showing the "全部" button;
            // SelectedGroups is not changed here.
            if (groupNames == null)
                return;
            // "全部" starts solid and each group button starts hollow; IsSolid marks a button as
            // selected.
            var iconBtnAll = new IconButton()
            {
                ButtonKind = ButtonKind.None,
                Title = "全部",
                ButtonStyle = ControlStyle.Primary,
                Margin = new System.Windows.Thickness(2),
                IsSolid = true
            };
            GroupFilter.Children.Add(iconBtnAll);
            filterGroupButton.Add(iconBtnAll);
            foreach (var item in groupNames)
            {
                var iconBtn1 = new IconButton()
                {
                    ButtonKind = ButtonKind.None,
                    Title = item,
                    ButtonStyle = ControlStyle.Primary,
                    Margin = new System.Windows.Thickness(2),
                    IsSolid = false
                };
                GroupFilter.Children.Add(iconBtn1);
                filterGroupButton.Add(iconBtn1);
            }
            foreach (var iconBtn in filterGroupButton)
            {
                iconBtn.Click += (s1, e1) =>
                {
                    // Each click first toggles the clicked button, and the rest of the handler
                    // reads that new state.
                    iconBtn.IsSolid = !iconBtn.IsSolid;
                    if (filterGroupButton.IndexOf(iconBtn) == 0)
                    {
                        // Clicking "全部" clears every group button; turning it on passes all group
                        // titles, and turning it off passes an empty list. With groups A and B,
                        // one click from off yields the filter [A, B] while A and B appear hollow.
                        foreach (var iconBtn2 in filterGroupButton.Skip(1))
                        {
                            iconBtn2.IsSolid = false;
                        }
                        if (iconBtn.IsSolid)
                        {
                            OnGroupFilterChange(filterGroupButton.Skip(1).Select(t => t.Title).ToList());
                        }
                        else
                        {
                            OnGroupFilterChange(new List<string>());
                        }
                    }
                    else
                    {
                        // "全部" becomes solid only when every group button is solid. Its own title
                        // is then part of the selection: clicking A and then B, with "全部" off,
                        // ends with the filter ["全部", "A", "B"].
                        if (filterGroupButton.Skip(1).Any(t => !t.IsSolid))
                        {
                            filterGroupButton.First().IsSolid = false;
                        }
                        else
                        {
                            filterGroupButton.First().IsSolid = true;
                        }
                        OnGroupFilterChange(filterGroupButton.Where(t => t.IsSolid).Select(t => t.Title));
                    }
                };
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public abstract void Dispose();

        public bool HasErrorData { get; set; }

    }



}
