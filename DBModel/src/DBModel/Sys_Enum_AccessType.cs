/*
 * Exposes four row values, two 64-bit numbers and two strings, through properties. Each one stores
 * a new value and calls the inherited OnPropertyChanged with its name only when the value differs
 * from the current one.
 */
using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_Enum_AccessType : ObservableObject
    {
        private long _ID;
        private long _AccessType_Int;
        private string _AccessTypeName_Str;
        private string _AccessRemark_Str;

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

        public long AccessType_Int
        {
            get { return _AccessType_Int; }
            set
            {
                // Typed long, so a value beyond int.MaxValue such as 3000000000 fits; assigning
                // the value already held raises nothing.
                if (value != _AccessType_Int)
                {
                    _AccessType_Int = value;
                    OnPropertyChanged("AccessType_Int");
                }
            }
        }

        public string AccessTypeName_Str
        {
            get { return _AccessTypeName_Str; }
            set
            {
                if (value != _AccessTypeName_Str)
                {
                    _AccessTypeName_Str = value;
                    OnPropertyChanged("AccessTypeName_Str");
                }
            }
        }

        public string AccessRemark_Str
        {
            get { return _AccessRemark_Str; }
            set
            {
                // Null assigned over null is equal and is skipped; null assigned over any text,
                // including an empty string, is a change.
                if (value != _AccessRemark_Str)
                {
                    _AccessRemark_Str = value;
                    OnPropertyChanged("AccessRemark_Str");
                }
            }
        }
    }
}
