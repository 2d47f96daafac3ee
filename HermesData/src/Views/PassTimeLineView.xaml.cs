/*
 * A chart control that rebuilds a pass series, a yield series and the x-axis labels from a
 * TimeBracket array each time TimeBrackets changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ChahoFW;

namespace Hermes.Data.Views
{
	/// <summary>
	/// PassTimeLineView.xaml 的互動邏輯
	/// </summary>
	public partial class PassTimeLineView : UserControl
	{
		public static readonly DependencyProperty TimeBracketsProperty =
			DependencyProperty.Register(nameof(TimeBrackets), typeof(TimeBracket[]), typeof(PassTimeLineView),
				new PropertyMetadata(new TimeBracket[0], TimeBracketsChangedCallback));

		public PassTimeLineView()
		{
			InitializeComponent();
		}

		public TimeBracket[] TimeBrackets
		{
			get => (TimeBracket[])GetValue(TimeBracketsProperty);
			set => SetValue(TimeBracketsProperty, value);
		}

		private static void TimeBracketsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is PassTimeLineView view)
			{
				// The labels list may start out null, so it is created before use. All three
				// collections are cleared first, so a null new value leaves an empty chart.
				if (view.ThisAxisX.Labels == null) view.ThisAxisX.Labels = new List<string>();
				view.ThisAxisX.Labels.Clear();
				view.PassSeries.Values.Clear();
				view.YieldSeries.Values.Clear();

				if (e.NewValue is TimeBracket[] values)
				{
					// Brackets whose Total is zero or less are dropped. The same filter feeds all
					// three loops, so points and labels stay aligned by index.
					var qry = values.Where(x => x.Total > 0);
					foreach (double p in qry.Select(x => x.Pass))
						view.PassSeries.Values.Add(p);
					foreach (double y in qry.Select(x => x.Yield))
						view.YieldSeries.Values.Add(Math.Round(y * 100, 2));
					foreach (string l in qry.Select(x => x.Label))
						view.ThisAxisX.Labels.Add(l);
				}
			}
		}
	}
}
