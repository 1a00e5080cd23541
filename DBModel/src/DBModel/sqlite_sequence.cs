/*
 * Stores two values typed object behind properties that store the value and call the inherited
 * OnPropertyChanged with their name when the new value is unequal to the old one.
 */
using SCADA.CommonLib;

namespace DBModel
{
    public partial class sqlite_sequence : ObservableObject
    {
        private object _name;
        private object _seq;

        public object name
        {
            get { return _name; }
            set
            {
                // With object operands, != compares references, so a freshly boxed 5 assigned over
                // a stored boxed 5 counts as a change and raises the call again.
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("name");
                }
            }
        }

        public object seq
        {
            get { return _seq; }
            set
            {
                if (value != _seq)
                {
                    _seq = value;
                    OnPropertyChanged("seq");
                }
            }
        }
    }
}
