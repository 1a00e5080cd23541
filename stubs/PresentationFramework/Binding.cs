// Stand-in for System.Windows.Data.Binding, System.Windows.PropertyPath and System.Windows.Data.IValueConverter from
// WPF's PresentationFramework, which Mono does not have. Only the members SCADA.CommonLib uses (AutoSaveParameterItem,
// ReflectionHelper) are here, so that those types load in the windowless service program.
using System.Globalization;

namespace System.Windows
{
    public class PropertyPath
    {
        public string Path { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public object Source { get; set; }

        public PropertyPath Path { get; set; }

        public IValueConverter Converter { get; set; }
    }
}
