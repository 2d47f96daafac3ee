/*
 * Unit tests of Hermes data types that run without any database. They cover a DUT's state changes
 * and records, the job rule counter, S-parameter data built from interleaved analyser arrays,
 * station settings read from XML, SQL text quoting and a financing input turned into a string
 * dictionary. Each test builds its object directly, and the Dut helper borrows MongoFixture.Mark
 * so states are set the same way as in the database tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;
using ChahoFW;
using Hermes.Data;
using Hermes.Data.Model;
using Xunit;

namespace Hermes.Tests
{
    public class DataTests
    {
        [Fact]
        public void DutLifeMarksStateAndCodes()
        {
            var dut = new DUT();
            Assert.Equal(DUTStateEnum.New, dut.State);
            // SN is expected to be the tail of LongSN from index 24 onward.
            Assert.Equal(dut.LongSN.Substring(24), dut.SN);

            dut.StartProcess();
            Assert.Equal(DUTStateEnum.InProcess, dut.State);

            dut.MarkReject(7, "bent pin");
            Assert.Equal(DUTStateEnum.Rejected, dut.State);
            Assert.Equal((7, "bent pin"), (dut.RejectCode, dut.RejectReason));

            dut.MarkError(9, "no signal");
            Assert.Equal(DUTStateEnum.Error, dut.State);
            // MarkError sets its own code and reason but leaves the reject code 7 from the earlier
            // MarkReject in place.
            Assert.Equal((9, "no signal", 7), (dut.ErrorCode, dut.ErrorReason, dut.RejectCode));

            dut.MarkFailed();
            Assert.Equal(DUTStateEnum.Failed, dut.State);
            // MarkFailed, by contrast, clears both codes to 0 and both reasons to an empty string.
            Assert.Equal((0, "", 0, ""), (dut.ErrorCode, dut.ErrorReason, dut.RejectCode, dut.RejectReason));

            dut.MarkPassed();
            Assert.Equal(DUTStateEnum.Passed, dut.State);

            var first = dut.AddPolishRecord(new PolishRequest { HID = 1, PID = 2, Amount = 0.5 }, new TraceCollection());
            var second = dut.AddPolishRecord(new PolishRequest { HID = 1, PID = 2, Amount = 0.5 }, new TraceCollection());
            // Polish records are numbered from 1 in the order added, even for identical requests,
            // and PolishsedCount follows them.
            Assert.Equal((1, 2, 2), (first.ID, second.ID, dut.PolishsedCount));
            Assert.True(dut.IsPolished);

            dut.RecordPath("LOADER");
            dut.RecordPath("TUNER");
            Assert.Equal(new[] { "LOADER", "TUNER" }, dut.Pathes.Select(x => x.Location));
            // Location follows the last recorded path.
            Assert.Equal("TUNER", dut.Location);
        }

        private static DUT Dut(DUTStateEnum state)
        {
            var dut = new DUT();
            MongoFixture.Mark(dut, state);
            return dut;
        }

        [Fact]
        public void JobRuleCounterActsOnFullWindows()
        {
            var counter = new JobRuleCounter();
            counter.ResetRules(new JobRules
            {
                ContinuousFails = new ContinuousRule { Count = 3, Action = JobRuleAction.Abort },
                Reject = new CountRule { Count = 2, Total = 4, Action = JobRuleAction.Warn },
            });

            counter.AddResult(Dut(DUTStateEnum.Rejected));
            counter.AddResult(Dut(DUTStateEnum.Rejected));
            counter.AddResult(Dut(DUTStateEnum.Failed));
            // After three results the two rejects do not trigger the 2-in-4 rule, because its
            // window of 4 is not yet full, and only one Failed has come so far.
            Assert.Equal(JobRuleAction.Ignore, counter.GetAction(out string reason));
            Assert.Equal("", reason);

            counter.AddResult(Dut(DUTStateEnum.Failed));
            // The fourth result fills the window: R, R, F, F holds 2 rejects in 4 units, so the
            // action is Warn.
            Assert.Equal(JobRuleAction.Warn, counter.GetAction(out reason));
            Assert.Equal("2 Rejected in 4 units", reason);

            counter.AddResult(Dut(DUTStateEnum.Failed));
            // A third Failed in a row meets ContinuousFails with Count 3, and Abort takes over.
            Assert.Equal(JobRuleAction.Abort, counter.GetAction(out reason));
            Assert.Equal("Continuous 3 units Failed", reason);

            counter.AddResult(Dut(DUTStateEnum.Passed));
            // A Passed breaks the run of fails and no reject rule fires, so the action drops back
            // to Ignore.
            Assert.Equal(JobRuleAction.Ignore, counter.GetAction(out reason));
        }

        [Fact]
        public void FromVnaDataPairsRealAndImaginary()
        {
            var axis = new[] { 1e9, 2e9 };
            var s11 = new[] { 0.1, 0.0, 0.0, -1.0 };
            var zero = new double[4];
            var time = new DateTime(2024, 5, 6);

            // Value arrays interleave real and imaginary parts, so four numbers give two points:
            // (0.1, 0) and (0, −1).
            var data = SData.FromVNAData(axis, s11, zero, s11, zero, time);

            Assert.Equal(new[] { new Complex(0.1, 0), new Complex(0, -1) }, data.GetData(SParameterEnum.S11));
            // The expected S21 magnitudes show that it reads the same array: 20·log10(0.1) = −20
            // dB, and |−j| = 1 gives 0 dB.
            Assert.Equal(-20, data.GetMLOG(SParameterEnum.S21)[0], 9);
            Assert.Equal(0, data.GetMLOG(SParameterEnum.S21)[1], 9);
            Assert.Equal((2, time), (data.Points, data.Time));
            // A null frequency axis yields null rather than an exception.
            Assert.Null(SData.FromVNAData(null, s11, zero, s11, zero, time));
        }

        [Fact]
        public void StationSettingsReadIntoTeDef()
        {
            const string xml = @"<TeDef>
  <SystemName>ST-01</SystemName>
  <DB><Model>Mongo</Model><Connect>mongodb://localhost:27017</Connect><RecordCameraData>true</RecordCameraData><ExpireDays>14.5</ExpireDays></DB>
  <BinMaps><BinMap State=""Passed"" BinID=""1""/><BinMap State=""Rejected"" BinID=""3""/></BinMaps>
  <ProductionRule>
    <Fail Count=""2"" Total=""5"" Action=""Warn""/>
    <ContinuousErrors Count=""3"" Action=""Abort""/>
  </ProductionRule>
</TeDef>";
            var def = (TeDef)new XmlSerializer(typeof(TeDef)).Deserialize(new StringReader(xml));

            Assert.Equal("ST-01", def.SystemName);
            Assert.Equal(("mongodb://localhost:27017", true, 14.5), (def.DB.Connect, def.DB.RecordCameraData, def.DB.ExpireDays));
            Assert.Equal((2, 5, JobRuleAction.Warn), (def.ProductionRule.Fail.Count, def.ProductionRule.Fail.Total, def.ProductionRule.Fail.Action));
            Assert.Equal((3, JobRuleAction.Abort), (def.ProductionRule.ContinuousErrors.Count, def.ProductionRule.ContinuousErrors.Action));
            // A rule element absent from the XML leaves its property null.
            Assert.Null(def.ProductionRule.ContinuousFails);
            Assert.Equal(new[] { (DUTStateEnum.Passed, 1), (DUTStateEnum.Rejected, 3) }, def.BinMaps.Select(x => (x.State, x.BinID)));
        }

        [Fact]
        public void SqlInsertDoublesQuotes()
        {
            var ex = new ExceptionExtended { CodConc = 12, Message = "it's broken", Url = null };
            string sql = ex.GetSQLTextInsert("o'clock");
            // Single quotes in the message and in the argument are doubled, and the argument
            // closes the VALUES list.
            Assert.Contains("VALUES(12,'',0,'it''s broken',", sql);
            Assert.EndsWith(",'o''clock')", sql);
        }

        [Fact]
        public void MobilityFinancingDictionary()
        {
            var input = new InputMobilityFinancing("D1", 15000, 2020, 3, 1, noWarning: true, months: 36);
            var dict = input.GetDict();
            // Values come back as text: booleans in lowercase, numbers as plain digits, and fields
            // not given as null.
            Assert.Equal("true", dict["NoWarning"]);
            Assert.Equal("false", dict["HasUnipolGold"]);
            Assert.Equal("36", dict["Months"]);
            Assert.Equal("15000", dict["CarPrice"]);
            Assert.Null(dict["Advance"]);
            Assert.Null(dict["Province"]);
        }
    }
}
