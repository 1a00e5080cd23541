/*
 * Describes one database connection as a bindable object. Each setter stores the value and raises
 * PropertyChanged only when it differs. GetDB turns the current fields into the matching BaseDB
 * implementation: Sqlite uses FilePath, Access uses FilePath and DataBaseName, and the server
 * types use DatabaseServer, DataBaseName, UserName and Password. ToString gives a one-line summary
 * with the password hidden.
 */
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Access;
using SCADA.CommonLib.Data.DIL.MSSql;
using SCADA.CommonLib.Data.DIL.MySql;
using SCADA.CommonLib.Data.DIL.NpgSql;
using SCADA.CommonLib.Data.DIL.Oracle;
using SCADA.CommonLib.Data.DIL.Sqlite;
using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 数据库配置
    /// </summary>
    public class DataBaseConfig : ObservableObject
    {
        private string _ResourceName;
        /// <summary>
        /// 资源名称
        /// </summary>
        public string ResourceName
        {
            get { return _ResourceName; }
            set
            {
                // Strings compare by value here, so reassigning the same text raises nothing.
                if (value != _ResourceName)
                {
                    _ResourceName = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        private bool _NeedReset;
        /// <summary>
        /// 需要重置
        /// </summary>
        public bool NeedReset
        {
            get { return _NeedReset; }
            set
            {
                if (value != _NeedReset)
                {
                    _NeedReset = value;
                    OnPropertyChanged("NeedReset");
                }
            }
        }

        private DatabaseType _DBType;
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DatabaseType DBType
        {
            get { return _DBType; }
            set
            {
                if (value != _DBType)
                {
                    _DBType = value;
                    OnPropertyChanged("DBType");
                }
            }
        }
        private string _FilePath;
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                if (value != _FilePath)
                {
                    // Backslashes become forward slashes, so "C:\db\a.db" is stored as
                    // "C:/db/a.db". The comparison above uses the raw value, so assigning that
                    // backslash form again still raises the change. Assigning null after a path
                    // was set throws here.
                    _FilePath = value.Replace("\\", "/");
                    OnPropertyChanged("FilePath");
                }
            }
        }
        private string _DatabaseServer;
        /// <summary>
        /// 服务器路径
        /// </summary>
        public string DatabaseServer
        {
            get { return _DatabaseServer; }
            set
            {
                if (value != _DatabaseServer)
                {
                    _DatabaseServer = value;
                    OnPropertyChanged("DatabaseServer");
                }
            }
        }
        private string _DataBaseName;
        /// <summary>
        /// 数据库名
        /// </summary>
        public string DataBaseName
        {
            get { return _DataBaseName; }
            set
            {
                if (value != _DataBaseName)
                {
                    _DataBaseName = value;
                    OnPropertyChanged("DataBaseName");
                }
            }
        }
        private string _UserName;
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }
        private string _Password;
        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }
        private string _Remark;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }


        /// <summary>
        ///  获取数据库连接
        /// </summary>
        /// <returns></returns>
        public BaseDB GetDB()
        {
            BaseDB db = null;
            switch (DBType)
            {
                // The full path is split into directory and file name; a relative FilePath
                // resolves against the process's current directory, so "data/a.db" run from C:/app
                // gives the directory C:/app/data and the name a.db.
                case DatabaseType.Sqlite: db = new SQLiteDB(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FilePath)), System.IO.Path.GetFileName(FilePath)); break;
                case DatabaseType.SqlServer: db = new SQLDB(DatabaseServer, DataBaseName, UserName, Password); break;
                case DatabaseType.MySql: db = new MySQLDB(DatabaseServer, DataBaseName, UserName, Password); break;
                case DatabaseType.Oracle: db = new OracleDB(DatabaseServer, DataBaseName, UserName, Password); break;
                // Access gets the whole FilePath plus only the file-name part of DataBaseName, so
                // "x/y.mdb" becomes "y.mdb".
                case DatabaseType.Access: db = new AccessDB(FilePath, System.IO.Path.GetFileName(DataBaseName), UserName, Password); break;
                case DatabaseType.NpgSql: db = new NpgSQLDB(DatabaseServer, DataBaseName, UserName, Password); break;
            }
            // Any DBType without a case above leaves db null, so callers get null rather than an
            // exception.
            return db;
        }

        /// <summary>
        /// 格式化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (DBType == DatabaseType.Sqlite)
            {
                // Sqlite summaries show only the file path, since GetDB uses none of the server or
                // credential fields for it.
                return string.Format("{0}:{1},{2}", ResourceName, DBType, FilePath);
            }
            else
            {
                // The password is shown as asterisks of its length, so "abc" becomes "***"; a null
                // password gives an empty field.
                return string.Format("{0}:{1},{2},{3},{4},{5}", ResourceName, DBType, DatabaseServer, DataBaseName, UserName, "".PadLeft(Password?.Length ?? 0, '*'));
            }
        }
    }
}
