using System.Data.Common;
using System.Data.SQLite;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// SQLite数据库操作类
    /// </summary>
    public class SQLiteHelper : BaseDataHelper
    {
        public SQLiteHelper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {
            return new SQLiteCommand();
        }

        public override DbConnection GetConnection()
        {
            return new SQLiteConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new SQLiteDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new SQLiteParameter(FiledNameQuote.WithPrefix(parameterName, "@"), value);
        }

        public override string GetFiledName(string filedString)
        {
            return FiledNameQuote.Quote(filedString, "[", "]");
        }

        internal override string GetLastRowIdStr()
        {
            return ";select last_insert_rowid()";
        }
    }

    /// <summary>
    /// 字段名加引号及参数名加前缀
    /// </summary>
    internal static class FiledNameQuote
    {
        /// <summary>
        /// 只给普通标识符加引号，"1"、"*"、表达式及已加引号的名称原样返回
        /// </summary>
        public static string Quote(string name, string open, string close)
        {
            if (string.IsNullOrEmpty(name) || char.IsDigit(name[0]))
            {
                return name;
            }
            foreach (var c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    return name;
                }
            }
            return open + name + close;
        }

        /// <summary>
        /// 参数名缺少前缀时补上，SQL中的占位符与参数名保持一致
        /// </summary>
        public static string WithPrefix(string parameterName, string prefix)
        {
            if (string.IsNullOrEmpty(parameterName) || parameterName.StartsWith(prefix) || parameterName[0] == ':' || parameterName[0] == '@' || parameterName[0] == '?')
            {
                return parameterName;
            }
            return prefix + parameterName;
        }
    }
}
