/*
 * Holds one product log record as an object whose values can be watched by any listener through
 * the OnPropertyChanged method inherited from ObservableObject. Each private field backs one
 * public property. Every setter compares the incoming value with the stored one, writes the field
 * only when they differ, and then calls OnPropertyChanged with the property's own name. Nothing
 * here reads or writes the database; filling and saving instances is left to callers.
 */
using System;
using SCADA.CommonLib;

namespace LocalDB.DBModel
{
    /// <summary>
    ///  ORM 
    /// App_Common_ProductLog
    /// </summary>
    public class App_Common_ProductLog : ObservableObject
    {
        /// <summary>
        /// Like every field here, _ID starts at its type's default until a setter assigns it: 0 for
        /// numbers, null for strings and DateTime.MinValue for dates. A freshly created instance
        /// therefore reports 0 as its ID.
        /// </summary>
        private long _ID;
        /// <summary>
        /// 组织编号
        /// </summary>
        private int _OrgID_Int;
        /// <summary>
        /// 子库编号
        /// </summary>
        private int _SubINV_Int;
        /// <summary>
        ///  NVARCHAR(50), 产线
        /// </summary>
        private string _Line_Str;
        /// <summary>
        ///  NVARCHAR(50), 
        /// </summary>
        private string _DeviceID_Str;
        /// <summary>
        ///  NVARCHAR(50), 产品条码
        /// </summary>
        private string _BarCode_Str;
        /// <summary>
        ///  NVARCHAR(50), 产品型号
        /// </summary>
        private string _ProductModel_Str;
        /// <summary>
        /// 测试结果
        /// </summary>
        private int _TestResult_Int;
        /// <summary>
        ///  NVARCHAR(50), NG代码
        /// </summary>
        private string _NGDesc_Str;
        /// <summary>
        ///  INT  
        /// </summary>
        private int _Index_int;
        /// <summary>
        ///  INT 
        /// </summary>
        private int _LotQty_int;
        /// <summary>
        ///  NVARCHAR(50), 创建者
        /// </summary>
        private string _CreateUser_Str;
        /// <summary>
        /// 创建时间
        /// </summary>
        private DateTime _CreateTime_Dt;
        /// <summary>
        /// _ModifyTime_Dt stays at DateTime.MinValue on a new instance, so assigning any real time
        /// to ModifyTime_Dt raises a notification.
        /// </summary>
        private DateTime _ModifyTime_Dt;
        /// <summary>
        /// 修改者
        /// </summary>
        private string _ModifyUser_Str;
        /// <summary>
        /// 备注
        /// </summary>
        private string _Remark_Str;

        public long ID
        {
            get { return _ID; }
            set
            {
                // The inequality check skips both the write and the notification when the value is
                // unchanged: setting ID to 42 twice raises one notification, not two.
                if (value != _ID)
                {
                    _ID = value;
                    // The field is written before the notification, so a handler that reads ID
                    // back sees the new value. nameof keeps the reported name in step if the
                    // property is renamed.
                    this.OnPropertyChanged(nameof(ID));
                }
            }
        }

        public int OrgID_Int
        {
            get { return _OrgID_Int; }
            set
            {
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    this.OnPropertyChanged(nameof(OrgID_Int));
                }
            }
        }

        public int SubINV_Int
        {
            get { return _SubINV_Int; }
            set
            {
                if (value != _SubINV_Int)
                {
                    _SubINV_Int = value;
                    this.OnPropertyChanged(nameof(SubINV_Int));
                }
            }
        }

        public string Line_Str
        {
            get { return _Line_Str; }
            set
            {
                // string != compares text, not instances, so two separately built strings with the
                // same characters count as equal and raise nothing. null and "" are different, so
                // changing a new instance's null Line_Str to "" does notify.
                if (value != _Line_Str)
                {
                    _Line_Str = value;
                    this.OnPropertyChanged(nameof(Line_Str));
                }
            }
        }

        public string DeviceID_Str
        {
            get { return _DeviceID_Str; }
            set
            {
                if (value != _DeviceID_Str)
                {
                    _DeviceID_Str = value;
                    this.OnPropertyChanged(nameof(DeviceID_Str));
                }
            }
        }

        public string BarCode_Str
        {
            get { return _BarCode_Str; }
            set
            {
                if (value != _BarCode_Str)
                {
                    _BarCode_Str = value;
                    this.OnPropertyChanged(nameof(BarCode_Str));
                }
            }
        }

        public string ProductModel_Str
        {
            get { return _ProductModel_Str; }
            set
            {
                if (value != _ProductModel_Str)
                {
                    _ProductModel_Str = value;
                    this.OnPropertyChanged(nameof(ProductModel_Str));
                }
            }
        }

        /// <summary>
        /// TestResult_Int takes any int; the setter applies no range or code check, so whatever
        /// value the caller gives is stored.
        /// </summary>
        public int TestResult_Int
        {
            get { return _TestResult_Int; }
            set
            {
                if (value != _TestResult_Int)
                {
                    _TestResult_Int = value;
                    this.OnPropertyChanged(nameof(TestResult_Int));
                }
            }
        }

        public string NGDesc_Str
        {
            get { return _NGDesc_Str; }
            set
            {
                if (value != _NGDesc_Str)
                {
                    _NGDesc_Str = value;
                    this.OnPropertyChanged(nameof(NGDesc_Str));
                }
            }
        }

        public int Index_int
        {
            get { return _Index_int; }
            set
            {
                if (value != _Index_int)
                {
                    _Index_int = value;
                    this.OnPropertyChanged(nameof(Index_int));
                }
            }
        }

        public int LotQty_int
        {
            get { return _LotQty_int; }
            set
            {
                if (value != _LotQty_int)
                {
                    _LotQty_int = value;
                    this.OnPropertyChanged(nameof(LotQty_int));
                }
            }
        }

        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    this.OnPropertyChanged(nameof(CreateUser_Str));
                }
            }
        }

        public DateTime CreateTime_Dt
        {
            get { return _CreateTime_Dt; }
            set
            {
                // DateTime != compares only the tick count and ignores Kind. Assigning the same
                // instant tagged Utc instead of Local, with the same ticks, leaves the field and
                // its old Kind unchanged and raises nothing.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    this.OnPropertyChanged(nameof(CreateTime_Dt));
                }
            }
        }

        public DateTime ModifyTime_Dt
        {
            get { return _ModifyTime_Dt; }
            set
            {
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    this.OnPropertyChanged(nameof(ModifyTime_Dt));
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
                    this.OnPropertyChanged(nameof(ModifyUser_Str));
                }
            }
        }

        /// <summary>
        /// Remark_Str, like the other string properties, accepts null and text of any length; the
        /// setter enforces no size.
        /// </summary>
        public string Remark_Str
        {
            get { return _Remark_Str; }
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    this.OnPropertyChanged(nameof(Remark_Str));
                }
            }
        }



    }
}
