/*
 * Chooses between two Access database formats, Access03 (0) and Access07 (1).
 */
namespace SCADA.CommonLib.Data.DIL.Access
{
    /// <summary>
    /// Access数据库类型
    /// </summary>
    public enum AccessDBType
    {
        Access03,
        Access07
    }
}
