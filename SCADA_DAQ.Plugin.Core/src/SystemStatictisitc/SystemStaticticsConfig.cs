/*
 * Holds one editable interval, in seconds according to its view label, with a default of 60. The
 * property is named UpdateInterval while its backing field is _ReportSelfInterval, and
 * notifications use the property name.
 */
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.SystemStatictisitc
{
    public class SystemStaticticsConfig : ObservableObject
    {
        [AutoViewProperty("更新间隔(s)",Icon = "Material.TimerSandEmpty")]
        public  int UpdateInterval
        {
            set
            {
                if (value != _ReportSelfInterval)
                {
                    _ReportSelfInterval = value;
                    OnPropertyChanged("UpdateInterval");
                }
            }
            get
            {
                return _ReportSelfInterval;
            }
        }
        int _ReportSelfInterval = 60;
    }
}
