// Plain stand-in for MahApps.Metro.IconPacks' PackIconMaterial (the package is not served for net48).
// It draws no glyph: it shows the kind's name as text, turned by RotationAngle, in the control's Foreground.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    public class PackIconMaterial : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind),
            typeof(PackIconMaterialKind), typeof(PackIconMaterial), new PropertyMetadata(PackIconMaterialKind.None, OnIconChanged));

        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register(nameof(RotationAngle),
            typeof(double), typeof(PackIconMaterial), new PropertyMetadata(0d, OnIconChanged));

        public PackIconMaterial()
        {
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Refresh();
        }

        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        public double RotationAngle
        {
            get { return (double)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PackIconMaterial)d).Refresh();
        }

        private void Refresh()
        {
            Content = new TextBlock
            {
                Text = Kind.ToString(),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform(RotationAngle)
            };
        }
    }
}
