// Stand-in for Syncfusion's SfChart: a chart view that keeps the series bound to it, so the
// device can print their points.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public SfChart()
        {
            Series.CollectionChanged += (s, e) => InheritContext();
        }

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }

        /// <summary>The series take the chart's binding context, as its children.</summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            InheritContext();
        }

        void InheritContext()
        {
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    /// <summary>A series: its items, and the properties giving each point's x and y.</summary>
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Label { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public ChartDataMarker DataMarker { get; set; }

        /// <summary>The points drawn: each item's x and y values, y as its data label shows it when the series gives a label format.</summary>
        public IEnumerable<KeyValuePair<object, object>> Points =>
            (ItemsSource ?? new object[0]).Cast<object>().Select(i => new KeyValuePair<object, object>(Value(i, XBindingPath), Shown(Value(i, YBindingPath))));

        object Shown(object y) => DataMarker?.LabelStyle?.LabelFormat is string format && y is System.IFormattable v ? v.ToString(format, null) : y;

        static object Value(object item, string path) => item.GetType().GetProperty(path)?.GetValue(item);
    }

    public class LineSeries : ChartSeries
    {
    }

    public class PieSeries : ChartSeries
    {
    }

    public class ColumnSeries : ChartSeries
    {
    }

    public class ChartDataMarker
    {
        public DataMarkerLabelStyle LabelStyle { get; set; }
    }

    public class DataMarkerLabelStyle
    {
        public string LabelFormat { get; set; }
    }

    public class ChartAxis : BindableObject
    {
    }

    public class DateTimeAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class CategoryAxis : ChartAxis
    {
    }
}
