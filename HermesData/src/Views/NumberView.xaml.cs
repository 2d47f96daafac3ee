/*
 * A user control that shows a title and a number in its own text elements. Its dependency-property
 * change callbacks write those elements directly.
 */
using System.Windows;
using System.Windows.Controls;


namespace Hermes.Data.Views
{
	/// <summary>
	/// NumberView.xaml 的互動邏輯
	/// </summary>
	public partial class NumberView : UserControl
	{
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(nameof(Title), typeof(string), typeof(NumberView), new PropertyMetadata("", TitleChangedCallback));

		public NumberView()
		{
			InitializeComponent();
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// A null new value sets the title text to null.
		/// </summary>
		private static void TitleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is NumberView ctrl)
			{
				ctrl.TitleDisplay.Text = e.NewValue?.ToString();
			}
		}

		public static readonly DependencyProperty NumberProperty =
				DependencyProperty.Register(nameof(Number), typeof(double), typeof(NumberView),
					new PropertyMetadata(0.0, NumberChangedCallback));

		public double Number
		{
			get => (double)GetValue(NumberProperty);
			set => SetValue(NumberProperty, value);
		}

		/// <summary>
		/// IsPercent uses the same callback as Number, so switching it redraws the current number
		/// in the new format.
		/// </summary>
		public static readonly DependencyProperty IsPercentProperty =
				DependencyProperty.Register(nameof(IsPercent), typeof(bool), typeof(NumberView),
					new PropertyMetadata(false, NumberChangedCallback));

		public bool IsPercent
		{
			get => (bool)GetValue(IsPercentProperty);
			set => SetValue(IsPercentProperty, value);
		}

		/// <summary>
		/// WPF does not call this for the default values, so the text stays as the XAML sets it
		/// until Number or IsPercent first changes.
		/// </summary>
		private static void NumberChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is NumberView ctrl)
			{
				// In percent mode 0.1234 becomes "12.34" and 0.5 becomes "50", because "0.##"
				// drops trailing zeros. Otherwise the value is written unrounded.
				if (ctrl.IsPercent)
					ctrl.CounterDisplay.Text = (ctrl.Number * 100).ToString("0.##");
				else
					ctrl.CounterDisplay.Text = ctrl.Number.ToString();
			}
		}
	}
}
