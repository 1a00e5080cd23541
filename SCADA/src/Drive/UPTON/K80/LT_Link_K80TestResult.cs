/*
 * Carries one completed test result as a bindable object: group, timestamp, result type, work
 * mode, pressure and measured value with their units, and cycle count. Each property sits next to
 * its backing field. Each setter follows the same pattern: compare the incoming value with the
 * field, and only on a difference store it and then call OnPropertyChanged with the property's
 * name. Assigning the current value again leaves the object untouched.
 */
using System;

namespace SCADA.Drive.UPTON.K80
{
    public class LT_Link_K80TestResult: System.ComponentModel.INotifyPropertyChanged
    {
        private string _Group;
        public string Group
        {
            get { return _Group; }
            set
            {
                // Group starts as null. Assigning null again is skipped, but assigning "" counts
                // as a change and is stored.
                if (value != _Group)
                {
                    _Group = value; OnPropertyChanged("Group");
                }
            }
        }

        private DateTime _Timestamp;
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set
            {
                // DateTime equality compares only ticks and ignores Kind, so a Utc value with the
                // same ticks as the stored Local value counts as equal and the field keeps its
                // original Kind.
                if (value != _Timestamp)
                {
                    _Timestamp = value; OnPropertyChanged("Timestamp");
                }
            }
        }
        private LT_LinkResultType _ResultType;
        public LT_LinkResultType ResultType
        {
            get { return _ResultType; }
            set
            {
                if (value != _ResultType)
                {
                    _ResultType = value; OnPropertyChanged("ResultType");
                }
            }
        }

        private LT_Link_K80WorkModel _WorkMode;
        public LT_Link_K80WorkModel WorkMode
        {
            get { return _WorkMode; }
            set
            {
                if (value != _WorkMode)
                {
                    _WorkMode = value; OnPropertyChanged("WorkMode");
                }
            }
        }

        private decimal _Press;
        public decimal Press
        {
            get { return _Press; }
            set
            {
                if (value != _Press)
                {
                    _Press = value; OnPropertyChanged("Press");
                }
            }
        }

        private string _PressUnit;
        public string PressUnit
        {
            get { return _PressUnit; }
            set
            {
                if (value != _PressUnit)
                {
                    _PressUnit = value; OnPropertyChanged("PressUnit");
                }
            }
        }


        private decimal _Value;
        public decimal Value
        {
            get { return _Value; }
            set
            {
                // Decimal comparison ignores trailing zeros: with 2.5m stored, assigning 2.50m is
                // treated as equal, so the field keeps 2.5m and ToString still gives "2.5".
                if (value != _Value)
                {
                    _Value = value; OnPropertyChanged("Value");
                }
            }
        }

        private string _ValueUnit;
        public string ValueUnit
        {
            get { return _ValueUnit; }
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "kpa" to "kPa" is a
                // change and is stored.
                if (value != _ValueUnit)
                {
                    _ValueUnit = value; OnPropertyChanged("ValueUnit");
                }
            }
        }


        private int _CycleCount;
        public int CycleCount
        {
            get { return _CycleCount; }
            set
            {
                // Compared as plain integers, so resetting to the same count does nothing and any
                // other value, negatives included, is stored.
                if (value != _CycleCount)
                {
                    _CycleCount = value; OnPropertyChanged("CycleCount");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propername)
        {

        }
    }
}
