/*
 * Holds one table-comment entry, consisting of type, group, table name, comment and creation time.
 * Each property notifies through OnPropertyChanged when, and only when, its setter receives a
 * value different from the stored one.
 */
using SCADA.CommonLib.Data.DIL;
using System;

//Sqlite
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL.Sqlite;
using LocalDB.DBModel;

namespace LocalDB.DBModel
{
    public class Sys_Table_Comment : SCADA.CommonLib.ObservableObject
    {	
		/// <summary>
        /// Property caption 
        /// </summary>
        private long _ID;
        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _Type_Str;
        public string Type_Str
        {
            get { return _Type_Str; }
            set
            {
                if (value != _Type_Str)
                {
                    _Type_Str = value;
                    OnPropertyChanged("Type_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _Group_Str;
        public string Group_Str
        {
            get { return _Group_Str; }
            set
            {
                if (value != _Group_Str)
                {
                    _Group_Str = value;
                    OnPropertyChanged("Group_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _TableName_Str;
        public string TableName_Str
        {
            get { return _TableName_Str; }
            set
            {
                // Table names are compared as strings by content, so a case-only change such as
                // "Log" to "log" counts as a change and notifies.
                if (value != _TableName_Str)
                {
                    _TableName_Str = value;
                    OnPropertyChanged("TableName_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private object _Comment_Str;
        public object Comment_Str
        {
            get { return _Comment_Str; }
            set
            {
                // Comment_Str is typed object, so the guard compares references. Assigning an
                // equal comment held in a different string instance notifies again, while
                // reassigning the same instance does not.
                if (value != _Comment_Str)
                {
                    _Comment_Str = value;
                    OnPropertyChanged("Comment_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _CreateTime_Dt;
        public DateTime CreateTime_Dt
        {
            get { return _CreateTime_Dt; }
            set
            {
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
        }
    }
}
