/*
 * Holds one power measurement as eight double properties. Each setter raises OnPropertyChanged
 * with its own property name, but only when the stored value actually changes. Writing the current
 * value again raises nothing.
 */
namespace SCADA.Instrument.InstrumentType.Power
{
    public class PoweMeterReuslt: InstrumentResponsePara
    {
        private double _Voltage;
        public double Voltage
        {
            get { return _Voltage; }
            set
            {
                // The change test uses double !=. Writing NaN over NaN raises the event every
                // time, because NaN never equals itself. Writing -0.0 over 0.0 raises nothing,
                // because the two compare equal.
                if (value != _Voltage)
                {
                    _Voltage = value;
                    // The string must match the property name exactly, so renaming the property
                    // means changing this literal too; the same holds for every setter here.
                    OnPropertyChanged("Voltage");
                }
            }
        }

        private double _Current;
        public double Current
        {
            get { return _Current; }
            set
            {
                if (value != _Current)
                {
                    _Current = value;
                    OnPropertyChanged("Current");
                }
            }
        }

        private double _Frequency;
        public double Frequency
        {
            get { return _Frequency; }
            set
            {
                if (value != _Frequency)
                {
                    _Frequency = value;
                    OnPropertyChanged("Frequency");
                }
            }
        }

        private double _Phase;
        public double Phase
        {
            get { return _Phase; }
            set
            {
                if (value != _Phase)
                {
                    _Phase = value;
                    OnPropertyChanged("Phase");
                }
            }
        }

        private double _ActivePower;
        public double ActivePower
        {
            get { return _ActivePower; }
            set
            {
                if (value != _ActivePower)
                {
                    _ActivePower = value;
                    OnPropertyChanged("ActivePower");
                }
            }
        }

        private double _ReactivePower;
        public double ReactivePower
        {
            get { return _ReactivePower; }
            set
            {
                if (value != _ReactivePower)
                {
                    _ReactivePower = value;
                    OnPropertyChanged("ReactivePower");
                }
            }
        }

        private double _Power;
        public double Power
        {
            get { return _Power; }
            set
            {
                if (value != _Power)
                {
                    _Power = value;
                    OnPropertyChanged("Power");
                }
            }
        }

        private double _PoweFactor;
        public double PoweFactor
        {
            get { return _PoweFactor; }
            set
            {
                if (value != _PoweFactor)
                {
                    _PoweFactor = value;
                    // The property and the event name are both spelled PoweFactor, so listeners
                    // must use that spelling.
                    OnPropertyChanged("PoweFactor");
                }
            }
        }


        /// <summary>
        /// The instrument is passed on to InstrumentResponsePara. All eight values start at 0, and
        /// these defaults raise no event.
        /// </summary>
        public PoweMeterReuslt(BaseInstrument instrument) : base(instrument)
        {
        }
    }
}
