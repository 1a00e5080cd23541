/*
 * Defines plain data holders for the database layer: column and table metadata, stored procedure
 * descriptions, a value-and-message pair for SQL results, and a field name/value pair used both as
 * a filter and as an update value. TableInfo raises property change notifications so bound views
 * refresh when a name or description changes. UpdateItem converts its value on read, so callers
 * can pass booleans, enums or null and still get a value a database parameter can carry.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Text.Json.Serialization;

namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// Null members are left out when this object is serialized with Newtonsoft.Json, so a column
    /// without a default value produces no DefaultValue entry.
    /// </summary>
    [Newtonsoft.Json.JsonObject(ItemNullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public class ColumnInfo
    {
        /// <summary>
        /// The Column attributes name the database result columns that match each property, and
        /// AutoViewProperty gives the caption shown for each property.
        /// </summary>
        [AutoViewProperty("表名")]
        [Column("Table_name")]
        public string TableName { get; set; }
        //  列名:ColumnName 字段:COLUMN_NAME
        [AutoViewProperty("列名")]
        [Column("Column_name")]
        public string ColumnName { get; set; }
        [AutoViewProperty("数据类型")]
        [Column("Data_type")]
        public string DataType { get; set; }
        [AutoViewProperty("可为空")]       
        [Column("Is_nullable")]  
        public bool IsNullable { get; set; }
        [AutoViewProperty("默认值")]
        [Column("DefaultValue")]  
        public string DefaultValue { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, and the DefaultValue attribute records the
        /// same value, so a column with no description still has a usable value.
        /// </summary>
        [AutoViewProperty("列描述")]
        [Column("Column_description")]
        [System.ComponentModel.DefaultValue("")]
        public string ColumnDescription { get; set; } = "";
        /// <summary>
        /// Gives the qualified form used in SQL: table Device and column Name give Device.Name.
        /// </summary>
        public override string ToString()
        {
            return $"{TableName}.{ColumnName}";
        }
    }

    class ProduceInfo
    {
        public string name { get; set; }
        public string description { get; set; } = "";
    }

    class ProduceParameterInfo
    {
        public string ProduceName { get; set; }
        public string ParameterName { get; set; }
        public string data_type { get; set; }
        public bool Is_nullable { get; set; }
        public string description { get; set; } = "";
    }


    /// <summary>
    /// 选择过滤对象
    /// </summary>
    [Obsolete("请用UpdateItem取代", true)]
    public class SelectFilterItem : UpdateItem
    {
        /// <summary>
        /// 过滤对
        /// </summary>
        /// <param name="FiledName">过滤字段</param>
        /// <param name="FiledValue">过滤值</param>
        public SelectFilterItem(string FiledName, object FiledValue) : base(FiledName, FiledValue)
        {

        }
    }

    /// <summary>
    /// SQL返回值
    /// </summary>
    public class SQLReturn
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 返回对象
        /// </summary>
        public object ReturnValue { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        /// <param name="value">返回值</param>
        /// <param name="message">错误信息</param>
        public SQLReturn(object value, string message)
        {
            ReturnValue = value;
            ErrorMessage = message;
        }
    }

    /// <summary>
    /// 数据表
    /// </summary>
    public class TableInfo : ObservableObject
    {
        private string _Name;

        /// <summary>
        /// 数据表名称
        /// </summary>
        [System.ComponentModel.DisplayName("表名")]
        public string Name
        {
            get { return this._Name; }
            set
            {
                // The change event fires only when the value really differs, so assigning the same
                // name twice raises it once.
                if (value != this._Name)
                {
                    this._Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        [System.ComponentModel.DisplayName("描述")]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        private string _Description = "";
    }

    /// <summary>
    /// 字段名称和值
    /// </summary>
    public class UpdateItem
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string FiledName { get; set; }

        /// <summary>
        /// Starts as DBNull.Value so an item that was never given a value still maps to a database
        /// NULL.
        /// </summary>
        private object _filedValue = DBNull.Value;
        /// <summary>
        /// 字段的值
        /// </summary>
        public object FiledValue
        {
            // The value is converted on every read, not on write: null becomes DBNull.Value, a
            // bool becomes 1 or 0, and an enum becomes its int value; anything else is returned
            // unchanged. An item built with true therefore returns 1.
            get
            {
                if (_filedValue == null)
                {
                    return DBNull.Value;
                }
                if (_filedValue is bool b)
                {
                    return b == true ? 1 : 0;
                }
                else if (_filedValue is Enum e)
                {
                    return (int)_filedValue;
                }
                else
                {
                    return _filedValue;
                }
            }
            set => _filedValue = value;
        }

        /// <summary>
        /// 筛选对对象
        /// </summary>
        /// <param name="filedName">筛选字段名称</param>
        /// <param name="filedValue">筛选字段值</param>
        public UpdateItem(string filedName, object filedValue)
        {
            this.FiledName = filedName;
            this.FiledValue = filedValue;
        }

        public override string ToString()
        {
            // Uses the converted value, so an item named Flag holding false prints as Flag:0.
            return $"{FiledName}:{FiledValue}";
        }
    }
}
