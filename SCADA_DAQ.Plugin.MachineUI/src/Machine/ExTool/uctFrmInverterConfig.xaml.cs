/*
 * Provides a configuration form for an inverter. The constructor creates one InverterConfigModel
 * and shows it in Grid_Config through an AutoView. The button handler then picks a brand-specific
 * panel from the model's InverterModel value and publishes it through ConfigView, which raises
 * change notification for binding.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.MachineUI.ExTool.InverterTool;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    /// <summary>
    /// 变频器配置
    /// </summary>
    [UctMenu("变频器配置", Icon = "SwapVerticalCircleOutline")]
    public partial class UctFrmInverterConfig : BaseUctFrm
    {

        /// <summary>
        /// Holds the brand-specific panel; null means no panel is shown.
        /// </summary>
        private UserControl _ConfigView;
        /// <summary>
        /// 当前设置项内容
        /// </summary>
        public UserControl ConfigView
        {
            get
            {
                return this._ConfigView;
            }
            set
            {
                // Compares by reference, so assigning the current instance again raises no
                // notification.
                if (value != this._ConfigView)
                {
                    this._ConfigView = value;
                    base.OnPropertyChanged("ConfigView");
                }
            }
        }

        private InverterConfigModel _InverterConfig;
        /// <summary>
        /// 当前设置
        /// </summary>
        public InverterConfigModel InverterConfig
        {
            get
            {
                return _InverterConfig;
            }
            set
            {
                if (value != this._InverterConfig)
                {
                    this._InverterConfig = value;
                    base.OnPropertyChanged("InverterConfig");
                }
            }
        }


        public UctFrmInverterConfig()
        {
            InitializeComponent();
            // The model must exist before the next line, because AutoView is built from it.
            this.InverterConfig = new InverterConfigModel();

            this.Grid_Config.Children.Add(new AutoView(this.InverterConfig));

        }

        private void IconButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.InverterConfig.InverterModel == "Inovance")//汇川
            {
                // The panel gets the same model object that AutoView received.
                this.ConfigView = new InovanceConfig(this.InverterConfig);
            }
            else
            {
                // Any other value clears the panel, since == on strings is exact and
                // case-sensitive.
                this.ConfigView = null;
            }
        }
    }
}
