/*
 * Shows a filterable, grouped list of registers whose number of items per row follows the list's
 * width. Init either looks registers up by name or takes them directly, wraps each in a
 * RegViewInfo and installs a fresh RegViewPanelViewModel as DataContext. Width changes of the list
 * and changes of ItemWidth both run UpdateColumns, which writes ChildCols and ItemActualWidth for
 * the XAML to bind. CloseThis clears bindings and drops the view model when the panel is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SCADA;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonCtrl.SCADAUI;
using SCADA.CommonCtrl.SCADAUI.RegView;
using SCADA.Drive;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Uct
{
    /// <summary>
    /// RegViewPanel.xaml 的交互逻辑
    /// </summary>
    public partial class RegViewPanel : BaseUserControl
    {
        /// <summary>
        /// The RegStyleModel created here is the metadata default, so every panel that never sets
        /// its own shares this one instance. Its ItemWidth of 240 drives the column count in
        /// UpdateColumns.
        /// </summary>
        public static readonly DependencyProperty RegStyleModelProperty = DependencyProperty.Register(
"RegStyleModel", typeof(RegStyleModel), typeof(RegViewPanel), new PropertyMetadata(new RegStyleModel()
{
    ActiveStyle = ControlStyle.Success,
    UnActiveStyle = ControlStyle.Danger,
    ItemWidth = 240d,
    BoolRegUIMode = BoolRegUIMode.CloseOpen,
}));

        public RegStyleModel RegStyleModel
        {
            get { return (RegStyleModel)GetValue(RegStyleModelProperty); }
            set { SetValue(RegStyleModelProperty, value); }
        }


        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
    "IsReadOnly", typeof(bool), typeof(RegViewPanel), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(
    "ShowHeader", typeof(bool), typeof(RegViewPanel), new PropertyMetadata(true));

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty
            .Register("ItemWidth", typeof(int), typeof(RegViewPanel),
            new PropertyMetadata(0, new PropertyChangedCallback(OnItemWidthPropertyChanged)));

        public int ItemWidth
        {
            get { return (int)GetValue(ItemWidthProperty); }
            set
            {
                SetValue(ItemWidthProperty, value);

            }
        }



        public RegViewPanel()
        {
            InitializeComponent();
            // These are resource references rather than fixed brushes, so the colours follow the
            // theme when those resources are replaced at run time.
            this.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.ThemeForeground");
            this.SetResourceReference(Control.BackgroundProperty, "MahApps.Brushes.ThemeBackground");

        }


        #region 初始化内部数据
        /// <summary>
        /// Names missing from the device's ListenReg are skipped, and a null device yields an empty
        /// list. Order follows regName, and a repeated name adds the same register twice.
        /// </summary>
        public void Init(BaseDevice device, params string[] regName)
        {
            var regs = new List<RegInfo>();
            foreach (var item in regName)
            {
                if (device?.ListenReg.ContainsKey(item) == true)
                {
                    regs.Add(device.ListenReg[item]);
                }
            }
            Init(regs);

        }
        public void Init(BaseDevice device, IEnumerable<RegInfo> regs)
        {
            Init(regs);

        }
        public void Init(IEnumerable<RegInfo> regs)
        {
            var regInfos = new List<RegViewInfo>();
            foreach (var item in regs)
            {
                regInfos.Add(new RegViewInfo(item));
            }
            // Each call replaces the DataContext with a new view model, which drops any filter
            // text held by the old one.
            this.DataContext = new RegViewPanelViewModel() { RegViewInfos = regInfos };
        }
        #endregion



        #region 视图自适应
        private void UniformGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only changes cannot alter the column count, so they are ignored.
            if (e.WidthChanged)
            {
                var elem = (ListBox)sender;
                UpdateColumns(elem);
            }
        }
        private static void OnItemWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as RegViewPanel;
            if (userControl != null)
            {
                userControl.UpdateColumns(userControl.Lst_RegWord);
            }
        }

        private void UpdateColumns(ListBox listBox)
        {
            if (listBox == null) return; // 确保 UIElement 已初始化

            var actualWidth = listBox.ActualWidth;
            // ActualWidth is 0 until the list has been laid out, so nothing is updated before
            // layout gives it a width.
            if (actualWidth > 0)
            {
                // The column count is how many RegStyleModel.ItemWidth slots fit, with a minimum
                // of 1, and each item gets 80% of its column's share. For example, a width of 1000
                // with ItemWidth 240 gives 4 columns and floor(1000/4*0.8) = 200; a width of 150
                // gives 1 column with items 120 wide.
                int calculatedColumns = Math.Max(1, (int)(actualWidth / RegStyleModel.ItemWidth));
                ItemActualWidth = (int)Math.Floor(actualWidth / calculatedColumns * 0.8);
                this.ChildCols = calculatedColumns;
            }
        }


        /// <summary>
        /// The default of 5 columns applies until the first measured width update.
        /// </summary>
        public static readonly DependencyProperty ChildColsProperty = DependencyProperty
           .Register("ChildCols", typeof(int), typeof(RegViewPanel),
           new PropertyMetadata(5));


        public int ChildCols
        {
            get { return (int)GetValue(ChildColsProperty); }
            set
            {
                SetValue(ChildColsProperty, value);
            }
        }

        /// <summary>
        /// The default of 240 matches the default RegStyleModel.ItemWidth until UpdateColumns
        /// computes a real value.
        /// </summary>
        public static readonly DependencyProperty ItemActualWidthProperty = DependencyProperty
                   .Register("ItemActualWidth", typeof(int), typeof(RegViewPanel),
                   new PropertyMetadata(240));


        public int ItemActualWidth
        {
            get { return (int)GetValue(ItemActualWidthProperty); }
            set
            {

                SetValue(ItemActualWidthProperty, value);
            }
        }



        #endregion




        protected override void CloseThis()
        {

            base.CloseThis();
            // Bindings are cleared after the base close logic runs, and the DataContext is nulled
            // so this panel no longer references the view model or its registers.
            BindingOperations.ClearAllBindings(this);
            this.DataContext = null;
        }
    }
}
