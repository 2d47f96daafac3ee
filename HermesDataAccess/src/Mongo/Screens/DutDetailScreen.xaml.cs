/*
 * Code-behind for a WPF user control that shows one stored DUT trace as a chart and can export it.
 * Three dependency properties drive the view, and they are bound on first load to same-named
 * properties of the DataContext. A new CurrentTrace redraws the chart and description. A change to
 * TraceIndex or TraceCount rewrites the position text and asks WPF to recheck which commands can
 * run. The two export buttons share one WinForms save dialog, set up again for each use, to write
 * either a Touchstone file or a PNG of the chart.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Hermes.DataAccess.Mongo.Screens
{
    /// <summary>
    /// DutDetailScreen.xaml 的交互逻辑
    /// </summary>
    public partial class DutDetailScreen : UserControl
    {
        #region Dependency Property

        /// <summary>
        /// CurrentTrace依赖属性
        /// </summary>
        public static readonly DependencyProperty CurrentTraceProperty =
            DependencyProperty.Register("CurrentTrace",
                typeof(DutTraceData),
                typeof(DutDetailScreen),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(TraceChangedCallback)));
        /// <summary>
        /// TraceIndex依赖属性
        /// </summary>
        public static readonly DependencyProperty TraceIndexProperty =
            DependencyProperty.Register("TraceIndex",
                typeof(int),
                typeof(DutDetailScreen),
                new PropertyMetadata(
                    0,
                     new PropertyChangedCallback(IndexChangedCallback)));
        /// <summary>
        /// TraceCount依赖属性
        /// </summary>
        public static readonly DependencyProperty TraceCountProperty =
            DependencyProperty.Register("TraceCount",
                typeof(int),
                typeof(DutDetailScreen),
                new PropertyMetadata(
                    0,
                     new PropertyChangedCallback(IndexChangedCallback)));

        /// <summary>
        /// 处理依赖属性变化
        /// </summary>
        private static void TraceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callbacks receive the owning object, and the cast sends the change back to
            // that instance's redraw.
            var screen = d as DutDetailScreen;
            screen?.UpdateTrace();
        }      

        /// <summary>
        /// 处理依赖属性变化
        /// </summary>
        private static void IndexChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // TraceIndex and TraceCount both use this callback, so the text stays current when
            // either one changes.
            var screen = d as DutDetailScreen;
            screen?.UpdateIndex();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Setting this, directly or through the binding, triggers TraceChangedCallback and a full
        /// redraw.
        /// </summary>
        public DutTraceData CurrentTrace
        {
            get { return (DutTraceData)GetValue(CurrentTraceProperty); }
            set { SetValue(CurrentTraceProperty, value); }
        }

        public int TraceIndex
        {
            get { return (int)GetValue(TraceIndexProperty); }
            set { SetValue(TraceIndexProperty, value); }
        }

        public int TraceCount
        {
            get { return (int)GetValue(TraceCountProperty); }
            set { SetValue(TraceCountProperty, value); }
        }

      
        #endregion

        #region Methods

        public DutDetailScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the chart from scratch. Clearing it first means a null trace, or one with null
        /// Data, leaves an empty chart and a blank description.
        /// </summary>
        private void UpdateTrace()
        {
            ThisChart.DeleteAllTraces();

            DescriptionDisplay.Text = "";
            if (this.CurrentTrace?.Data != null)
            {
                DescriptionDisplay.Text = this.CurrentTrace.Description;

                // The shared X axis is set before any trace is added, so each series is plotted
                // against it.
                ThisChart.UpdateAxisX(this.CurrentTrace.Data.AxisX);
                for (int i = 0; i < this.CurrentTrace.Data.Traces.Count; i++)
                {
                    // Chart trace numbers start at 1, so the trace at list position 0 becomes
                    // trace 1. Every trace is shown in dB.
                    var trace = ThisChart.AddTrace(i + 1, this.CurrentTrace.Data.Traces[i].Param, ChahoFW.SParameterFormatEnum.dB, false);
                    trace.UpdateSeriesData(this.CurrentTrace.Data.AxisX, this.CurrentTrace.Data.Traces[i].DB);
                }
            }
        }

        private void UpdateIndex()
        {
            // An index of 0 means nothing is selected and blanks the text. For example, index 3
            // with count 12 shows 3 / 12.
            if (TraceIndex > 0)
            {
                IndexDisplay.Text = string.Format("{0} / {1}", TraceIndex, TraceCount);
            }
            else
            {
                IndexDisplay.Text = "";
            }

            // Makes WPF re-run CanExecute on its commands, since their state may depend on the new
            // index or count.
            CommandManager.InvalidateRequerySuggested();
        }

        private bool _FirstLoad = true;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //初次绑定依赖属性
            if (_FirstLoad)
            {
                // The bindings are made in Loaded rather than the constructor, and only once.
                // Loaded fires again each time the control re-enters the visual tree, and the flag
                // stops the bindings from being recreated. Each one binds to the same-named
                // property of the DataContext.
                SetBinding(CurrentTraceProperty, new Binding("CurrentTrace"));
                SetBinding(TraceIndexProperty, new Binding("TraceIndex"));
                SetBinding(TraceCountProperty, new Binding("TraceCount"));

                _FirstLoad = false;
            }
        }

        /// <summary>
        /// One dialog serves both exports, so each use resets the title, filter and extension
        /// before showing it.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog SaveDialog = null;
        private void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentTrace?.Data != null)
            {
                if (SaveDialog == null) SaveDialog = new System.Windows.Forms.SaveFileDialog();
                SaveDialog.Title = "Select path to save";
                SaveDialog.Filter = "s2p files(*.s2p)|*.s2p";
                SaveDialog.DefaultExt = "s2p";
                SaveDialog.AddExtension = true;
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                SaveDialog.RestoreDirectory = true;
                if (SaveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only runs after the user confirms with OK; cancelling writes nothing.
                    this.CurrentTrace.Data.Write2TouchStone(SaveDialog.FileName);
                }
            }
        }

        private async void ExportImageButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentTrace?.Data != null)
            {
                if (SaveDialog == null) SaveDialog = new System.Windows.Forms.SaveFileDialog();
                SaveDialog.Title = "Select path to save";
                SaveDialog.Filter = "png files(*.png)|*.png";
                SaveDialog.DefaultExt = "png";
                SaveDialog.AddExtension = true;
                SaveDialog.RestoreDirectory = true;
                if (SaveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The chart image is saved asynchronously, so the UI thread is not blocked
                    // while the file is written.
                    await this.ThisChart.SaveImageAsync(SaveDialog.FileName);
                }
            }
        }
        #endregion
    }
}
