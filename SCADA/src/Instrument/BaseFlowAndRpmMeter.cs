/*
 * Base for a device that reports supply frequency, rotational speed, rotor frequency, slip ratio,
 * flow and flow frequency as doubles. Each reading is a property that stores its value and raises
 * a property-changed notification only when the value differs, so bound views refresh once per
 * real change. The constructor stores the link and address, then describes one Double-typed listen
 * register per reading, each with a display label. This base reads nothing from the link itself;
 * derived classes supply the reading logic.
 */
using SCADA.Comm;
using SCADA.Drive;
using System;

namespace SCADA.Instrument
{
    /// <summary>
    /// Abstract, so only derived meter types are created; this base holds the readings and their
    /// register descriptions.
    /// </summary>
    public abstract class BaseFlowAndRpmMeter : BaseDevice
    {
        private double _Frequncy = 0;
        public double Frequncy
        {
            get => _Frequncy;
            set
            {
                // The inequality test keeps a repeated equal value from raising a notification;
                // NaN compares unequal to itself, so assigning NaN twice notifies both times.
                if (value != _Frequncy)
                {
                    _Frequncy = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _Rpm = 0;
        public double Rpm
        {
            get => _Rpm;
            set
            {
                if (value != _Rpm)
                {
                    _Rpm = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _RotorFrequency = 0;
        public double RotorFrequency
        {
            get => _RotorFrequency;
            set
            {
                if (value != _RotorFrequency)
                {
                    _RotorFrequency = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _SlipRatio = 0;
        public double SlipRatio
        {
            get => _SlipRatio;
            set
            {
                if (value != _SlipRatio)
                {
                    _SlipRatio = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _Flow = 0;

        public double Flow
        {
            get => _Flow;
            set
            {
                if (value != _Flow)
                {
                    _Flow = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _FlowFrequency = 0;
        public double FlowFrequency
        {
            get => _FlowFrequency;
            set
            {
                if (value != _FlowFrequency)
                {
                    _FlowFrequency = value;
                    OnPropertyChanged();
                }
            }
        }



        protected BaseFlowAndRpmMeter(IComm comm, int addr)
        {
            this.Comm = comm;
            this.DeviceAddress = addr;

            // Each register's key is the same quoted name used as its RegName, so a lookup by that
            // name finds the description; the annotation holds the label shown for the value, here
            // the supply frequency.
            this.ListenReg.Add("Frequency", new RegInfo
            {
                RegName = "Frequency",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "电源频率"
                }
            });

            this.ListenReg.Add("Rpm", new RegInfo
            {
                RegName = "Rpm",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "转速"
                }
            });

            this.ListenReg.Add("RotorFrequency", new RegInfo
            {
                RegName = "RotorFrequency",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "转子频率"
                }
            });

            this.ListenReg.Add("SlipRatio", new RegInfo
            {
                RegName = "SlipRatio",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "转差率"
                }
            });

            // The annotation gives the unit as cubic metres per hour, so Flow is expected in that
            // unit.
            this.ListenReg.Add("Flow", new RegInfo
            {
                RegName = "Flow",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "流量(立方米/小时)"
                }
            });

            this.ListenReg.Add("FlowFrequency", new RegInfo
            {
                RegName = "FlowFrequency",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Double,
                    Annotation = "流量频率"
                }
            });
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return null;
        }

    }
}
