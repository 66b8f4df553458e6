// Stand-in for LiveCharts / LiveCharts.Wpf (not served): the series types the statistics screen builds.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public class SeriesCollection : ObservableCollection<Wpf.ColumnSeries>
    {
    }
}

namespace LiveCharts.Wpf
{
    public class ColumnSeries
    {
        public string Title { get; set; }
        public System.Collections.IList Values { get; set; }
    }
}
