// Plain stand-in for LiveCharts.Wpf 0.9's CartesianChart, Axis and RowSeries (not served for net48).
// It draws each RowSeries as plain horizontal bars, one row per value, labelled from the first Y axis'
// Labels, and raises DataClick with the clicked bar's point (Y = row index).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);

    public class Axis : FrameworkElement
    {
        private IList<string> labels;

        public IList<string> Labels
        {
            get { return labels; }
            set { labels = value; Chart?.InvalidateVisual(); }
        }

        internal CartesianChart Chart { get; set; }
    }

    public class AxesCollection : List<Axis> { }

    public class RowSeries : FrameworkElement
    {
        private IChartValues values;

        public string Title { get; set; }

        public IChartValues Values
        {
            get { return values; }
            set
            {
                if (values != null) values.CollectionChanged -= ValuesChanged;
                values = value;
                if (values != null) values.CollectionChanged += ValuesChanged;
                Chart?.InvalidateVisual();
            }
        }

        internal CartesianChart Chart { get; set; }

        private void ValuesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart?.Dispatcher.BeginInvoke(new Action(() => Chart.InvalidateVisual()));
        }
    }

    public class SeriesCollection : List<RowSeries> { }

    public class CartesianChart : Control
    {
        private const double LabelWidth = 60;

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
            Series = new SeriesCollection();
            Background = Brushes.Transparent;
            MinHeight = 100;
            MinWidth = 200;
        }

        public event DataClickHandler DataClick;

        public AxesCollection AxisX { get; set; }

        public AxesCollection AxisY { get; set; }

        public SeriesCollection Series { get; set; }

        private List<double> Points()
        {
            foreach (var a in AxisX.Concat(AxisY)) a.Chart = this;
            foreach (var s in Series) s.Chart = this;
            var series = Series.FirstOrDefault(s => s.Values != null);
            return series == null ? new List<double>()
                : series.Values.Cast<object>().Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToList();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            var points = Points();
            if (points.Count == 0) return;
            var labels = AxisY.FirstOrDefault()?.Labels;
            double rowHeight = ActualHeight / points.Count, max = Math.Max(points.Max(), 1);
            var brush = Foreground ?? Brushes.Black;
            for (int i = 0; i < points.Count; i++)
            {
                double top = i * rowHeight, width = (ActualWidth - LabelWidth) * points[i] / max;
                var label = labels != null && i < labels.Count ? labels[i] : i.ToString();
                dc.DrawText(Text(label, brush), new Point(0, top));
                dc.DrawRectangle(Brushes.SteelBlue, null, new Rect(LabelWidth, top + rowHeight * 0.15, Math.Max(width, 0), rowHeight * 0.7));
                dc.DrawText(Text(points[i].ToString(CultureInfo.InvariantCulture), brush), new Point(LabelWidth + Math.Max(width, 0) + 2, top));
            }
        }

        private FormattedText Text(string text, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize > 0 ? FontSize : 12, brush, 1.0);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var points = Points();
            if (points.Count == 0 || ActualHeight <= 0) return;
            int row = (int)(e.GetPosition(this).Y / (ActualHeight / points.Count));
            if (row < 0 || row >= points.Count) return;
            DataClick?.Invoke(this, new ChartPoint { Y = row });
        }
    }
}
