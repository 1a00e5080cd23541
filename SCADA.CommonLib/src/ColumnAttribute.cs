using System;
namespace SCADA.CommonLib
{
    /// <summary>
    /// Specifies the details of a member's database column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ColumnAttribute : Attribute
    {
        private string _ColumnName;
        /// <summary>
        /// The parameterless form leaves Name null. Order defaults to 0 and IsComputed to false
        /// unless set by name.
        /// </summary>
        public ColumnAttribute()
        {
        }
        public ColumnAttribute(string name)
        {
            _ColumnName = name;
        }
        /// <summary>
        /// Gets or sets the name of the database column.
        /// </summary>
        public string Name
        {
            get
            {
                return _ColumnName;
            }
            set
            {
                _ColumnName = value;
            }
        }

        /// <summary>
        /// Gets or sets the ordinal of the column.
        /// </summary>
        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the database type of the column.
        /// </summary>
        public string TypeName
        {
            get;
            set;
        }
        /// <summary>
        /// These are plain values with no logic here. Their meaning comes only from the code that
        /// reads this attribute.
        /// </summary>
        public bool IsComputed
        {
            get;
            set;
        }
    }
}
