using System;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.Machine.TriggerTask;

namespace SCADA_DAQ.Plugin.Machine.DTO
{
    /// <summary>
    /// 设备运行信息
    /// </summary>
    public class MachineRunInfo
    {
        public string GroupName { get; set; }
        public string Desc { get; set; }
        public string DeviceID { get; set; }
        public string MachineType { get; set; }
        public string CommWay { get; set; }
        public object CommParameter { get; set; }
        public string ProtoclType { get; set; }
        public string DeviceAddress { get; set; }
        public string TargetDevice { get; set; }
        public int PackageCount { get; set; }
        public ConnectStates ConnectState { get; set; }
        public int TagCount { get; set; }
        public int? PollRate { get; set; }
        public int? ScanPeriod { get; set; }
        public DateTime? LastValueChangeTime { get; set; }
        public bool? Simulated { get; set; }
        public bool? IsAlarmed { get; set; }
        public DeviceRunState DeviceRunState { get; set; }
        public string LastScanSuccessTime { get; set; }
    }

    /// <summary>
    /// 数据转发任务运行信息
    /// </summary>
    public class DataTransmitRunInfo
    {
        public DataTransmitConfigRunInfo Config { get; set; }
        public DataTransmitMonitor Monitor { get; set; }
    }

    public class DataTransmitConfigRunInfo
    {
        public string GroupName { get; set; }
        public bool IsEnable { get; set; }
        public string TransmitTask { get; set; }
        public bool OutputMessage { get; set; }
        public string SrcChannel { get; set; }
        public string DstChannel { get; set; }
        public string SrcComInfo { get; set; }
        public string DstComInfo { get; set; }
    }

    /// <summary>
    /// 数据库同步任务运行信息
    /// </summary>
    public class DatabaseSyncRunInfo
    {
        public DataBaseSyncConfigRunInfo Config { get; set; }
        public TriggerTaskMonitor Monitor { get; set; }
    }

    public class DataBaseSyncConfigRunInfo
    {
        public string GroupName { get; set; }
        public bool IsEnable { get; set; }
        public string TaskName { get; set; }
        public string SrcDatabase { get; set; }
        public string SrcTableName { get; set; }
        public string DstDatabase { get; set; }
        public string DstTableName { get; set; }
        public DatabaseSyncTriggerConfingRunInfo TriggerConfig { get; set; }
    }

    public class DatabaseSyncTriggerConfingRunInfo
    {
        public string TriggerModel { get; set; }
        public string TriggerParameter { get; set; }
    }
}
