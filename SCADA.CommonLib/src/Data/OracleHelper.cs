using Oracle.ManagedDataAccess.Client;
using System.Data.Common;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// Oracle数据库操作类，参数以":"为前缀
    /// </summary>
    public class OracleHelper : BaseDataHelper
    {
        public OracleHelper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {
            return new OracleCommand();
        }

        public override DbConnection GetConnection()
        {
            return new OracleConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new OracleDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new OracleParameter(FiledNameQuote.WithPrefix(parameterName, ":"), value);
        }

        public override string GetParameterName(string parameterName)
        {
            return ":" + parameterName;
        }
    }
}
