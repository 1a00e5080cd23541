namespace LocalDB.DBSchema
{
    /// <summary>
    /// 存储过程
    /// </summary>
    public class SP
    {
        
    }
}
