/*
 * Wraps two row values, a long and a string, in properties that store a new value and pass their
 * own name to the inherited OnPropertyChanged only when it differs from the stored one.
 */
using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_User_Level : ObservableObject
    {
        private long _ID;
        private string _UserLevel_Str;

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

        public string UserLevel_Str
        {
            get { return _UserLevel_Str; }
            set
            {
                if (value != _UserLevel_Str)
                {
                    _UserLevel_Str = value;
                    OnPropertyChanged("UserLevel_Str");
                }
            }
        }
    }
}
