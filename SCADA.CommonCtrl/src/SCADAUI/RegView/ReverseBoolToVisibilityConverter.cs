using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SCADA.CommonCtrl.SCADAUI.RegView
{
    /// <summary>
    /// true 时隐藏, false 时显示
    /// </summary>
    public class ReverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility v && v != Visibility.Visible;
        }
    }
}
