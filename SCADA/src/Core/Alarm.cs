using System;

namespace SCADA
{
    /// <summary>
    /// 报警
    /// </summary>
    public class Alarm
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public string AlarmCode { get; set; }

        public string AlarmType { get; set; }

        public string Desc { get; set; }

        public int Level { get; set; }

        public DateTime TriggedTime { get; set; } = DateTime.Now;

        public DateTime? RecoverTime { get; set; }

        /// <summary>
        /// 报警是否已恢复
        /// </summary>
        public bool IsClosed => RecoverTime != null;

        long? _durationTicks;

        /// <summary>
        /// 持续时间(未恢复时计到当前)
        /// </summary>
        public long DurationTicks
        {
            get => _durationTicks ?? ((RecoverTime ?? DateTime.Now) - TriggedTime).Ticks;
            set => _durationTicks = value;
        }

        public TimeSpan Duration => TimeSpan.FromTicks(DurationTicks);

        public override string ToString()
        {
            return $"[{AlarmCode}]{Desc} {TriggedTime:yyyy-MM-dd HH:mm:ss}";
        }
    }

    /// <summary>
    /// 带触发对象的报警
    /// </summary>
    public class Alarm<T> : Alarm
    {
        public T Tag { get; set; }
    }

    public class AlarmTriggedEventArgs : EventArgs
    {
        public Alarm Alarm { get; set; }
    }
}
