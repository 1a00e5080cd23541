/*
 * Holds three untyped values, tbl, idx and stat, each behind a property. Each setter writes its
 * field and passes the property name to the inherited OnPropertyChanged when the new value is a
 * different reference. Because every field is typed object, equal contents in separate instances
 * still count as changes.
 */
using SCADA.CommonLib;


namespace DBModel
{
    public partial class sqlite_stat1 : ObservableObject
    {
        /// <summary>
        /// This is typed object, so it accepts any value, including null. Null is also the starting
        /// value.
        /// </summary>
        private object _tbl;

        private object _idx;

        private object _stat;

        public object tbl
        {
            get
            {
                return _tbl;
            }
            set
            {
                // This is reference comparison. Assigning a new string or boxed number equal in
                // content to the stored one still stores it and notifies. Assigning null over null
                // does not.
                if (!(value == _tbl))
                {
                    _tbl = value;
                    base.OnPropertyChanged("tbl");
                }
            }
        }

        public object idx
        {
            get
            {
                return _idx;
            }
            set
            {
                if (!(value == _idx))
                {
                    _idx = value;
                    base.OnPropertyChanged("idx");
                }
            }
        }

        public object stat
        {
            get
            {
                return _stat;
            }
            set
            {
                // The stat value is compared by reference like the other two fields, not by
                // content.
                if (!(value == _stat))
                {
                    _stat = value;
                    base.OnPropertyChanged("stat");
                }
            }
        }
    }

}
