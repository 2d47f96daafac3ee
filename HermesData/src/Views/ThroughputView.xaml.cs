/*
 * A chart control that shows four counts, pass, fail, reject and error, each as its own
 * single-point series. Each int dependency property has its own change callback. The callback
 * replaces its series' only value with the new count as a double, so the four series update
 * independently of one another.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ChahoFW;

namespace Hermes.Data.Views
{
	/// <summary>
	/// ThroughputView.xaml 的互動邏輯
	/// </summary>
	public partial class ThroughputView : UserControl
	{
		/// <summary>
		/// None of the four defaults of 0 fire a callback, so each series keeps whatever its XAML
		/// declares until its count first changes.
		/// </summary>
		public static readonly DependencyProperty PassProperty =
			DependencyProperty.Register(nameof(Pass), typeof(int), typeof(ThroughputView), new PropertyMetadata(0, PassChangedCallback));

		public static readonly DependencyProperty FailProperty =
			DependencyProperty.Register(nameof(Fail), typeof(int), typeof(ThroughputView), new PropertyMetadata(0, FailChangedCallback));

		public static readonly DependencyProperty RejectProperty =
			DependencyProperty.Register(nameof(Reject), typeof(int), typeof(ThroughputView), new PropertyMetadata(0, RejectChangedCallback));

		public static readonly DependencyProperty ErrorProperty =
			DependencyProperty.Register(nameof(Error), typeof(int), typeof(ThroughputView), new PropertyMetadata(0, ErrorChangedCallback));

		public ThroughputView()
		{
			InitializeComponent();
		}

		public int Pass
		{
			get { return (int)GetValue(PassProperty); }
			set { SetValue(PassProperty, value); }
		}

		public int Fail
		{
			get { return (int)GetValue(FailProperty); }
			set { SetValue(FailProperty, value); }
		}

		public int Reject
		{
			get { return (int)GetValue(RejectProperty); }
			set { SetValue(RejectProperty, value); }
		}

		public int Error
		{
			get { return (int)GetValue(ErrorProperty); }
			set { SetValue(ErrorProperty, value); }
		}

		private static void PassChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ThroughputView view)
			{
				// Clearing before adding keeps exactly one point. Without the clear, every change
				// would append a point and the series would turn into a history.
				view.PassSeries.Values.Clear();
				view.PassSeries.Values.Add(Convert.ToDouble(e.NewValue));
			}
		}

		/// <summary>
		/// Same single-point replacement as for pass, applied to the fail series.
		/// </summary>
		private static void FailChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ThroughputView view)
			{
				view.FailSeries.Values.Clear();
				view.FailSeries.Values.Add(Convert.ToDouble(e.NewValue));
			}
		}

		/// <summary>
		/// Same single-point replacement, applied to the reject series.
		/// </summary>
		private static void RejectChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ThroughputView view)
			{
				view.RejectSeries.Values.Clear();
				view.RejectSeries.Values.Add(Convert.ToDouble(e.NewValue));
			}
		}

		/// <summary>
		/// Same single-point replacement, applied to the error series. Its property name hides
		/// nothing, since UserControl has no Error member of its own.
		/// </summary>
		private static void ErrorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ThroughputView view)
			{
				view.ErrorSeries.Values.Clear();
				view.ErrorSeries.Values.Add(Convert.ToDouble(e.NewValue));
			}
		}
	}
}
