using SCADA.Drive;
using SCADA_DAQ.Plugin.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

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
                    Draw();
                }
            }
        }
        /// <summary>
        /// Series names in the order of Regs (the legend); a missing name shows the series number.
        /// </summary>
        public List<string> Titles { get; set; } = new List<string>();

        private static readonly Brush[] SeriesBrushes = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.MediumPurple, Brushes.Goldenrod };

        public UctRegChart()
        {
            InitializeComponent();
            SizeChanged += (s, e) => Draw();
        }

        /// <summary>
        /// Draws each series as a line of its new values over time: one time axis for all series,
        /// the value axis from the smallest to the largest value; the legend is at the top left.
        /// </summary>
        private void Draw()
        {
            var grid = (Grid)Content;
            grid.Children.Clear();
            var points = (_Regs ?? new List<ObservableCollection<RegHistoryValue>>()).Select(t => t.Where(v => v.NewValue.HasValue).ToList()).ToList();
            var all = points.SelectMany(t => t).ToList();
            if (all.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            double t0 = all.Min(t => t.TimeStamp.Ticks), t1 = all.Max(t => t.TimeStamp.Ticks);
            double v0 = all.Min(t => t.NewValue.Value), v1 = all.Max(t => t.NewValue.Value);
            var canvas = new Canvas();
            var legend = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
            for (int i = 0; i < points.Count; i++)
            {
                var brush = SeriesBrushes[i % SeriesBrushes.Length];
                var line = new Polyline { Stroke = brush, StrokeThickness = 2 };
                foreach (var item in points[i])
                {
                    double x = t1 > t0 ? (item.TimeStamp.Ticks - t0) / (t1 - t0) * ActualWidth : ActualWidth / 2;
                    double y = v1 > v0 ? ActualHeight - (item.NewValue.Value - v0) / (v1 - v0) * ActualHeight : ActualHeight / 2;
                    line.Points.Add(new Point(x, y));
                }
                canvas.Children.Add(line);
                legend.Children.Add(new TextBlock { Text = i < Titles.Count ? Titles[i] : $"{i + 1}", Foreground = brush, Margin = new Thickness(4, 0, 4, 0) });
            }
            grid.Children.Add(canvas);
            grid.Children.Add(legend);
        }
    }
}
