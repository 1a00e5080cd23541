using MySql.Data.MySqlClient;
using System.Data.Common;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// MySQL/MariaDB数据库操作类
    /// </summary>
    public class MySQLHeleper : BaseDataHelper
    {
        public MySQLHeleper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {
            return new MySqlCommand();
        }

        public override DbConnection GetConnection()
        {
            return new MySqlConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new MySqlDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new MySqlParameter(FiledNameQuote.WithPrefix(parameterName, "@"), value);
        }

        public override string GetFiledName(string filedString)
        {
            return FiledNameQuote.Quote(filedString, "`", "`");
        }

        internal override string GetLastRowIdStr()
        {
            return ";select LAST_INSERT_ID()";
        }
    }
}
