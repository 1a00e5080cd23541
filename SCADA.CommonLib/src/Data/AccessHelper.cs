/*
 * Supplies OLE DB command, connection, adapter and parameter objects to BaseDataHelper, so the
 * shared data-access code runs against OLE DB sources built from the stored connection string.
 */
using System.Data.Common;
using System.Data.OleDb;
using DbCommand = System.Data.Common.DbCommand;
using DbConnection = System.Data.Common.DbConnection;
using DbDataAdapter = System.Data.Common.DbDataAdapter;
using DbParameter = System.Data.Common.DbParameter;

namespace SCADA.CommonLib.Data
{
    public class AccessHelper : BaseDataHelper
    {
        public AccessHelper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {

            return new OleDbCommand();
        }

        public override DbConnection GetConnection()
        {
            // Each call returns a new, unopened connection built from ConnectString.
            return new OleDbConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {

            return new OleDbDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new OleDbParameter(parameterName, value);
        }

        /// <summary>
        /// The returned text starts with a semicolon so it can be appended to an insert statement,
        /// and the appended query then reads back the identity value that the insert generated.
        /// </summary>
        internal override string GetLastRowIdStr()
        {
            return ";SELECT  @@IDENTITY";
        }
    }
}
