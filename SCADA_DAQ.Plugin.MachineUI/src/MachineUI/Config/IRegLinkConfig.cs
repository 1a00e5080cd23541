namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 关联设备寄存器的配置(触发任务、简易看板): 所属分组、启用、关联的设备
    /// </summary>
    public interface IRegLinkConfig
    {
        string GroupName { get; set; }

        bool IsEnable { get; set; }

        string MachineId { get; set; }
    }
}
