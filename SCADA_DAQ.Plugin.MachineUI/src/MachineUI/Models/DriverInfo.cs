/*
 * Declares an internal class that has no members.
 */
namespace SCADA_DAQ.Plugin.MachineUI.Models
{
    class DriverInfo
    {
    }
}
