// Plain stand-in for the maker's S-parameter chart control, which can't be had here: it keeps
// the traces it is given and draws nothing of them; only the members this project calls.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ChahoFW.Client.Chart
{
    public class SParaChart : Control
    {
        public List<SParaTrace> Traces { get; } = new List<SParaTrace>();

        public double[] AxisX { get; private set; }

        public void DeleteAllTraces() => Traces.Clear();

        public void UpdateAxisX(double[] axisX) => AxisX = axisX;

        public SParaTrace AddTrace(int id, SParameterEnum param, SParameterFormatEnum format, bool visible)
        {
            var trace = new SParaTrace { ID = id, Param = param, Format = format };
            Traces.Add(trace);
            return trace;
        }

        /// <summary>
        /// Writes the control as it is on screen to a PNG file.
        /// </summary>
        public Task SaveImageAsync(string path)
        {
            var bitmap = new RenderTargetBitmap((int)System.Math.Max(1, ActualWidth), (int)System.Math.Max(1, ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
                encoder.Save(stream);
            return Task.CompletedTask;
        }
    }

    public class SParaTrace
    {
        public int ID { get; set; }
        public SParameterEnum Param { get; set; }
        public SParameterFormatEnum Format { get; set; }
        public double[] X { get; private set; }
        public double[] Y { get; private set; }

        public void UpdateSeriesData(double[] x, double[] y)
        {
            X = x;
            Y = y;
        }
    }
}
