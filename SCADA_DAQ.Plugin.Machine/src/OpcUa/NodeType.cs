/*
 * Four node kinds, valued one to four in declared order.
 */
namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    public enum NodeType
    {
        Scada = 1,

        Channel = 2,

        Device = 3,

        Measure = 4

    }
}
