/*
 * Data carrier describing one device run-state transition, pairing old and new states with timing
 * and a reason; it holds no logic.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    public class DeviceRunStateChangedEventArgs
    {
        public String NodeId { get; set; }
        public String DeviceId { get; set; }
        public String OldStateId { get; set; }
        public DateTime OldStateTriggedTime { get; set; }
        public String NewStateId { get; set; }
        public DeviceRunState DeviceRunState { get; set; }
        /// <summary>
        /// Defaults to local time at construction, so it has a value even when never assigned.
        /// </summary>
        public DateTime TriggeredTime { get; set; } = DateTime.Now;
        public DeviceRunState? OldRunState { get; set; }
        public String Reason { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
