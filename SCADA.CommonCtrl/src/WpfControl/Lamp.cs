using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 状态灯: IsOn 时亮(OnBrush), 否则灭(OffBrush)
    /// </summary>
    public class Lamp : ContentControl
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn),
            typeof(bool), typeof(Lamp), new PropertyMetadata(false, (d, e) => ((Lamp)d).UpdateFill()));

        public static readonly DependencyProperty OnBrushProperty = DependencyProperty.Register(nameof(OnBrush),
            typeof(Brush), typeof(Lamp), new PropertyMetadata(Brushes.LimeGreen, (d, e) => ((Lamp)d).UpdateFill()));

        public static readonly DependencyProperty OffBrushProperty = DependencyProperty.Register(nameof(OffBrush),
            typeof(Brush), typeof(Lamp), new PropertyMetadata(Brushes.Gray, (d, e) => ((Lamp)d).UpdateFill()));

        private readonly Ellipse light = new Ellipse { Width = 16, Height = 16, Stroke = Brushes.DimGray, StrokeThickness = 1 };

        public Lamp()
        {
            VerticalAlignment = VerticalAlignment.Center;
            Content = light;
            UpdateFill();
        }

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        public Brush OnBrush
        {
            get { return (Brush)GetValue(OnBrushProperty); }
            set { SetValue(OnBrushProperty, value); }
        }

        public Brush OffBrush
        {
            get { return (Brush)GetValue(OffBrushProperty); }
            set { SetValue(OffBrushProperty, value); }
        }

        private void UpdateFill()
        {
            light.Fill = IsOn ? OnBrush : OffBrush;
        }
    }
}
