/*
 * Connects the shared BaseDB contract to a Microsoft Access file over OLE DB and reads the file's
 * schema. Init stores the folder, file name and credentials, then builds the SO and so1 helpers
 * from the connection string that GetCnn assembles. The schema readers open a connection from so1
 * and read an OLE DB schema collection. They rename its columns to the names DtToList maps, then
 * keep the first result in a private property that later calls reuse. Procedure lists, comment
 * updates and per-view columns are not carried out for Access: they return empty lists, false or
 * null.
 */
using Microsoft.Data.SqlClient;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;

namespace SCADA.CommonLib.Data.DIL.Access
{
    public class AccessDB : BaseDB
    {
        AccessDBType _DBType;

        /// <summary>
        /// Construction delegates all setup to Init, so SO and so1 exist as soon as the object
        /// does.
        /// </summary>
        public AccessDB(string serverName, string dataBaseName, string sataBaseUserName, string dataBasePassWord)
        {
            Init(serverName, dataBaseName, sataBaseUserName, dataBasePassWord);
        }
        /// <summary>
        /// Setting DBType replaces both SO and so1 with new AccessHelper instances built from a
        /// fresh GetCnn call; code still holding the previous helpers keeps using them.
        /// </summary>
        public AccessDBType DBType
        {
            get => _DBType;
            set
            {
                _DBType = value;
                SO = new AccessHelper(GetCnn());
                so1 = new AccessHelper(GetCnn());
            }
        }

