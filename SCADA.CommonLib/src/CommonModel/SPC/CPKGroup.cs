/*
 * Holds one histogram bin, with its sample count and curve height, for capability charts.
 */
namespace SCADA.CommonLib.CommonModel.SPC
{
    public class CPKGroup
    {
        public double GroupName { get; set; }
        public double GroupStartVale { get; set; }
        public double GroupEndValue { get; set; }
        public int Frequence { get; set; }

        public bool IsGroupValue(double value)
        {
            // The range is half-open (start, end], so a value on a shared edge counts only in the
            // lower bin.
            if (value > GroupStartVale && value <= GroupEndValue)
                return true;
            else
                return false;
        }

        public double NORMDIST { get; set; }
    }
}
