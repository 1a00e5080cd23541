/*
 * Holds one row of detection data: organization and sub-inventory numbers, a station code, product
 * and part barcodes, a collection time, create/modify users and times, a synced flag and a remark.
 * Each field is exposed through a property whose setter updates the field and then passes the
 * property name to the inherited OnPropertyChanged. Unchanged assignments are skipped entirely.
 * The setters do not depend on each other, so, for example, setting CollectTime_Dt does not touch
 * CreateTime_Dt, and changing any field leaves IsSynced_Bit as it was.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class App_MES_Detection : ObservableObject
    {
        /// <summary>
        /// ID
        /// </summary>
        private long _ID;

        /// <summary>
        /// 组织机构ID
        /// </summary>
        private int _OrgID_Int;

        /// <summary>
        /// 子仓库ID
        /// </summary>
        private int _SubINV_Int;

        /// <summary>
        /// 工位编码
        /// </summary>
        private string _StationCode_Str;

        /// <summary>
        /// 产品条码
        /// </summary>
        private string _ProductBarcode_Str;

        /// <summary>
        /// 部品条码
        /// </summary>
        private string _PartBarcode_Str;

        /// <summary>
        /// 采集时间
        /// </summary>
        private DateTime _CollectTime_Dt;

        /// <summary>
        /// 创建人工号
        /// </summary>
        private string _CreateUser_Str;

        /// <summary>
        /// 创建时间
        /// </summary>
        private DateTime _CreateTime_Dt;

        /// <summary>
        /// 修改时间
        /// </summary>
        private DateTime _ModifyTime_Dt;

        /// <summary>
        /// 修改人工号
        /// </summary>
        private string _ModifyUser_Str;

        /// <summary>
        /// 是否已同步
        /// </summary>
        private bool _IsSynced_Bit;

        /// <summary>
        /// 备注
        /// </summary>
        private string _Remark_Str;

        /// <summary>
        /// ID
        /// </summary>
        public long ID
        {
            // The getter returns the stored field directly and does no lookup or conversion.
            get
            {
                return _ID;
            }
            set
            {
                // The change test happens before the write. Assigning the ID that is already held
                // makes no call to OnPropertyChanged.
                if (!(value == _ID))
                {
                    _ID = value;
                    base.OnPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// 组织机构ID
        /// </summary>
        public int OrgID_Int
        {
            get
            {
                return _OrgID_Int;
            }
            set
            {
                // This is a plain int comparison. The value 0 is both the default and a valid
                // assignment, and assigning it to a fresh instance does not notify.
                if (!(value == _OrgID_Int))
                {
                    _OrgID_Int = value;
                    base.OnPropertyChanged("OrgID_Int");
                }
            }
        }

        /// <summary>
        /// 子仓库ID
        /// </summary>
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
                    // The field is written before the notification, so handlers read the new
                    // value.
                    _SubINV_Int = value;
                    base.OnPropertyChanged("SubINV_Int");
                }
            }
        }

        /// <summary>
        /// 工位编码
        /// </summary>
        public string StationCode_Str
        {
            get
            {
                return _StationCode_Str;
            }
            set
            {
                // Content comparison: an equal station code from another string instance is
                // ignored, while null and "" are treated as different.
                if (value != _StationCode_Str)
                {
                    _StationCode_Str = value;
                    base.OnPropertyChanged("StationCode_Str");
                }
            }
        }

        /// <summary>
        /// 产品条码
        /// </summary>
        public string ProductBarcode_Str
        {
            get
            {
                return _ProductBarcode_Str;
            }
            set
            {
                if (value != _ProductBarcode_Str)
                {
                    _ProductBarcode_Str = value;
                    // The literal must stay identical to the property name. It is the only link
                    // between this setter and the name listeners receive.
                    base.OnPropertyChanged("ProductBarcode_Str");
                }
            }
        }

        /// <summary>
        /// 部品条码
        /// </summary>
        public string PartBarcode_Str
        {
            get
            {
                return _PartBarcode_Str;
            }
            set
            {
                // The part barcode is not compared with ProductBarcode_Str. Equal or empty values
                // are stored as given.
                if (value != _PartBarcode_Str)
                {
                    _PartBarcode_Str = value;
                    base.OnPropertyChanged("PartBarcode_Str");
                }
            }
        }

        /// <summary>
        /// 采集时间
        /// </summary>
        public DateTime CollectTime_Dt
        {
            get
            {
                return _CollectTime_Dt;
            }
            set
            {
                // DateTime != checks Ticks only. Replacing a stored Local time with a Utc time of
                // equal ticks is skipped, so the stored Kind does not change.
                if (value != _CollectTime_Dt)
                {
                    _CollectTime_Dt = value;
                    base.OnPropertyChanged("CollectTime_Dt");
                }
            }
        }

        /// <summary>
        /// 创建人工号
        /// </summary>
        public string CreateUser_Str
        {
            get
            {
                return _CreateUser_Str;
            }
            set
            {
                // Any string is accepted, including null. The setter does no format or length
                // check.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    base.OnPropertyChanged("CreateUser_Str");
                }
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime_Dt
        {
            get
            {
                return _CreateTime_Dt;
            }
            set
            {
                // There is no ordering rule against CollectTime_Dt or ModifyTime_Dt. Each
                // timestamp is stored independently.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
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
                    // Nothing here sets this field when other properties change. It holds
                    // DateTime.MinValue until a caller assigns it.
                    _ModifyTime_Dt = value;
                    base.OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }

        /// <summary>
        /// 修改人工号
        /// </summary>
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
                    // This works like the other string setters: a null-to-empty or empty-to-null
                    // change counts and notifies.
                    _ModifyUser_Str = value;
                    base.OnPropertyChanged("ModifyUser_Str");
                }
            }
        }

        /// <summary>
        /// 是否已同步
        /// </summary>
        public bool IsSynced_Bit
        {
            get
            {
                return _IsSynced_Bit;
            }
            set
            {
                // Starts false. Assigning false to a new instance does nothing, and only a
                // true-to-false or false-to-true switch notifies.
                if (!(value == _IsSynced_Bit))
                {
                    _IsSynced_Bit = value;
                    base.OnPropertyChanged("IsSynced_Bit");
                }
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark_Str
        {
            get
            {
                return _Remark_Str;
            }
            set
            {
                // The remark is compared by content, so writing the same text again makes no
                // notification call.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    base.OnPropertyChanged("Remark_Str");
                }
            }
        }
    }

}
