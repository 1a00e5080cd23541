/*
 * Holds one row with three untyped values, tbl, idx and stat, each raising a change notification
 * through the inherited OnPropertyChanged when assigned a different value.
 */
using SCADA.CommonLib;

namespace LocalDB.DBModel
{
    /// <summary>
    ///  ORM 
    ///  Demo
    /// </summary>
    public class sqlite_stat1 : ObservableObject
    {
        private object _tbl;

        private object _idx;

        private object _stat;

        public object tbl
        {
            get { return _tbl; }
            set
            {
                // The values are object, so != compares references. Assigning a different string
                // instance with identical text still counts as a change and notifies.
                if (value != _tbl)
                {
                    _tbl = value;
                    this.OnPropertyChanged(nameof(tbl));
                }
            }
        }

        public object idx
        {
            get { return _idx; }
            set
            {
                if (value != _idx)
                {
                    _idx = value;
                    this.OnPropertyChanged(nameof(idx));
                }
            }
        }

        public object stat
        {
            get { return _stat; }
            set
            {
                if (value != _stat)
                {
                    _stat = value;
                    this.OnPropertyChanged(nameof(stat));
                }
            }
        }



    }
}
