/*
 * Holds a row with the same fields and the same change rule as SampleDeviceTable: organization and
 * sub-inventory numbers, line, device, barcode, test result code, create/modify data and a remark.
 * Each setter compares the new value with its field and, only when they differ, writes it and
 * passes the property name to the inherited OnPropertyChanged. The fields are independent of one
 * another, and none is filled in or checked by another setter.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class Sys_Column_Comment : ObservableObject
    {
        /// <summary>
        /// Starts at 0. Assigning 0 before any other value is ignored.
        /// </summary>
        private long _ID;

        private int _OrgID_Int;

        private int _SubINV_Int;

        private string _Line_Str;

        private string _DeviceID_Str;

        private string _BarCode_Str;

        /// <summary>
        /// This is a plain int with no allowed range enforced here.
        /// </summary>
        private int _TestResult_Int;

        private string _CreateUser_Str;

        private DateTime _CreateTime_Dt;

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
                // This guard stops redundant writes. A repeated equal ID makes no
                // OnPropertyChanged call.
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
                // Content comparison: an equal line string held in another instance is treated as
                // unchanged.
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
                    // The literal "BarCode_Str" uses a capital C, matching the property. Both must
                    // change together.
                    base.OnPropertyChanged("BarCode_Str");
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
                // Any integer change, including negative values, is stored and announced.
                if (!(value == _TestResult_Int))
                {
                    _TestResult_Int = value;
                    base.OnPropertyChanged("TestResult_Int");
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
                // DateTime != ignores Kind. A Utc value with the same ticks as the stored Local
                // value causes no update.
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
                if (value != _ModifyTime_Dt)
                {
                    // This is never set by other setters, so it stays DateTime.MinValue until a
                    // caller assigns it.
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
                // Null and the empty string are distinct here. Changing from one to the other
                // notifies.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    base.OnPropertyChanged("Remark_Str");
                }
            }
        }
    }

}
