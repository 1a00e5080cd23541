/*
 * Computes descriptive and capability statistics for one sample set against an SPCConfig, plus a
 * histogram with a fitted normal curve for charting. The constructor stores the config, then
 * SetSource fills the mean, deviations and Cpk values. The bins are built only after that, because
 * GetNormDist reads Avg and StDev. Each bin becomes a CpkChartPoint in ChartPoints. CpkValue and
 * CpkLevel are recomputed on every read from CpkU and CpkL.
 */
using SCADA.CommonLib.CommonModel.SPC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SCADA.CommonLib.CommonModel.SPC
{
    public class SPCSimpleInfo : ObservableObject
    {
        public DateTime DateTime { get; set; }
        public SPCConfig Config { get; set; }

        [AutoViewProperty("平均值", StringFormat = "F2")]
        [ReadOnly(true)]
        public double Avg { get; private set; }

        private double[] _dataSource;

        public double Sum { get; private set; }

        [AutoViewProperty("极差", StringFormat = "F2")]
        [ReadOnly(true)]
        public double Range { get; private set; }

        [AutoViewProperty("样本数量")]
        [ReadOnly(true)]
        public int SampleSize { get; private set; }

        public List<CpkChartPoint> ChartPoints { get; private set; } = new List<CpkChartPoint>();

        public SPCSimpleInfo(IEnumerable<double> source, SPCConfig config)
        {
            Config = config;
            SetSource(source);

            var group = new List<CPKGroup>();
            // Twenty equal steps span the spec limits, but i runs from -2 to 20, giving 23 bins
            // labelled by their upper edge. Example: LowLimit 0 and HiLimit 20 give pitch 1, i =
            // -2 covers (-3, -2] and i = 20 covers (19, 20]. With the default infinite limits the
            // pitch is infinite.
            int count = 20;
            double pitch = (config.HiLimit - config.LowLimit) / count;
            group.Clear();
            for (int i = -2; i <= count; i++)
            {
                group.Add(new CPKGroup()
                {
                    GroupName = config.LowLimit + pitch * i,
                    GroupStartVale = config.LowLimit + pitch * (i - 1),
                    GroupEndValue = config.LowLimit + pitch * i
                });
            }

            // Opening the outer edges turns the first bin into (-inf, -2] and the last into (19,
            // inf) in that example, so every non-NaN sample falls into exactly one bin.
            group.First().GroupStartVale = double.NegativeInfinity;
            group.Last().GroupEndValue = double.PositiveInfinity;

            ChartPoints.Clear();

            foreach (var item in group)
            {
                // Counts against the original source sequence, enumerating it once per bin.
                item.Frequence = source.Count(t => item.IsGroupValue(t));
                // This is the density at the bin's upper edge and is not scaled by sample count or
                // bin width, so it sits on a different scale from Frequence.
                item.NORMDIST = GetNormDist(item.GroupName);

                ChartPoints.Add(new CpkChartPoint()
                {
                    Label = item.GroupName,
                    Frequence = item.Frequence,
                    NormDists = item.NORMDIST
                });
            }
        }

        public List<double> DataSource { get; private set; }



        void SetSource(IEnumerable<double> dataSource)
        {
            // Materialises the input once, so every statistic below uses one snapshot; DataSource
            // and _dataSource are separate copies of it.
            var source = dataSource.ToList();
            DataSource = source.ToList();
            _dataSource = source.ToArray();
            // On an empty source every statistic keeps its default of 0, so CpkValue reads 0.3 and
            // CpkLevel reads C.
            if (source.Any())
            {
                Avg = _dataSource.Average();

                // Example: values 1, 2 and 3 give Avg 2 and squared deviations summing to 2, so
                // StDev = sqrt(2/2) = 1 and StDevp = sqrt(2/3) ≈ 0.82. A single value gives 0/0,
                // so StDev is NaN.
                var n = _dataSource.Count();
                //样本标准差
                StDev = Math.Sqrt(_dataSource.Sum(t => Math.Pow((t - Avg), 2)) / (n - 1));
                //总体标准差
                StDevp = Math.Sqrt(_dataSource.Sum(t => Math.Pow((t - Avg), 2)) / (n));
                // With HiLimit 5, LowLimit -1 and the values above, CpkU = (5-2)/3 = 1 and CpkL =
                // (2+1)/3 = 1. Zero spread, or the NaN spread of a single sample, gives 0 on both
                // sides.
                CpkU = StDev == 0 || double.IsNaN(StDev) ? 0 : (Config.HiLimit - Avg) / (3 * StDev);
                CpkL = StDev == 0 || double.IsNaN(StDev) ? 0 : (Avg - Config.LowLimit) / (3 * StDev);
                OnPropertyChanged(nameof(Avg));
                OnPropertyChanged(nameof(StDev));
                OnPropertyChanged(nameof(StDevp));
                OnPropertyChanged(nameof(CpkU));
                OnPropertyChanged(nameof(CpkL));
                OnPropertyChanged(nameof(CpkValue));
                OnPropertyChanged(nameof(SampleSize));

                Sum = source.Sum();
                Range = source.Max() - source.Min();
                SampleSize = source.Count();

                OnPropertyChanged(nameof(Sum));
                OnPropertyChanged(nameof(Range));
                OnPropertyChanged(nameof(SampleSize));
            }
        }

        /// <summary>
        /// Normal probability density with mean Avg and deviation StDev; with Avg 2 and StDev 1,
        /// the value at 2 is 1/sqrt(2π) ≈ 0.399.
        /// </summary>
        private double GetNormDist(double value)
        {
            // Same zero-or-NaN guard as the Cpk values, returning 0 rather than dividing by a zero
            // spread.
            if (StDev == 0 || double.IsNaN(StDev))
            {
                return 0;
            }
            else return (Math.Pow(2.718281828459045, -1 * Math.Pow(value - Avg, 2) / (2 * StDev * StDev))) / (Math.Sqrt(2 * Math.PI) * StDev);
        }

        [DisplayName("样本标准差")]
        [ReadOnly(true)]
        public double StDev { get; private set; }
        [DisplayName("总体样本标准差")]
        [ReadOnly(true)]
        public double StDevp { get; private set; }
        [AutoViewProperty("上CPK", StringFormat = "F2")]
        [ReadOnly(true)]
        public double CpkU { get; private set; }
        public double UCL { get; private set; }
        public double LCL { get; private set; }
        [AutoViewProperty("下CPK", StringFormat = "F2")]
        [ReadOnly(true)]
        public double CpkL { get; private set; }
        [AutoViewProperty("CPK值", StringFormat = "F2")]
        [ReadOnly(true)]
        public double CpkValue
        {
            get
            {
                // Clamps the weaker side into [0.3, 2]: CpkU 1.5 and CpkL 0.9 give 0.9, and a
                // negative Cpk from a mean outside a limit reads 0.3.
                var min = Math.Min(CpkL, CpkU);
                if (min < 0.3)
                {
                    return 0.3;
                }
                else if (min > 2)
                {
                    return 2.0;
                }
                return min;
            }
        }
        [AutoViewProperty("CPK等级", ColumnSpan = 2)]
        public string CpkLevel
        {
            get
            {
                // Bands are tested on the clamped value with strict less-than, so 1.0 falls in A
                // and no input reads below 0.3.
                if (CpkValue < 0.67)
                    return "C(严重不足)";
                else if (CpkValue < 1)
                    return "B(能力不足)";
                else if (CpkValue < 1.33)
                    return "A(能力正常)";
                else if (CpkValue < 1.67)
                    return "A+(能力充足)";
                else return "A++(能力过剩)";
            }
        }
    }
}
