/*
 * Holds one row's values as properties. Each setter compares the incoming value with its backing
 * field. Only when they differ does it store the value and then call the inherited
 * OnPropertyChanged with the property's name. No property reads another's field, so they can be
 * assigned in any order.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
    public partial class App_Model_Info : ObservableObject
    {
        /// <summary>
        /// Until a property is set, the numbers read 0, the strings read null and the date reads
        /// DateTime.MinValue.
        /// </summary>
        private long _ID;
        private int _OrgID_Int;
        private string _AppName_Str;
        private string _ModelCode_Str;
        private string _ModelDesc_Str;
        private string _Remark_Str;
        private DateTime _CreateTime_Dt;

        public long ID
        {
            get { return _ID; }
            set
            {
                // Because of this guard, assigning the current value, such as 0 to a fresh
                // instance, neither stores anything nor calls OnPropertyChanged.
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
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
        }

        public string AppName_Str
        {
            get { return _AppName_Str; }
            set
            {
                // String != compares contents ordinally, so "A" followed by "a" is a change, while
                // a second copy of "A" is not; null and an empty string count as different.
                if (value != _AppName_Str)
                {
                    _AppName_Str = value;
                    OnPropertyChanged("AppName_Str");
                }
            }
        }

        public string ModelCode_Str
        {
            get { return _ModelCode_Str; }
            set
            {
                if (value != _ModelCode_Str)
                {
                    _ModelCode_Str = value;
                    OnPropertyChanged("ModelCode_Str");
                }
            }
        }

        public string ModelDesc_Str
        {
            get { return _ModelDesc_Str; }
            set
            {
                if (value != _ModelDesc_Str)
                {
                    _ModelDesc_Str = value;
                    OnPropertyChanged("ModelDesc_Str");
                }
            }
        }

        public string Remark_Str
        {
            get { return _Remark_Str; }
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    OnPropertyChanged("Remark_Str");
                }
            }
        }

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
