// Stand-in for ChahoFW, a framework library that can't be had here: only the members this
// project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using ChahoFW.Common;

namespace ChahoFW
{
    public enum SParameterEnum { S11, S12, S21, S22 }

    public enum SParameterFormatEnum { dB }

    public enum DateCalMode { }

    public class LimitLineConfig { }

    public class MarkerConfig { }

    /// <summary>
    /// One S-parameter over a frequency axis; SData holds each point as a real and an imaginary
    /// value in turn.
    /// </summary>
    public class Trace
    {
        public SParameterEnum Param { get; set; }

        public double[] AxisX { get; private set; }

        public double[] SData { get; private set; }

        /// <summary>
        /// Each point's magnitude in dB.
        /// </summary>
        public double[] DB
        {
            get
            {
                var db = new double[(SData?.Length ?? 0) / 2];
                for (int i = 0; i < db.Length; i++)
                    db[i] = new Complex(SData[2 * i], SData[2 * i + 1]).RI2DB();
                return db;
            }
        }

        public void SetSData(double[] axisX, double[] sdata)
        {
            AxisX = axisX;
            SData = sdata;
        }
    }

    public class TraceCollection
    {
        public List<Trace> Traces { get; } = new List<Trace>();

        /// <summary>
        /// When the data was taken.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;

        /// <summary>
        /// The axis that the traces were set with.
        /// </summary>
        public double[] AxisX => Traces.Select(x => x.AxisX).FirstOrDefault(x => x != null);

        public Trace GetTrace(SParameterEnum param) => Traces.FirstOrDefault(x => x.Param == param);

        /// <summary>
        /// Writes a Touchstone .s2p file: frequency, then S11, S21, S12, S22 as real/imaginary pairs.
        /// </summary>
        public void Write2TouchStone(string path)
        {
            var order = new[] { SParameterEnum.S11, SParameterEnum.S21, SParameterEnum.S12, SParameterEnum.S22 };
            var axis = AxisX ?? new double[0];
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine("# Hz S RI R 50");
                for (int i = 0; i < axis.Length; i++)
                {
                    var line = new List<double> { axis[i] };
                    foreach (var param in order)
                    {
                        var data = GetTrace(param)?.SData;
                        bool has = data != null && data.Length > 2 * i + 1;
                        line.Add(has ? data[2 * i] : 0);
                        line.Add(has ? data[2 * i + 1] : 0);
                    }
                    writer.WriteLine(string.Join(" ", line.Select(x => x.ToString("R", CultureInfo.InvariantCulture))));
                }
            }
        }
    }
}

namespace ChahoFW.Common
{
    public static class ComplexExtensions
    {
        /// <summary>
        /// 20·log10 of the magnitude.
        /// </summary>
        public static double RI2DB(this Complex value) => 20 * Math.Log10(value.Magnitude);
    }
}
