namespace SCADA.CommonLib
{
    /// <summary>
    /// Specifies the database table of a class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class TableAttribute : System.Attribute
    {
        private string _tableName;
        /// <summary>
        /// Name is fixed by the constructor. Schema is optional and stays null unless set. Only one
        /// is allowed per class.
        /// </summary>
        public TableAttribute(string name)
        {
            _tableName = name;
        }
        /// <summary>
        /// Gets the name of the database table.
        /// </summary>
        public string Name
        {
            get
            {
                return _tableName;
            }
        }

        public string Schema
        {
            get;
            set;
        }
    }
}
