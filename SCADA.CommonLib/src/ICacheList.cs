/*
 * Contract for a cache list identified by a settable string Key.
 */
namespace SCADA.CommonLib
{
    public interface ICacheList
    {
        string Key { get; set; }
    }
}
