/*
 * Detection stages in order, from None and Wait to DetectCompleted.
 */
namespace SCADA.CommonLib.CommonModel
{
    public enum DetectionStatus
    {
        None,
        Wait,
        Preparing,
        Detecting,
        DetectCompleted
    }
}
