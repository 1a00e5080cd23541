using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;

namespace SCADA_DAQ.Plugin.MachineUI.Alarm
{
    /// <summary>
    /// Wraps one EventAlarmModel for editing; Load copies the wrapped model's properties onto this object,
    /// Save copies this object's properties onto the wrapped model, and both always report success.
    /// </summary>
    public class EventAlarmViewModel
    {
        EventAlarmModel _eventAlarm;

        /// <summary>
        /// With this constructor the wrapped model stays null until something else sets it.
        /// </summary>
        public EventAlarmViewModel()
        {

        }
        public EventAlarmViewModel(EventAlarmModel eventAlarm) : this()
        {
            _eventAlarm = eventAlarm;
            Load();
        }

        public object Tag { get; set; }

        public TriggerModel TriggerModel { get; set; }
        public TriggerParameterViewModel TriggerParameter { get; set; }

        public bool Load()
        {
            _eventAlarm.ExpCopyTo(this);
            return true;
        }

        public bool Save()
        {
            this.ExpCopyTo(_eventAlarm);
            return true;
        }

    }
}
