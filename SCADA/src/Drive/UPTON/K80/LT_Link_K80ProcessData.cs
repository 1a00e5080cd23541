/*
 * Holds the live readings of a running test (sensor type, pressure with its unit, stage, elapsed
 * test time and remaining time) as a bindable object that implements INotifyPropertyChanged. Each
 * setter compares the new value with its backing field. Only when they differ does it store the
 * value and then raise PropertyChanged with the property's name, so assigning an equal value is
 * silent.
 */
namespace SCADA.Drive.UPTON.K80
{
    public class LT_Link_K80ProcessData : System.ComponentModel.INotifyPropertyChanged
    {
        private LT_LinkSensorType _SensorType;
        private decimal _Press;
        private string _PressUnit;

        private string _Stage;
        private decimal _TestTime;
        private decimal _RemaindTime;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the name exactly as passed. With no subscribers the null
        /// check makes it do nothing, so setters can call it before any view binds.
        /// </summary>
        public void OnPropertyChanged(string propername)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propername));
        }

        public LT_LinkSensorType SensorType
        {
            get { return _SensorType; }
            set
            {
                // Equal values return early, which keeps repeated identical updates from firing
                // events.
                if (value != _SensorType)
                {
                    // The field is written before the event is raised, so a handler that reads
                    // SensorType already sees the new value.
                    _SensorType = value; OnPropertyChanged("SensorType");
                }
            }
        }

        public decimal Press
        {
            get { return _Press; }
            set
            {
                // Decimal equality ignores scale: with 1.5m stored, assigning 1.50m counts as
                // equal, so the old 1.5m stays and no event fires.
                if (value != _Press)
                {
                    _Press = value; OnPropertyChanged("Press");
                }
            }
        }

        public string PressUnit
        {
            get { return _PressUnit; }
            set
            {
                // String != compares content, so an equal string instance with the same characters
                // is ignored, while null and "" count as different.
                if (value != _PressUnit)
                {
                    _PressUnit = value; OnPropertyChanged("PressUnit");
                }
            }
        }

        public string Stage
        {
            get { return _Stage; }
            set
            {
                if (value != _Stage)
                {
                    _Stage = value; OnPropertyChanged("Stage");
                }
            }
        }

        public decimal TestTime
        {
            get { return _TestTime; }
            set
            {
                if (value != _TestTime)
                {
                    _TestTime = value; OnPropertyChanged("TestTime");
                }
            }
        }

        public decimal RemaindTime
        {
            get { return _RemaindTime; }
            set
            {
                if (value != _RemaindTime)
                {
                    _RemaindTime = value; OnPropertyChanged("RemaindTime");
                }
            }
        }
    }
}
