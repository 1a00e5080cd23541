/*
 * Mirrors the two columns name and seq as object-typed properties. Each property notifies through
 * OnPropertyChanged whenever its setter receives a different reference.
 */
using SCADA.CommonLib.Data.DIL;

//Sqlite
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL.Sqlite;
using LocalDB.DBModel;

namespace LocalDB.DBModel
{
    public class sqlite_sequence : SCADA.CommonLib.ObservableObject
    {	
		/// <summary>
        /// Property caption 
        /// </summary>
        private object _name;
        public object name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("name");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private object _seq;
        public object seq
        {
            get { return _seq; }
            set
            {
                // Because seq is object, != compares references. Assigning the number 5 twice in
                // separate boxes notifies both times.
                if (value != _seq)
                {
                    _seq = value;
                    OnPropertyChanged("seq");
                }
            }
        }
    }
}
