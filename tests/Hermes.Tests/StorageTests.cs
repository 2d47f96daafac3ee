/*
 * Exercises the data accessor's writes by reading the MongoDB collections back directly through
 * the fixture. The tests cover several kinds of data: job start and stop events, part and batch
 * registration, DUT state and polish storage, trace and camera data, and statistics counters.
 * Further tests cover expiry cleanup and an accessor whose connect string is rejected. Each test
 * calls the accessor and then inspects the raw BSON. The checks confirm field names, result
 * mapping, aggregation and duplicate handling, not only the accessor's return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hermes.Data;
using Hermes.DataAccess;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Hermes.Tests
{
    public class StorageTests : AccessorTests
    {
        public StorageTests(MongoFixture mongo) : base(mongo)
        {
        }

        /// <summary>
        /// Bypasses the accessor, so assertions see exactly the documents that were written.
        /// </summary>
        private List<BsonDocument> Read(string collection, FilterDefinition<BsonDocument> filter) =>
            mongo.Collection(collection).Find(filter).ToList();

        private static FilterDefinition<BsonDocument> Eq(string field, BsonValue value) =>
            Builders<BsonDocument>.Filter.Eq(field, value);

        [Fact]
        public async Task JobStartAndStopAreRecorded()
        {
            Assert.True(await accessor.RegisterJobStart("JOB-A"));
            Assert.True(await accessor.RegisterJobStop("JOB-A done"));

            // Start is stored with State 1 and stop with State 0, so ordering by State puts the
            // stop event first; both carry the accessor's system name.
            var events = Read("DUT_EQU", Builders<BsonDocument>.Filter.Empty).OrderBy(x => x["State"].AsInt32).ToList();
            Assert.Equal(new[] { (0, "JOB-A done", "ST-01"), (1, "JOB-A", "ST-01") },
                events.Select(x => (x["State"].AsInt32, x["Reason"].AsString, x["SystemName"].AsString)));
        }

        [Fact]
        public async Task PartsAndBatchesAreKeptOnce()
        {
            // Each registration runs twice to show that repeats add no documents while still
            // reporting success.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(await accessor.RegisterPartNumberAsync("PN-1"));
                Assert.True(await accessor.RegisterBatchNumberAsync("PN-1", "B-1"));
                Assert.True(await accessor.RegisterBatchNumberAsync("PN-2", "B-1"));
            }

            Assert.Single(Read("DUT_PART", Eq("PartNo", "PN-1")));
            var batches = Read("DUT_BATCH", Eq("BatchNo", "B-1"));
            // A batch number is kept once per part number, so B-1 appears under both PN-1 and
            // PN-2.
            Assert.Equal(new[] { "PN-1", "PN-2" }, batches.Select(x => x["PartNo"].AsString).OrderBy(x => x));
        }

        [Fact]
        public async Task DutStateResultAndPolishAreStored()
        {
            // Maps each DUT state to the stored State and Result strings; states that are not
            // finished leave Result empty.
            var expected = new Dictionary<DUTStateEnum, (string, string)>
            {
                { DUTStateEnum.New, ("NEW", "") },
                { DUTStateEnum.InProcess, ("TUNING", "") },
                { DUTStateEnum.Passed, ("DONE", "PASS") },
                { DUTStateEnum.Failed, ("DONE", "FAIL") },
                { DUTStateEnum.Rejected, ("DONE", "REJECT") },
                { DUTStateEnum.Error, ("DONE", "ERROR") },
            };
            foreach (var pair in expected)
            {
                var dut = new DUT { State = pair.Key };
                Assert.True(await accessor.RegisterDUTAsync(dut));
                // Registration stores "NEW" whatever state the DUT object holds; only the update
                // writes the mapped values.
                Assert.Equal("NEW", Read("DUT_INFO", Eq("DUTID", dut.LongSN)).Single()["State"].AsString);
                Assert.True(await accessor.UpdateDUTAsync(dut));
                var info = Read("DUT_INFO", Eq("DUTID", dut.LongSN)).Single();
                Assert.Equal(pair.Value, (info["State"].AsString, info["Result"].AsString));
            }

            var polished = new DUT();
            await accessor.RegisterDUTAsync(polished);
            polished.StartProcess();
            polished.AddPolishRecord(new PolishRequest { HID = 1, PID = 2, Amount = 0.5 }, MongoFixture.Traces(0.5));
            polished.AddPolishRecord(new PolishRequest { HID = 3, PID = 1, Amount = 1.0 }, MongoFixture.Traces(0.4));
            polished.AddPolishRecord(new PolishRequest { HID = 1, PID = 2, Amount = 0.25 }, MongoFixture.Traces(0.3));
            polished.MarkPassed();
            Assert.True(await accessor.UpdateDUTAsync(polished));
            // A second update of the same DUT must leave one info document and no duplicated
            // polish records.
            Assert.True(await accessor.UpdateDUTAsync(polished));

            var stored = Read("DUT_INFO", Eq("DUTID", polished.LongSN)).Single();
            // PolishCount counts every record, while PolishAmount sums by HID and PID: 0.5 + 0.25
            // = 0.75 for HID 1/PID 2.
            Assert.Equal(3, stored["PolishCount"].AsInt32);
            Assert.Equal(new[] { (1, 2, 0.75), (3, 1, 1.0) },
                stored["PolishAmount"].AsBsonArray.Select(x => (x["HID"].AsInt32, x["PID"].AsInt32, x["Amount"].AsDouble)));
            var records = Read("DUT_POLISH_DATA", Eq("DUTID", polished.LongSN));
            // Polish records get IDs 1 to 3, one per AddPolishRecord call.
            Assert.Equal(new[] { 1, 2, 3 }, records.Select(x => x["ID"].AsInt32).OrderBy(x => x));
            Assert.Equal(new BsonArray(new[] { 0.5, 0, 0.5, 0 }), records.First(x => x["ID"] == 1)["Data"]["S21"]);
        }

        [Fact]
        public async Task TracesArePushedUnderTheirState()
        {
            var dut = new DUT();
            Assert.True(await accessor.SaveDutTracesAsync(dut, "INIT", MongoFixture.Traces(0.9)));
            Assert.True(await accessor.SaveDutTracesAsync(dut, "FINAL", MongoFixture.Traces(0.1)));
            // A whitespace-only state is refused, so only two trace entries remain.
            Assert.False(await accessor.SaveDutTracesAsync(dut, " ", MongoFixture.Traces(0.1)));

            // All traces of one DUT go into a single document, appended in call order.
            var traces = Read("DUT_TRACE_DATA", Eq("DUTID", dut.LongSN)).Single()["Traces"].AsBsonArray;
            Assert.Equal(new[] { "INIT", "FINAL" }, traces.Select(x => x["State"].AsString));
            Assert.Equal(new BsonArray(new[] { 1e9, 2e9 }), traces[1]["Data"]["AxisX"]);
            Assert.Equal(0.1, traces[1]["Data"]["S11"][0].AsDouble);
        }

        [Fact]
        public async Task CameraDataIsSavedOnlyWhenAskedFor()
        {
            var dut = new DUT();
            dut.BottomCameraData.X = 1.5;
            Assert.True(await accessor.SaveDutCameraDataAsync(dut, "BOTTOM", dut.BottomCameraData.ToDictionary()));
            // The first save reports success but writes nothing, because camera saving is off.
            Assert.Empty(Read("DUT_CAMERA_DATA", Eq("DUTID", dut.LongSN)));

            accessor.NeedSaveCameraData = true;
            Assert.True(await accessor.SaveDutCameraDataAsync(dut, "BOTTOM", dut.BottomCameraData.ToDictionary()));

            var camera = Read("DUT_CAMERA_DATA", Eq("DUTID", dut.LongSN)).Single()["Camera"].AsBsonArray.Single();
            // IsGood is false because only X was set on the camera data.
            Assert.Equal(("BOTTOM", 1.5, false), (camera["Catalog"].AsString, camera["X"].AsDouble, camera["IsGood"].AsBoolean));
        }

        [Fact]
        public async Task StatisticsCountsComeBack()
        {
            // Seconds and local kind are set so that the round trip must preserve the full time.
            var since = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Local);
            Assert.True(await accessor.SetStatisticsCountAsync(new StatisticsSnap { Total = 9, Passed = 5, Failed = 2, Rejected = 1, Error = 1, Since = since }));

            var snap = new StatisticsSnap();
            Assert.True(await accessor.GetStatisticsCountAsync(snap));
            Assert.Equal((9, 5, 2, 1, 1, since), (snap.Total, snap.Passed, snap.Failed, snap.Rejected, snap.Error, snap.Since));
        }

        [Fact]
        public async Task CleaningRemovesExpiredDocuments()
        {
            accessor.ExpireDays = 10;
            // Eleven days old is past the ten-day limit, while documents created during the test
            // are kept.
            var old = DateTime.Now.AddDays(-11);
            mongo.Collection("DUT_INFO").InsertOne(new BsonDocument { { "DUTID", "OLD" }, { "CreateTime", old } });
            mongo.Collection("DUT_PART").InsertOne(new BsonDocument { { "PartNo", "OLD-PN" }, { "Time", old } });
            await accessor.RegisterPartNumberAsync("NEW-PN");
            var fresh = new DUT();
            await accessor.RegisterDUTAsync(fresh);

            Assert.True(await accessor.CleanDataAsync());

            Assert.Empty(Read("DUT_INFO", Eq("DUTID", "OLD")));
            Assert.Empty(Read("DUT_PART", Eq("PartNo", "OLD-PN")));
            Assert.Single(Read("DUT_INFO", Eq("DUTID", fresh.LongSN)));
            Assert.Single(Read("DUT_PART", Eq("PartNo", "NEW-PN")));
        }

        [Fact]
        public async Task RejectedConnectStringLeavesNoClient()
        {
            // The connect string is not a valid MongoDB URI, so Init cannot create a client.
            var broken = new DataAccessor { ConnectString = "no connection string", SystemName = "ST-01" };
            broken.Init();
            try
            {
                // MongoSystem.Client is static, so Term in the finally block runs even when an
                // assertion fails.
                Assert.Null(MongoSystem.Client);
                Assert.False(await broken.RegisterJobStart("JOB-B"));
                Assert.False(await broken.RegisterDUTAsync(new DUT()));
            }
            finally
            {
                broken.Term();
            }
        }
    }
}
