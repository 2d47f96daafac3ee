// Plays the part of the station program, which is not in this repository: it reads the station
// settings, loads DataAccessor and runs one job of DUTs whose results are given on the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ChahoFW;
using Hermes.Data;
using Hermes.DataAccess;

namespace Hermes.Host
{
    public static class Program
    {
        /// <summary>
        /// Matched case-sensitively by the check in Main; the switch in RunJob sends anything but
        /// PASS, FAIL or REJECT to MarkError, so this list keeps an unknown word from being stored
        /// as an error.
        /// </summary>
        private static readonly string[] Results = { "PASS", "FAIL", "REJECT", "ERROR" };

        public static int Main(string[] args)
        {
            // Needs the settings file, the job name and at least one result; usage errors exit
            // with 2, while unreadable settings or an unreachable database give 1.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: HermesHost <station.xml> <job name> <result>... (each result PASS, FAIL, REJECT or ERROR)");
                return 2;
            }
            var unknown = args.Skip(2).FirstOrDefault(x => !Results.Contains(x));
            if (unknown != null)
            {
                Console.Error.WriteLine($"'{unknown}' is no result: use PASS, FAIL, REJECT or ERROR");
                return 2;
            }
            TeDef station;
            try
            {
                using (var reader = File.OpenText(args[0]))
                    station = (TeDef)new XmlSerializer(typeof(TeDef)).Deserialize(reader);
            }
            catch (Exception ex)
            {
                // XmlSerializer wraps a parse failure in an InvalidOperationException whose inner
                // exception carries the cause, so that message is shown when there is one.
                Console.Error.WriteLine($"cannot read the station settings {args[0]}: {(ex.InnerException ?? ex).Message}");
                return 1;
            }

            // With no DB section the connection string is null, ExpireDays 0 and camera saving
            // off; SystemName comes last so the accessor's name hook runs after the other settings
            // are set.
            var accessor = new DataAccessor
            {
                ConnectString = station.DB?.Connect,
                ExpireDays = station.DB?.ExpireDays ?? 0,
                NeedSaveCameraData = station.DB?.RecordCameraData ?? false,
                SystemName = station.SystemName,
            };
            // Init sits outside the try, so Term runs only once Init has returned, but then on
            // every way out of RunJob, thrown exceptions included.
            accessor.Init();
            try
            {
                return RunJob(accessor, station, args[1], args.Skip(2).ToList());
            }
            finally
            {
                accessor.Term();
            }
        }

        private static int RunJob(DataAccessor accessor, TeDef station, string jobName, List<string> results)
        {
            var since = DateTime.Now;
            // .Result blocks until the call ends; a false answer stops the job before any DUT is
            // made and gives exit code 1.
            if (!accessor.RegisterJobStart(jobName).Result)
            {
                Console.Error.WriteLine($"cannot reach the database at {station.DB?.Connect}");
                return 1;
            }
            // This DUT only supplies the part and batch numbers a new DUT carries, registered once
            // for the job; it is neither registered as a unit nor counted.
            var first = new DUT();
            accessor.RegisterPartNumberAsync(first.PartNumber).Wait();
            accessor.RegisterBatchNumberAsync(first.PartNumber, first.BatchNumber).Wait();

            var counter = new JobRuleCounter();
            counter.ResetRules(station.ProductionRule);
            var duts = new List<DUT>();
            string stopReason = "DONE";
            foreach (var result in results)
            {
                var dut = new DUT { SystemName = station.SystemName };
                duts.Add(dut);
                // Registering comes before any data is saved for the unit, and UpdateDUTAsync
                // comes after marking, so the stored unit ends with its final state.
                accessor.RegisterDUTAsync(dut).Wait();
                dut.StartProcess();
                accessor.SaveDutTracesAsync(dut, "INIT", Measure(0.8)).Wait();
                var record = dut.AddPolishRecord(new PolishRequest { HID = 1, PID = 1, Amount = 0.05, Side = UnitSide.Front }, Measure(0.5));
                accessor.SaveDutPolishDataAsync(dut, record).Wait();
                accessor.SaveDutCameraDataAsync(dut, "BOTTOM", dut.BottomCameraData.ToDictionary()).Wait();
                switch (result)
                {
                    case "PASS": dut.MarkPassed(); break;
                    case "FAIL": dut.MarkFailed(); break;
                    case "REJECT": dut.MarkReject(1, "rejected by the operator"); break;
                    default: dut.MarkError(1, "station error"); break;
                }
                // The FINAL S11 level is 0.1 for a pass and 0.6 otherwise, about -20 dB and -4.4
                // dB.
                accessor.SaveDutTracesAsync(dut, "FINAL", Measure(result == "PASS" ? 0.1 : 0.6)).Wait();
                accessor.UpdateDUTAsync(dut).Wait();

                counter.AddResult(dut);
                // Warn only prints; Abort leaves the remaining results unprocessed and its reason
                // replaces DONE as the job's stop reason.
                var action = counter.GetAction(out string reason);
                if (action == JobRuleAction.Warn)
                    Console.WriteLine($"WARN: {reason}");
                if (action == JobRuleAction.Abort)
                {
                    Console.WriteLine($"ABORT: {reason}");
                    stopReason = reason;
                    break;
                }
            }

            // Counted from the processed units, the aborting one included: for PASS FAIL FAIL PASS
            // with an abort after the second FAIL, Total is 3.
            var snap = new StatisticsSnap
            {
                Total = duts.Count,
                Passed = duts.Count(x => x.State == DUTStateEnum.Passed),
                Failed = duts.Count(x => x.State == DUTStateEnum.Failed),
                Rejected = duts.Count(x => x.State == DUTStateEnum.Rejected),
                Error = duts.Count(x => x.State == DUTStateEnum.Error),
                Since = since,
            };
            accessor.SetStatisticsCountAsync(snap).Wait();
            accessor.RegisterJobStop(stopReason).Wait();

            foreach (var dut in duts)
                Console.WriteLine($"{dut.SN} {dut.State}");
            // Read back into a fresh snap, so the printed line shows what the accessor stored
            // rather than the local counts.
            var stored = new StatisticsSnap();
            accessor.GetStatisticsCountAsync(stored).Wait();
            Console.WriteLine($"Total {stored.Total}, Passed {stored.Passed}, Failed {stored.Failed}, Rejected {stored.Rejected}, Error {stored.Error}");
            return 0;
        }

        /// <summary>
        /// Stands in for what the network analyser would measure: S11 and S21 at three points,
        /// as real and imaginary values.
        /// </summary>
        private static TraceCollection Measure(double reflection)
        {
            var axis = new[] { 1.80e9, 1.85e9, 1.90e9 };
            var collection = new TraceCollection();
            var s11 = new Trace { Param = SParameterEnum.S11 };
            // SData holds real and imaginary parts in turn, six values for three points;
            // reflection 0.8 gives S11 of 0.8, 0.4+0.1j and 0.8, about -1.9 dB at the outer
            // points.
            s11.SetSData(axis, new[] { reflection, 0.0, reflection / 2, 0.1, reflection, 0.0 });
            var s21 = new Trace { Param = SParameterEnum.S21 };
            s21.SetSData(axis, new[] { 0.9, 0.0, 0.95, 0.0, 0.9, 0.0 });
            collection.Traces.Add(s11);
            collection.Traces.Add(s21);
            return collection;
        }
    }
}
