/*
 * Holds the display settings for a boolean register view: which UI mode to use and which control
 * styles mark the active and inactive states. Each setter stores the value and raises a change
 * notification only when the value actually differs, so bound views refresh on real changes.
 */
using SCADA.CommonCtrl.SCADAUI.RegView;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    public class HMIConfigModel : ObservableObject
    {
        /// <summary>
        /// No initializer, so the mode starts at the enum's zero-valued member.
        /// </summary>
        private BoolRegUIMode _BoolRegUIMode;
        [AutoViewProperty("显示方式")]
        public BoolRegUIMode BoolRegUIMode
        {
            get { return _BoolRegUIMode; }
            set
            {
                // Assigning the current value again is ignored, so listeners are not notified
                // needlessly.
                if (value != _BoolRegUIMode)
                {
                    _BoolRegUIMode = value;
                    OnPropertyChanged("BoolRegUIMode");
                }
            }
        }

        /// <summary>
        /// Until set, the active state shows with the Success style.
        /// </summary>
        private ControlStyle _ActiveStyle = ControlStyle.Success;
        [AutoViewProperty("激活样式")]
        public ControlStyle ActiveStyle
        {
            get { return _ActiveStyle; }
            set
            {
                if (value != _ActiveStyle)
                {
                    _ActiveStyle = value;
                    OnPropertyChanged("ActiveStyle");
                }
            }
        }



        /// <summary>
        /// Until set, the inactive state falls back to the Default style.
        /// </summary>
        private ControlStyle _UnActiveStyle = ControlStyle.Default;
        [AutoViewProperty("非激活样式")]
        public ControlStyle UnActiveStyle
        {
            get { return _UnActiveStyle; }
            set
            {
                if (value != _UnActiveStyle)
                {
                    _UnActiveStyle = value;
                    OnPropertyChanged("UnActiveStyle");
                }
            }
        }

    }
}
