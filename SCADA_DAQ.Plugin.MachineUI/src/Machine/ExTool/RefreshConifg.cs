/*
 * Holds a single auto-refresh flag as a bindable setting, notifying listeners only when the flag
 * actually flips.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    class RefreshConifg : ObservableObject
    {
        private bool _AutoRefresh;

        /// <summary>
        /// 是否自动刷新
        /// </summary>
        [AutoViewProperty("自动刷新")]
        public bool AutoRefresh { get => _AutoRefresh; set { if (value != _AutoRefresh) { _AutoRefresh = value; OnPropertyChanged(nameof(AutoRefresh)); } } }
    }
}
