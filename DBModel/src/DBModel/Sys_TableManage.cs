/*
 * Carries twenty-seven row values in private fields behind properties: numbers, strings, flags and
 * two timestamps. Every setter follows one guard: compare the incoming value with the field, and
 * only on a difference store it and call the inherited OnPropertyChanged with the property's name
 * as a literal. No property reads another's field, so nothing links them and they can be filled in
 * any order. The calls come out in the order the setters run.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
    public partial class Sys_TableManage : ObservableObject
    {
        /// <summary>
        /// Before any set, ID, OrgID_Int and ShowQuence_Int are 0, each string is null, each flag
        /// is false, and both timestamps are DateTime.MinValue.
        /// </summary>
        private long _ID;
        private int _OrgID_Int;
        private string _SubINV_Str;
        private string _TableName_Str;
        private string _TableComment_Str;
        private string _Type_Str;
        private string _ColumnFullName_Str;
        private string _ColumnName_Str;
        private string _ColumnComment_Str;
        private string _DataType_Str;
        private string _NormalDisplayName_Str;
        private string _SpecialDisplayName_Str;
        private bool _IsShow_Bit;
        private int _ShowQuence_Int;
        private string _DisplayFormat_Str;
        private bool _IsReadOnly_Bit;
        private bool _IsVisibility_Bit;
        private string _StyleKey_Str;
        private bool _IsUserColumn_Bit;
        private DateTime _ModifyTime_Dt;
        private string _ModifyUser_Str;
        private string _CreateUser_Str;
        private DateTime _CreateTime_Dt;
        private string _Remark_Str;
        private bool _IsEnable_Bit;
        private bool _IsActive_Bit;
        private bool _IsPhantom_Bit;

        public long ID
        {
            get { return _ID; }
            set
            {
                // Assigning the same ID again does nothing, so filling every property from a fresh
                // read raises calls only for values that actually changed.
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public int OrgID_Int
        {
            get { return _OrgID_Int; }
            set
            {
                // OrgID_Int is an int, unlike the long ID, so it holds values only up to
                // int.MaxValue (2147483647).
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
        }

        public string SubINV_Str
        {
            get { return _SubINV_Str; }
            set
            {
                // Strings are compared ordinally by content, not by reference: two different
                // string objects with equal text count as unchanged.
                if (value != _SubINV_Str)
                {
                    _SubINV_Str = value;
                    OnPropertyChanged("SubINV_Str");
                }
            }
        }

        public string TableName_Str
        {
            get { return _TableName_Str; }
            set
            {
                // Case matters: replacing "Table" with "TABLE" is a change and leads to
                // OnPropertyChanged("TableName_Str").
                if (value != _TableName_Str)
                {
                    _TableName_Str = value;
                    OnPropertyChanged("TableName_Str");
                }
            }
        }

        public string TableComment_Str
        {
            get { return _TableComment_Str; }
            set
            {
                if (value != _TableComment_Str)
                {
                    _TableComment_Str = value;
                    OnPropertyChanged("TableComment_Str");
                }
            }
        }

        public string Type_Str
        {
            get { return _Type_Str; }
            set
            {
                // Any text is accepted; this setter enforces no fixed set of values.
                if (value != _Type_Str)
                {
                    _Type_Str = value;
                    OnPropertyChanged("Type_Str");
                }
            }
        }

        public string ColumnFullName_Str
        {
            get { return _ColumnFullName_Str; }
            set
            {
                if (value != _ColumnFullName_Str)
                {
                    _ColumnFullName_Str = value;
                    OnPropertyChanged("ColumnFullName_Str");
                }
            }
        }

        public string ColumnName_Str
        {
            get { return _ColumnName_Str; }
            set
            {
                // Null and "" differ under this check, so switching between them is stored and
                // raises a call.
                if (value != _ColumnName_Str)
                {
                    _ColumnName_Str = value;
                    OnPropertyChanged("ColumnName_Str");
                }
            }
        }

        public string ColumnComment_Str
        {
            get { return _ColumnComment_Str; }
            set
            {
                if (value != _ColumnComment_Str)
                {
                    _ColumnComment_Str = value;
                    OnPropertyChanged("ColumnComment_Str");
                }
            }
        }

        public string DataType_Str
        {
            get { return _DataType_Str; }
            set
            {
                if (value != _DataType_Str)
                {
                    _DataType_Str = value;
                    OnPropertyChanged("DataType_Str");
                }
            }
        }

        public string NormalDisplayName_Str
        {
            get { return _NormalDisplayName_Str; }
            set
            {
                if (value != _NormalDisplayName_Str)
                {
                    _NormalDisplayName_Str = value;
                    OnPropertyChanged("NormalDisplayName_Str");
                }
            }
        }

        public string SpecialDisplayName_Str
        {
            get { return _SpecialDisplayName_Str; }
            set
            {
                // SpecialDisplayName_Str and NormalDisplayName_Str are separate fields; setting
                // one neither fills nor clears the other.
                if (value != _SpecialDisplayName_Str)
                {
                    _SpecialDisplayName_Str = value;
                    OnPropertyChanged("SpecialDisplayName_Str");
                }
            }
        }

        public bool IsShow_Bit
        {
            get { return _IsShow_Bit; }
            set
            {
                // IsShow_Bit starts false, so assigning false to a new instance is skipped; only
                // true stores the value and calls OnPropertyChanged.
                if (value != _IsShow_Bit)
                {
                    _IsShow_Bit = value;
                    OnPropertyChanged("IsShow_Bit");
                }
            }
        }

        public int ShowQuence_Int
        {
            get { return _ShowQuence_Int; }
            set
            {
                // Any int is accepted here, including zero and negatives; no range is enforced.
                if (value != _ShowQuence_Int)
                {
                    _ShowQuence_Int = value;
                    OnPropertyChanged("ShowQuence_Int");
                }
            }
        }

        public string DisplayFormat_Str
        {
            get { return _DisplayFormat_Str; }
            set
            {
                // Each setter's literal must match its property exactly, as "DisplayFormat_Str"
                // does here; a typo would still compile but would pass a name no property has.
                if (value != _DisplayFormat_Str)
                {
                    _DisplayFormat_Str = value;
                    OnPropertyChanged("DisplayFormat_Str");
                }
            }
        }

        public bool IsReadOnly_Bit
        {
            get { return _IsReadOnly_Bit; }
            set
            {
                if (value != _IsReadOnly_Bit)
                {
                    _IsReadOnly_Bit = value;
                    OnPropertyChanged("IsReadOnly_Bit");
                }
            }
        }

        public bool IsVisibility_Bit
        {
            get { return _IsVisibility_Bit; }
            set
            {
                // IsVisibility_Bit and IsShow_Bit are stored separately and never adjusted
                // together; setting one leaves the other as it was.
                if (value != _IsVisibility_Bit)
                {
                    _IsVisibility_Bit = value;
                    OnPropertyChanged("IsVisibility_Bit");
                }
            }
        }

        public string StyleKey_Str
        {
            get { return _StyleKey_Str; }
            set
            {
                if (value != _StyleKey_Str)
                {
                    _StyleKey_Str = value;
                    OnPropertyChanged("StyleKey_Str");
                }
            }
        }

        public bool IsUserColumn_Bit
        {
            get { return _IsUserColumn_Bit; }
            set
            {
                // Toggling false, then true, then false raises two calls, one for each actual
                // change.
                if (value != _IsUserColumn_Bit)
                {
                    _IsUserColumn_Bit = value;
                    OnPropertyChanged("IsUserColumn_Bit");
                }
            }
        }

        public DateTime ModifyTime_Dt
        {
            get { return _ModifyTime_Dt; }
            set
            {
                // DateTime != compares ticks and ignores Kind, so a Utc value and a Local value
                // with equal ticks count as the same, and the stored Kind is kept.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }

        public string ModifyUser_Str
        {
            get { return _ModifyUser_Str; }
            set
            {
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;
                    OnPropertyChanged("ModifyUser_Str");
                }
            }
        }

        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set
            {
                // Assigning null over a stored name counts as a change and is stored; the setter
                // does not reject null.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    OnPropertyChanged("CreateUser_Str");
                }
            }
        }

        public DateTime CreateTime_Dt
        {
            get { return _CreateTime_Dt; }
            set
            {
                // CreateTime_Dt and ModifyTime_Dt are independent; nothing here keeps one before
                // or after the other.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        public string Remark_Str
        {
            get { return _Remark_Str; }
            set
            {
                // There is no length limit or trimming; whatever string arrives, whitespace
                // included, is stored as is.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    OnPropertyChanged("Remark_Str");
                }
            }
        }

        public bool IsEnable_Bit
        {
            get { return _IsEnable_Bit; }
            set
            {
                // The field is written before the call, so anything the call runs that reads
                // IsEnable_Bit already sees the new value.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;
                    OnPropertyChanged("IsEnable_Bit");
                }
            }
        }

        public bool IsActive_Bit
        {
            get { return _IsActive_Bit; }
            set
            {
                // IsActive_Bit, IsEnable_Bit and IsPhantom_Bit can hold any combination; no setter
                // checks the others.
                if (value != _IsActive_Bit)
                {
                    _IsActive_Bit = value;
                    OnPropertyChanged("IsActive_Bit");
                }
            }
        }

        public bool IsPhantom_Bit
        {
            get { return _IsPhantom_Bit; }
            set
            {
                // Setting the flags one after another raises one call per changed flag, in
                // assignment order; unchanged flags add none.
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;
                    OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }
    }
}
