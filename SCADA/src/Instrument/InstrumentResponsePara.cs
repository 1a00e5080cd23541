/*
 * Base for parsed instrument responses, tied to the instrument that produced them. Assigning
 * ErrorMsg also writes a debug line naming the instrument, the response type and the link info, so
 * Instrument and its Comm must be non-null.
 */
using SCADA.Drive;

namespace SCADA.Instrument
{
    public abstract class InstrumentResponsePara : BaseNotifyPropertyChanged
    {
        public BaseInstrument Instrument { get; set; }
        public InstrumentResponsePara(BaseInstrument instrument)
        {
            this.Instrument = instrument;
        }

        /// <summary>
        /// 检测时间
        /// </summary>
        public double TestTime { get; set; }

        public MeasureResult Resutl { get; set; }

        private string _errorMsg;
        public string ErrorMsg
        {
            get => _errorMsg;
            set
            {
                _errorMsg = value;
                ScadaExtersion.PrintDebugLine($"[{this.Instrument}({this.GetType()})({this.Instrument.Comm.CommInfo})] {_errorMsg}");
            }
        }

    }
}
