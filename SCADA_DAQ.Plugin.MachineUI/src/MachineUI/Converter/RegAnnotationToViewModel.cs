/*
 * One-way WPF converter that turns a RegAnnotation into a new RegAnnotationExViewModel by copying
 * its fields one by one.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SCADA_DAQ.Plugin.MachineUI.Converter
{
    using DU = SCADA.Drive;
    using SCADA.Drive;
    using SCADA_DAQ.Plugin.MachineUI.Config;

    class RegAnnotationToViewModel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RegAnnotation reg)
            {
                // A fresh view model is built on each conversion, so edits made to it never flow
                // back to the source RegAnnotation; its Parent is not set.
                return new RegAnnotationExViewModel()
                {
                    GroupName = reg.GroupName,
                    Annotation = reg.Annotation,
                    IsReadOnly = reg.IsReadOnly,
                    Offset = reg.Offset,
                    Scale = reg.Scale,
                    RegName = reg.RegName,
                    StringEncoding = reg.StringEncoding,
                    StringLength = reg.StringLength,
                    Unit = reg.Unit,
                    ViewType = reg.ViewType,
                    OutputLog = reg.OutputLog,
                    Variable = reg.Variable,
                    ByteSequence=reg.ByteSequence,
                    StringFormat=reg.StringFormat,
                    DataDictionaryName=reg.DataDictionaryName,
                    RegKind=reg.RegKind,
                    Expression=reg.Expression
                };
            }
            // Null or a value of any other type converts to null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported, so a two-way binding through this converter
            // throws when it writes back.
            throw new NotSupportedException();
        }
    }



}
