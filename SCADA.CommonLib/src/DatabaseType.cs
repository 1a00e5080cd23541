/*
 * Database kinds numbered 0 (Sqlite) to 5 (Access); each display text equals its member name.
 */
namespace SCADA.CommonLib
{
    public enum DatabaseType
    {
        [EnumDisplay("Sqlite")]
        Sqlite,
        [EnumDisplay("SqlServer")]
        SqlServer,
        [EnumDisplay("MySql")]
        MySql,
        [EnumDisplay("Oracle")]
        Oracle,
        [EnumDisplay("NpgSql")]
        NpgSql,
        [EnumDisplay("Access")]
        Access,
    }
}
