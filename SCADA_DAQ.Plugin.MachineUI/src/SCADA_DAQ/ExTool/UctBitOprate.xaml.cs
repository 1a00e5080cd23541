/*
 * A WPF control shows one register record and turns each of its five button clicks into one bit
 * operation on that record, with no state of its own beyond the record.
 */
using System.Windows;
using System.Windows.Controls;
using SCADA.Drive;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// UctBitOprate.xaml 的交互逻辑
    /// </summary>
    public partial class UctBitOprate : UserControl
    {
        public RegInfo RegInfo { get; set; }
        public UctBitOprate()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binds the register for display and for every click handler. The parameterless
        /// constructor leaves RegInfo unset, so this constructor or an assigned property must come
        /// first.
        /// </summary>
        public UctBitOprate(RegInfo reg) : this()
        {
            DataContext = reg;
            RegInfo = reg;
        }
        private void Btn_Set_Click(object sender, RoutedEventArgs e)
        {
            RegInfo.SetBit();
        }
        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            RegInfo.ResetBit();
        }

        private void Btn_Fall_Click(object sender, RoutedEventArgs e)
        {
            RegInfo.WriteFalling(1000);
        }

        private void Btn_Rising_Click(object sender, RoutedEventArgs e)
        {
            RegInfo.WriteRising(1000);
        }

        private void Btn_Reverse_Click(object sender, RoutedEventArgs e)
        {
            RegInfo.Reverse();
        }
    }
}
