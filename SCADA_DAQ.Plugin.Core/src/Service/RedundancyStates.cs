namespace SCADA_DAQ.Plugin.Core.Service
{
    /// <summary>
    /// 冗余状态; sent by name to the other node as a text frame.
    /// </summary>
    public enum RedundancyStates
    {
        UnKnown,
        Running,
        Standby
    }
}
