/*
 * One chart point: the bin label, its sample count and its normal-curve height.
 */
namespace SCADA.CommonLib.CommonModel.SPC
{
    public class CpkChartPoint
    {
        public double Frequence { get; set; }
        public double NormDists { get; set; }
        public double Label { get; set; }
    }
}
