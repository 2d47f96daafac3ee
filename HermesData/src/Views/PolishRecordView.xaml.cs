/*
 * A chart control that rebuilds one value series and its x-axis labels from a PolishRequest array
 * each time PolishRecords changes.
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
	/// PolishRecordView.xaml 的互動邏輯
	/// </summary>
	public partial class PolishRecordView : UserControl
	{
		public static readonly DependencyProperty PolishRecordsProperty =
			DependencyProperty.Register(nameof(PolishRecords), typeof(PolishRequest[]), typeof(PolishRecordView),
				new PropertyMetadata(new PolishRequest[0], PolishRecordsChangedCallback));

		public PolishRecordView()
		{
			InitializeComponent();
		}

		public PolishRequest[] PolishRecords
		{
			get => (PolishRequest[])GetValue(PolishRecordsProperty);
			set => SetValue(PolishRecordsProperty, value);
		}

		private static void PolishRecordsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is PolishRecordView view)
			{
				// The labels list may start out null, so it is created before use. Both
				// collections are cleared first, so a null new value leaves an empty chart.
				if (view.ThisAxisX.Labels == null) view.ThisAxisX.Labels = new List<string>();
				view.ThisAxisX.Labels.Clear();
				view.RecordSeries.Values.Clear();

				if (e.NewValue is PolishRequest[] records)
				{
					// Sorting by HID and then PID makes the chart order independent of the array
					// order. HID 2, PID 5 and Amount 3.456 plot as "H2P5" with value 3.46.
					foreach (var rec in records.OrderBy(x => x.HID).ThenBy(x => x.PID))
					{
						view.ThisAxisX.Labels.Add($"H{rec.HID}P{rec.PID}");
						view.RecordSeries.Values.Add(Math.Round(rec.Amount, 2));
					}
				}
			}
		}
	}
}
