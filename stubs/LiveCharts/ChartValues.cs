// Plain stand-in for LiveCharts 0.9's ChartValues<T>, IChartValues and ChartPoint (LiveCharts.dll, not served
// for net48): an observable list of values a series draws, and the point a chart click reports.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts
{
    public interface IChartValues : IList, INotifyCollectionChanged
    {
        void AddRange(IEnumerable<object> items);
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }

        public ChartValues(IEnumerable<T> items) : base(items) { }

        public void AddRange(IEnumerable<object> items)
        {
            foreach (var item in items)
                Add((T)item);
        }
    }

    /// <summary>A clicked point: for a row series Y is the row index.</summary>
    public class ChartPoint
    {
        public double Y { get; set; }
    }
}
