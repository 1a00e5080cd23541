/*
 * Wraps one register record for display and picks, once at construction, the group label it is
 * listed under. RegViewPanelViewModel groups its collection view by this label through the
 * RegShowKind property name.
 */
using SCADA;
using SCADA.CommonCtrl.SCADAUI.RegView;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Uct
{
    public class RegViewInfo : ObservableObject
    {
        public RegViewInfo()
        {
        }

        public RegViewInfo(RegInfo regInfo)
        {
            RegInfo = regInfo;
            // Bit-area registers and Switch02 view types are checked first, so they get the Bool
            // label even when their RegKind is Value, Memnory or Hold. A register that matches no
            // branch keeps a null label.
            if (regInfo.RegArea?.RegDataType == RegDataType.Bit ||
                regInfo?.Comment.ViewType == RegViewType.Switch02)
            {
                RegShowKind = RegKind.Bool.Display();
            }
            else if (regInfo.RegKind == RegKind.Value)
            {
                RegShowKind = RegKind.Value.Display();
            }
            else if (regInfo.RegKind == RegKind.Memnory)
            {
                RegShowKind = RegKind.Memnory.Display();
            }
            else if (regInfo.RegKind == RegKind.Hold)
            {
                RegShowKind = RegKind.Hold.Display();
            }
        }
        private string _RegShowKind;

        /// <summary>
        /// The label text serves as the group key, and a change is raised only when the text
        /// actually differs.
        /// </summary>
        public string RegShowKind
        {
            get { return _RegShowKind; }
            set
            {
                if (value != _RegShowKind)
                {
                    _RegShowKind = value;
                    OnPropertyChanged(nameof(RegShowKind));
                }
            }
        }


        private RegInfo _RegInfo;

        public RegInfo RegInfo
        {
            get { return _RegInfo; }
            set
            {
                if (value != _RegInfo)
                {
                    _RegInfo = value;
                    OnPropertyChanged(nameof(RegInfo));
                }
            }
        }



    }
}
