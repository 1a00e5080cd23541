/*
 * Observable SPC settings: sample group size, upper and lower spec limits, and tolerance range and
 * center. Each setter raises a change notification only when the value differs. Range and Center
 * are derived from the limits until a value is stored, after which the stored value wins. Changing
 * a limit raises no notification for Range or Center.
 */
using System;
using System.ComponentModel;

namespace SCADA.CommonLib.CommonModel.SPC
{
    public class SPCConfig : ObservableObject
    {
        private int _GroupSize = 5;

        [DisplayName("分组大小")]
        public int GroupSize
        {
            get { return _GroupSize; }
            set
            {
                if (value != _GroupSize)
                {
                    _GroupSize = value;
                    OnPropertyChanged(nameof(GroupSize));
                }
            }
        }

        /// <summary>
        /// Both limits default to infinities, so the derived Range is infinite and Center is NaN,
        /// since +inf plus -inf is NaN.
        /// </summary>
        private double _HiLimit = double.PositiveInfinity;

        [DisplayName("规格上线")]
        public double HiLimit
        {
            get { return _HiLimit; }
            set
            {
                if (value != _HiLimit)
                {
                    _HiLimit = value;
                    OnPropertyChanged(nameof(HiLimit));
                }
            }
        }

        private double _LowLimit = double.NegativeInfinity;

        [DisplayName("规格下线")]
        public double LowLimit
        {
            get { return _LowLimit; }
            set
            {
                if (value != _LowLimit)
                {
                    _LowLimit = value;
                    OnPropertyChanged(nameof(LowLimit));
                }
            }
        }
        private double? _Range;

        [DisplayName("公差幅度")]
        public double Range
        {
            // Example: limits 10 and 4 give 6. Once set, it never reverts to the derived value,
            // because the setter always stores a non-null double.
            get { return _Range == null ? Math.Abs(HiLimit - LowLimit) : _Range.Value; }
            set
            {
                // While _Range is null this comparison is true, so the first assignment always
                // stores and notifies, even if it equals the derived value.
                if (value != _Range)
                {
                    _Range = value;
                    OnPropertyChanged(nameof(Range));
                }
            }
        }

        private double? _Center;

        [DisplayName("公差中心")]
        public double Center
        {
            // Example: limits 10 and 4 give (10 + 4) / 2 = 7.
            get { return _Center == null ? (HiLimit + LowLimit) / 2.0 : _Center.Value; }
            set
            {
                if (value != _Center)
                {
                    _Center = value;
                    OnPropertyChanged(nameof(Center));
                }
            }
        }
    }
}
