using SCADA.Drive;
using SCADA_DAQ.Plugin.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// Interaction logic for UctRegChart.xaml
    /// </summary>
    public partial class UctRegChart : UserControl
    {
        private List<ObservableCollection<RegHistoryValue>> _Regs;
        /// <summary>
        /// Each inner collection holds one series. The list is kept by reference, and reassigning
        /// it raises no change notification, so bound views are not told.
        /// </summary>
        public List<ObservableCollection<RegHistoryValue>> Regs
        {
            get { return _Regs; }
            set
            {
                // Reference comparison only; assigning the same list again does nothing.
                if (value != _Regs)
                {
                    _Regs = value;
                }
            }
        }
        public UctRegChart()
        {
            InitializeComponent();
        }
    }
}
