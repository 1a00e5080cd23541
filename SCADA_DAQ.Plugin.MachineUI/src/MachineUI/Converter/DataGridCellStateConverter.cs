/*
 * Shows null cell values as the text "N/A" and passes every other value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SCADA_DAQ.Plugin.MachineUI.Converter
{
    public class DataGridCellStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "N/A";
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value as is, so an "N/A" sent back stays that string rather than
            // becoming null.
            return value;
        }
    }
}
