/*
 * Names the kinds of operation a single simulation step performs.
 */
namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Simulation
{
    public enum SimlationStepType
    {
        Write,
        Sleep,
        Exit
    }
}
