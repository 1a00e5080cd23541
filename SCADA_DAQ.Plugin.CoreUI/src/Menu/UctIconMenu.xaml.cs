/*
 * Content control with an Icon dependency property that holds any FrameworkElement, so markup can
 * bind an icon element next to the content; InitializeComponent loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    public partial class UctIconMenu : ContentControl
    {
        public UctIconMenu()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon),
typeof(FrameworkElement), typeof(UctIconMenu));

        public FrameworkElement Icon
        {
            get => (FrameworkElement)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
