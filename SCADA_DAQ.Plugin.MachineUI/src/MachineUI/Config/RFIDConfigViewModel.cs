namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// RFID扫描器参数配置模型类
    /// </summary>
    class RFIDConfigViewModel
    {
    }





}
