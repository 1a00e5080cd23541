/*
 * Keeps seven row values in private fields behind properties. Every setter writes its field and
 * passes its own name, as a string literal, to the inherited OnPropertyChanged, but only when the
 * incoming value differs from the stored one.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
    public partial class Base_NGCode : ObservableObject
    {
        private long _ID;
        private int _OrgID_Int;
        private string _NGCode_Str;
        private string _NGType_Str;
        private string _NGDesc_Str;
        private string _Remark_Str;
        private DateTime _CreateTime_Dt;

        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    // The compiler does not tie this literal to the property, so renaming a
                    // property needs the matching string changed in the same setter.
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

        public string NGCode_Str
        {
            get { return _NGCode_Str; }
            set
            {
                // Compared by text: setting the same code twice calls OnPropertyChanged only the
                // first time, while a change in letter case alone counts as a change.
                if (value != _NGCode_Str)
                {
                    _NGCode_Str = value;
                    OnPropertyChanged("NGCode_Str");
                }
            }
        }

        public string NGType_Str
        {
            get { return _NGType_Str; }
            set
            {
                if (value != _NGType_Str)
                {
                    _NGType_Str = value;
                    OnPropertyChanged("NGType_Str");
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
                    OnPropertyChanged("NGDesc_Str");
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
                // DateTime inequality compares ticks only, so a value with the same ticks but a
                // different Kind is treated as unchanged and is not stored.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
        }
    }
}
