using SCADA.CommonLib;

namespace SCADA.CommonCtrl.SCADAUI.RegView
{
    /// <summary>
    /// 位寄存器值的显示文字: TrueFalse 为 True/False, CloseOpen 为 闭合/断开
    /// </summary>
    public enum BoolRegUIMode
    {
        TrueFalse,
        CloseOpen,
    }

    /// <summary>
    /// 寄存器查看控件的外观: 位寄存器为 1/0 时的颜色样式, 显示文字方式, 每项宽度
    /// </summary>
    public class RegStyleModel : ObservableObject
    {
        private ControlStyle _ActiveStyle = ControlStyle.Success;
        public ControlStyle ActiveStyle
        {
            get { return _ActiveStyle; }
            set
            {
                if (value != _ActiveStyle)
                {
                    _ActiveStyle = value;
                    OnPropertyChanged(nameof(ActiveStyle));
                }
            }
        }

        private ControlStyle _UnActiveStyle = ControlStyle.Default;
        public ControlStyle UnActiveStyle
        {
            get { return _UnActiveStyle; }
            set
            {
                if (value != _UnActiveStyle)
                {
                    _UnActiveStyle = value;
                    OnPropertyChanged(nameof(UnActiveStyle));
                }
            }
        }

        private BoolRegUIMode _BoolRegUIMode;
        public BoolRegUIMode BoolRegUIMode
        {
            get { return _BoolRegUIMode; }
            set
            {
                if (value != _BoolRegUIMode)
                {
                    _BoolRegUIMode = value;
                    OnPropertyChanged(nameof(BoolRegUIMode));
                }
            }
        }

        private double _ItemWidth = 200d;
        public double ItemWidth
        {
            get { return _ItemWidth; }
            set
            {
                if (value != _ItemWidth)
                {
                    _ItemWidth = value;
                    OnPropertyChanged(nameof(ItemWidth));
                }
            }
        }
    }
}
