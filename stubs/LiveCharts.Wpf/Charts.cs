// Plain stand-in for the LiveCharts.Wpf chart controls, a package not served here: they keep
// their axes, series and values and draw nothing; only the members this project uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf
{
    public class CartesianChart : Control
    {
        public List<Axis> AxisX { get; } = new List<Axis>();
        public List<Series> Series { get; } = new List<Series>();
    }

    public class PieChart : Control
    {
        public List<Series> Series { get; } = new List<Series>();
        public LegendLocation LegendLocation { get; set; }
    }

    public enum LegendLocation { None, Top, Bottom, Left, Right }

    public class Axis : FrameworkElement
    {
        public IList<string> Labels { get; set; }
    }

    public abstract class Series : FrameworkElement
    {
        public string Title { get; set; }
        public ChartValues Values { get; set; } = new ChartValues();
    }

    public class ColumnSeries : Series { }

    public class LineSeries : Series { }

    public class PieSeries : Series
    {
        public bool DataLabels { get; set; }
    }

    /// <summary>
    /// The values of a series; in XAML a comma-separated list of numbers, such as "0".
    /// </summary>
    [TypeConverter(typeof(ChartValuesConverter))]
    public class ChartValues : List<double> { }

    public class ChartValuesConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var values = new ChartValues();
            values.AddRange(((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture)));
            return values;
        }
    }
}
