/*
 * Holds one row describing a table: a type, a group, a table name, an untyped comment and a
 * creation time. Each property reads its field directly. Each setter writes the field and passes
 * its own name to the inherited OnPropertyChanged only when the value is judged changed. Because
 * Comment_Str is typed object, its change test compares references rather than contents, unlike
 * the string properties.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class Sys_Table_Comment : ObservableObject
    {
        private long _ID;

        private string _Type_Str;

        private string _Group_Str;

        private string _TableName_Str;

        /// <summary>
        /// This is declared as object, so it accepts any value, such as a string, a boxed number or
        /// null.
        /// </summary>
        private object _Comment_Str;

        private DateTime _CreateTime_Dt;

        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (!(value == _ID))
                {
                    _ID = value;
                    base.OnPropertyChanged("ID");
                }
            }
        }

        public string Type_Str
        {
            get
            {
                return _Type_Str;
            }
            set
            {
                // String != compares content. Writing an equal type string again is skipped.
                if (value != _Type_Str)
                {
                    _Type_Str = value;
                    base.OnPropertyChanged("Type_Str");
                }
            }
        }

        public string Group_Str
        {
            get
            {
                return _Group_Str;
            }
            set
            {
                if (value != _Group_Str)
                {
                    _Group_Str = value;
                    base.OnPropertyChanged("Group_Str");
                }
            }
        }

        public string TableName_Str
        {
            get
            {
                return _TableName_Str;
            }
            set
            {
                if (value != _TableName_Str)
                {
                    _TableName_Str = value;
                    base.OnPropertyChanged("TableName_Str");
                }
            }
        }

        public object Comment_Str
        {
            get
            {
                return _Comment_Str;
            }
            set
            {
                // With both operands typed object, == compares references. A second boxed 5
                // assigned over a stored boxed 5 is a new reference, so it is stored and notifies.
                // Two equal strings held in separate instances behave the same way.
                if (!(value == _Comment_Str))
                {
                    _Comment_Str = value;
                    base.OnPropertyChanged("Comment_Str");
                }
            }
        }

        public DateTime CreateTime_Dt
        {
            get
            {
                return _CreateTime_Dt;
            }
            set
            {
                // Only Ticks are compared. A same-ticks value with a different Kind is ignored.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
                }
            }
        }
    }

}