        public override DateTime? GetDate()
        {
            try
            {
                // Any failure is caught and yields null instead of an exception, including a
                // scalar that cannot be cast to DateTime.
                return (DateTime?)so1.ExecuteScalar("SELECT Now() AS [DateTime]").ReturnValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The parameters are a folder and a file rather than a server and a database: ServerName
        /// holds the folder and _dataBaseName the file, and GetCnn joins the two into the data
        /// source.
        /// </summary>
        public override void Init(string floderPath, string fileName, string userName, string passWord)
        {
            ServerName = floderPath;
            this._dataBaseName = fileName;
            this._DataBaseUserName = userName;
            this._DataBasePassWord = passWord;

            // The helpers are created only after the fields above are set, because GetCnn reads
            // them.
            this.SO = new AccessHelper(GetCnn());
            this.so1 = new AccessHelper(GetCnn());

            this.DatabaseInfo = fileName;
            this.DatabaseType = DatabaseType.Access;
        }


        protected override string GetCnn()
        {
            // ACE is the default and stays in use when the enumerator lists neither provider name.
            string bit64 = "Microsoft.ACE.OLEDB.12.0";
            string bit32 = "Microsoft.Jet.OLEDB.4.0";
            string mdbMode = bit64;
            // Each registered OLE DB provider appears as a row, and every field of every row is
            // compared with both names ignoring case. The break only leaves the field loop, so
            // later rows are still scanned and the last matching row decides: a row naming ACE
            // followed by one naming Jet leaves Jet.
            using (OleDbDataReader rootDataReader = OleDbEnumerator.GetRootEnumerator())
            {
                while (rootDataReader.Read())
                {
                    for (int i = 0; i < rootDataReader.FieldCount; i++)
                    {
                        if (rootDataReader.GetValue(i).ToString().ToUpper().Equals(bit64.ToUpper()))
                        { mdbMode = bit64; break; }
                        if (rootDataReader.GetValue(i).ToString().ToUpper().Equals(bit32.ToUpper()))
                        { mdbMode = bit32; break; }
                    }
                }
            }
            // Credentials are appended only when a user name is set. Example: folder D:\Db and
            // file a.mdb with no user give "Provider = Microsoft.ACE.OLEDB.12.0; Data Source =
            // D:\Db\a.mdb"; a null folder or file becomes empty before Path.Combine.
            if (string.IsNullOrEmpty(_DataBaseUserName))
            {
                return "Provider = " + mdbMode + "; Data Source = " + System.IO.Path.Combine(ServerName ?? "", this._dataBaseName ?? "");
            }
            else
            {
                return "Provider = " + mdbMode + "; Data Source = " + System.IO.Path.Combine(ServerName ?? "", this._dataBaseName ?? "")
                + ";User ID='" + _DataBaseUserName + "';"
                + "Database Password='" + _DataBasePassWord + "'";
            }
        }
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            return new List<ProduceParameterInfo>();
        }

        internal override List<ProduceInfo> GetProduces()
        {
            return new List<ProduceInfo>();
        }

        private List<ColumnInfo> TableColumns { get; set; }

        /// <summary>
        /// Column metadata comes from the OLE DB "Columns" collection. TABLE_NAME, DESCRIPTION and
        /// COLUMN_NAME are renamed to the names DtToList maps into ColumnInfo. A data_type column
        /// is added and filled from each row's numeric DATA_TYPE read as an OleDbType value. Only
        /// the first call queries the file.
        /// </summary>
        public override List<ColumnInfo> GetTableColumns()
        {
            if (TableColumns == null)
            {
                using (DbConnection dbConnection = so1.GetConnection())
                {
                    dbConnection.Open();
                    var dataTable = dbConnection.GetSchema("Columns");
                    dataTable.Columns["TABLE_NAME"].ColumnName = "table_name";
                    dataTable.Columns["DESCRIPTION"].ColumnName = "column_description";
                    dataTable.Columns["COLUMN_NAME"].ColumnName = "column_name";
                    dataTable.Columns.Add("data_type");
                    foreach (System.Data.DataRow dataRow in dataTable.Rows)
                    {
                        dataRow["data_type"] = (OleDbType)dataRow["DATA_TYPE"];
                    }
                    dbConnection.Close();
                    TableColumns = dataTable != null ? dataTable.DtToList<ColumnInfo>(true, null) : null;
                }
            }
            // A new list is returned on each call, so adding or removing entries leaves the cache
            // unchanged; the ColumnInfo objects themselves are shared.
            return TableColumns.Select(t => t).ToList();
        }

        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            var list = GetTableColumns();
            if (list == null) { return null; }
            // Matching ignores case, so "alarm" selects the columns of a table named "ALARM".
            return list.Where(t => t.TableName.Equals(tableName, System.StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private List<TableInfo> Tables { get; set; }

        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {
                using (DbConnection dbConnection = so1.GetConnection())
                {
                    dbConnection.Open();
                    // The fourth restriction filters TABLE_TYPE to "TABLE", leaving out system
                    // tables and views.
                    var dataTable = dbConnection.GetSchema("Tables", new[] { null, null, null, "TABLE" });
                    dataTable.Columns["TABLE_NAME"].ColumnName = "name";
                    dataTable.Columns["DESCRIPTION"].ColumnName = "description";
                    dbConnection.Close();
                    Tables = dataTable != null ? dataTable.DtToList<TableInfo>(true, null) : null;
                }
            }
            // Rows without a name are dropped from the returned copy while the cache still holds
            // them.
            return Tables.Where(t => !string.IsNullOrEmpty(t.Name)).Select(t => t).ToList();
        }


        private List<ColumnInfo> ViewColumns { get; set; }

        public override List<ColumnInfo> GetViewColumns()
        {
            if (ViewColumns == null)
            {
                // View columns reuse the full table-column list instead of a separate query,
                // filtered only to entries that have a column name.
                ViewColumns = this.GetTableColumns();
            }
            return ViewColumns.Where(t => !string.IsNullOrEmpty(t.ColumnName)).Select(t => t).ToList();
        }

        private List<TableInfo> Views { get; set; }

        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {
                using (DbConnection dbConnection = so1.GetConnection())
                {
                    dbConnection.Open();
                    // Views come from the OLE DB "Views" collection and are mapped into TableInfo
                    // the same way as tables.
                    var dataTable = dbConnection.GetSchema("Views");
                    dataTable.Columns["TABLE_NAME"].ColumnName = "name";
                    dataTable.Columns["DESCRIPTION"].ColumnName = "description";
                    dbConnection.Close();
                    Views = dataTable != null ? dataTable.DtToList<TableInfo>(true, null) : null;
                }
            }
            return Views.Where(t => !string.IsNullOrEmpty(t.Name)).Select(t => t).ToList();
        }




        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            // No statement is sent; the false value becomes the returned ExecuteResult.
            return false;
        }

        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            return false;
        }

        public override BaseTable CreateTable(string tableName)
        {
            // This overload passes "ID" as the id argument given to AccessTable.
            return new AccessTable("ID", this, tableName);
        }

        public override BaseTable CreateTable(string id, string tableName)
        {
            return new AccessTable(id, this, tableName);
        }

        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            // Unlike the parameterless overload, asking for a single view's columns returns null.
            return null;
        }
    }
}
