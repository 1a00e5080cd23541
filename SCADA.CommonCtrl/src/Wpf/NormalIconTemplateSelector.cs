using SCADA.CommonCtrl.WpfHelper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace SCADA.CommonCtrl.Wpf
{
    /// <summary>
    /// 图标模板选择器(也可作标记扩展使用): 内容是图标名(字符串)或 NormalIcon 时显示 NormalIcon.CreateIcon 的图标,
    /// 其它内容用默认模板(界面元素本就原样显示)
    /// </summary>
    public class NormalIconTemplateSelector : DataTemplateSelector
    {
        private static readonly DataTemplate IconNameTemplate = CreateTemplate();

        private static DataTemplate CreateTemplate()
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new IconNameConverter() });
            return new DataTemplate { VisualTree = presenter };
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is string || item is NormalIcon ? IconNameTemplate : base.SelectTemplate(item, container);
        }

        private class IconNameConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is NormalIcon icon)
                {
                    return icon.Icon;
                }
                return value is string name && !string.IsNullOrEmpty(name) ? NormalIcon.CreateIcon(name) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// 标记扩展形式: {ns:NormalIconTemplateSelector}
    /// </summary>
    public class NormalIconTemplateSelectorExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NormalIconTemplateSelector();
        }
    }
}
