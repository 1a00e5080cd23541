/*
 * Holds one row of product log data: organization and sub-inventory numbers, line, device,
 * barcode, model, a test result code, an index, a lot quantity, and create/modify user and time
 * stamps with a remark. Every property wraps a private field. Its setter writes the field and
 * passes the property name to the inherited OnPropertyChanged, and does both only when the new
 * value differs from the stored one. The setters are independent: none fills in timestamps, users
 * or counts for another field, so callers set each one themselves.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class App_Common_ProductLog : ObservableObject
    {
        /// <summary>
        /// The default is 0. A first assignment of 0 is seen as unchanged and produces no
        /// notification.
        /// </summary>
        private long _ID;

        private int _OrgID_Int;

        private int _SubINV_Int;

        private string _Line_Str;

        private string _DeviceID_Str;

        private string _BarCode_Str;

        private string _ProductModel_Str;

        /// <summary>
        /// This is a plain int with no allowed set of values. Any code the caller assigns is stored
        /// as is.
        /// </summary>
        private int _TestResult_Int;

        /// <summary>
        /// The field name ends in lower-case "int". The matching notification literal in the setter
        /// uses the same spelling.
        /// </summary>
        private int _Index_int;

        /// <summary>
        /// There is no range check. A lot quantity of 0 or a negative number is accepted.
        /// </summary>
        private int _LotQty_int;

        private string _CreateUser_Str;

        private DateTime _CreateTime_Dt;

        /// <summary>
        /// This is not updated by any other setter here. Changing another property leaves
        /// ModifyTime_Dt at whatever was last assigned, or at DateTime.MinValue.
        /// </summary>
        private DateTime _ModifyTime_Dt;

        private string _ModifyUser_Str;

        private string _Remark_Str;

        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // The equality guard means that writing the same ID again is a no-op for both the
                // field and the notification.
                if (!(value == _ID))
                {
                    _ID = value;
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

        public int SubINV_Int
        {
            get
            {
                return _SubINV_Int;
            }
            set
            {
                if (!(value == _SubINV_Int))
                {
                    _SubINV_Int = value;
                    base.OnPropertyChanged("SubINV_Int");
                }
            }
        }

        public string Line_Str
        {
            get
            {
                return _Line_Str;
            }
            set
            {
                // The string comparison is by content. Assigning "L1" when "L1" is stored does
                // nothing, while changing from null to "" counts as a change.
                if (value != _Line_Str)
                {
                    _Line_Str = value;
                    base.OnPropertyChanged("Line_Str");
                }
            }
        }

        public string DeviceID_Str
        {
            get
            {
                return _DeviceID_Str;
            }
            set
            {
                if (value != _DeviceID_Str)
                {
                    _DeviceID_Str = value;
                    base.OnPropertyChanged("DeviceID_Str");
                }
            }
        }

        public string BarCode_Str
        {
            get
            {
                return _BarCode_Str;
            }
            set
            {
                if (value != _BarCode_Str)
                {
                    _BarCode_Str = value;
                    base.OnPropertyChanged("BarCode_Str");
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

        public int TestResult_Int
        {
            get
            {
                return _TestResult_Int;
            }
            set
            {
                // The test result is compared by value only. Going from 0 to 1 and back to 0 calls
                // OnPropertyChanged twice.
                if (!(value == _TestResult_Int))
                {
                    _TestResult_Int = value;
                    base.OnPropertyChanged("TestResult_Int");
                }
            }
        }

        public int Index_int
        {
            get
            {
                return _Index_int;
            }
            set
            {
                if (!(value == _Index_int))
                {
                    _Index_int = value;
                    // Case matters in this literal. "Index_int" must keep the lower-case suffix to
                    // match the property name.
                    base.OnPropertyChanged("Index_int");
                }
            }
        }

        public int LotQty_int
        {
            get
            {
                return _LotQty_int;
            }
            set
            {
                if (!(value == _LotQty_int))
                {
                    _LotQty_int = value;
                    // The notification goes out only after the field is written, so a listener
                    // that reads LotQty_int inside the callback sees the new value.
                    base.OnPropertyChanged("LotQty_int");
                }
            }
        }

        public string CreateUser_Str
        {
            get
            {
                return _CreateUser_Str;
            }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    base.OnPropertyChanged("CreateUser_Str");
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
                // The comparison looks at Ticks only. Two DateTime values with equal ticks but a
                // different Kind count as equal, so the Kind already stored is kept.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        public DateTime ModifyTime_Dt
        {
            get
            {
                return _ModifyTime_Dt;
            }
            set
            {
                // There is no check that ModifyTime_Dt is on or after CreateTime_Dt. Any value is
                // stored.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    base.OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }

        public string ModifyUser_Str
        {
            get
            {
                return _ModifyUser_Str;
            }
            set
            {
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;
                    base.OnPropertyChanged("ModifyUser_Str");
                }
            }
        }

        public string Remark_Str
        {
            get
            {
                return _Remark_Str;
            }
            set
            {
                // Null, empty and whitespace remarks are all distinct values under string !=.
                // Switching between any two of them stores the new one and notifies.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    base.OnPropertyChanged("Remark_Str");
                }
            }
        }
    }

}
