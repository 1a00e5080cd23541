/*
 * Holds one row of named-parameter settings: text keys, several decimal values, a group size, a
 * unit and a creation time. Each value sits in a private field and is read and written through a
 * property of the same name. Each setter stores the new value and passes the property's own name
 * to the inherited OnPropertyChanged, but only when the value differs from the stored one. No
 * setter reads or changes any other field, so nothing here keeps the high, low and center values
 * or the two axis bounds in any order. Until assigned, fields keep their type defaults: 0, null or
 * DateTime.MinValue.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class App_CPK_Parameters : ObservableObject
    {
        /// <summary>
        /// Starts at 0. Assigning 0 to a fresh instance therefore counts as no change: nothing is
        /// stored and OnPropertyChanged is not called.
        /// </summary>
        private long _ID;

        private int _OrgID_Int;

        private string _AppName_Str;

        private string _ProductModel_Str;

        private string _ProjectName_Str;

        private string _ParameterName_Str;

        /// <summary>
        /// The decimal setters compare by numeric value. If 1.0m is stored and 1.00m is assigned,
        /// that counts as no change, so the stored value keeps its one-digit scale and no call is
        /// made.
        /// </summary>
        private decimal _HighLimit_Dec;

        private decimal _LowLimit_Dec;

        private decimal _CenterLimit_Dec;

        /// <summary>
        /// Any int is accepted, including 0 and negative values. The setter does no range check.
        /// </summary>
        private int _GroupSize_Int;

        private string _Unit_Str;

        /// <summary>
        /// Until assigned this holds DateTime.MinValue, which is what a reader sees on an instance
        /// built in code and never filled.
        /// </summary>
        private DateTime _CreateTime_Dt;

        private decimal _YAxisMaxVal_Dec;

        private decimal _YAxisMinVal_Dec;

        private decimal _CPL_Dec;

        private decimal _CPU_Dec;

        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // Both the store and the notification are skipped when the value is unchanged.
                // Assigning 42 twice in a row calls OnPropertyChanged once, not twice.
                if (!(value == _ID))
                {
                    _ID = value;
                    // This literal must match the property name exactly, including case. If the
                    // property is renamed and this string is not, listeners receive a name that no
                    // property has.
                    base.OnPropertyChanged("ID");
                }
            }
        }

        public int OrgID_Int
        {
            get
            {
                return _OrgID_Int;
            }
            set
            {
                if (!(value == _OrgID_Int))
                {
                    _OrgID_Int = value;
                    base.OnPropertyChanged("OrgID_Int");
                }
            }
        }

        public string AppName_Str
        {
            get
            {
                return _AppName_Str;
            }
            set
            {
                // String != compares content, so an equal string held in a different instance
                // counts as no change. Null and the empty string are different values, so
                // switching between them stores the new value and notifies.
                if (value != _AppName_Str)
                {
                    _AppName_Str = value;
                    base.OnPropertyChanged("AppName_Str");
                }
            }
        }

        public string ProductModel_Str
        {
            get
            {
                return _ProductModel_Str;
            }
            set
            {
                if (value != _ProductModel_Str)
                {
                    _ProductModel_Str = value;
                    base.OnPropertyChanged("ProductModel_Str");
                }
            }
        }

        public string ProjectName_Str
        {
            get
            {
                return _ProjectName_Str;
            }
            set
            {
                if (value != _ProjectName_Str)
                {
                    _ProjectName_Str = value;
                    base.OnPropertyChanged("ProjectName_Str");
                }
            }
        }

        public string ParameterName_Str
        {
            get
            {
                return _ParameterName_Str;
            }
            set
            {
                if (value != _ParameterName_Str)
                {
                    _ParameterName_Str = value;
                    base.OnPropertyChanged("ParameterName_Str");
                }
            }
        }

        public decimal HighLimit_Dec
        {
            get
            {
                return _HighLimit_Dec;
            }
            set
            {
                // There is no comparison with LowLimit_Dec or CenterLimit_Dec. A high value below
                // the low value is stored exactly as given.
                if (value != _HighLimit_Dec)
                {
                    _HighLimit_Dec = value;
                    base.OnPropertyChanged("HighLimit_Dec");
                }
            }
        }

        public decimal LowLimit_Dec
        {
            get
            {
                return _LowLimit_Dec;
            }
            set
            {
                if (value != _LowLimit_Dec)
                {
                    _LowLimit_Dec = value;
                    base.OnPropertyChanged("LowLimit_Dec");
                }
            }
        }

        public decimal CenterLimit_Dec
        {
            get
            {
                return _CenterLimit_Dec;
            }
            set
            {
                // The change test uses numeric equality. Assigning 5.000m over a stored 5m is
                // skipped, so the scale of the value already held is kept.
                if (value != _CenterLimit_Dec)
                {
                    _CenterLimit_Dec = value;
                    base.OnPropertyChanged("CenterLimit_Dec");
                }
            }
        }

        public int GroupSize_Int
        {
            get
            {
                return _GroupSize_Int;
            }
            set
            {
                // There is no minimum. A group size of 0 or -5 is stored and announced like any
                // other value.
                if (!(value == _GroupSize_Int))
                {
                    _GroupSize_Int = value;
                    base.OnPropertyChanged("GroupSize_Int");
                }
            }
        }

        public string Unit_Str
        {
            get
            {
                return _Unit_Str;
            }
            set
            {
                if (value != _Unit_Str)
                {
                    _Unit_Str = value;
                    base.OnPropertyChanged("Unit_Str");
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
                // DateTime != compares only Ticks and ignores Kind. Assigning a Utc value with the
                // same ticks as a stored Local value is treated as no change, so the old Kind
                // stays.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        public decimal YAxisMaxVal_Dec
        {
            get
            {
                return _YAxisMaxVal_Dec;
            }
            set
            {
                // This is not checked against YAxisMinVal_Dec. A maximum set below the minimum is
                // kept as given.
                if (value != _YAxisMaxVal_Dec)
                {
                    _YAxisMaxVal_Dec = value;
                    base.OnPropertyChanged("YAxisMaxVal_Dec");
                }
            }
        }

        public decimal YAxisMinVal_Dec
        {
            get
            {
                return _YAxisMinVal_Dec;
            }
            set
            {
                if (value != _YAxisMinVal_Dec)
                {
                    _YAxisMinVal_Dec = value;
                    base.OnPropertyChanged("YAxisMinVal_Dec");
                }
            }
        }

        public decimal CPL_Dec
        {
            get
            {
                return _CPL_Dec;
            }
            set
            {
                if (value != _CPL_Dec)
                {
                    _CPL_Dec = value;
                    // The notification name is the literal "CPL_Dec". It must be changed together
                    // with the property name.
                    base.OnPropertyChanged("CPL_Dec");
                }
            }
        }

        public decimal CPU_Dec
        {
            get
            {
                return _CPU_Dec;
            }
            set
            {
                // This uses the same numeric-equality test as the other decimal setters. Trailing
                // zeros alone never trigger a store or a notification.
                if (value != _CPU_Dec)
                {
                    _CPU_Dec = value;
                    base.OnPropertyChanged("CPU_Dec");
                }
            }
        }
    }

}
