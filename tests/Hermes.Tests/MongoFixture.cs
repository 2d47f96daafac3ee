using System;
using System.Threading;
using System.Threading.Tasks;
using ChahoFW;
using Hermes.Data;
using Hermes.DataAccess;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Hermes.Tests
{
    /// <summary>
    /// Starts the MongoDB stand-in in-process on a free port, so that each test class that uses
    /// it begins with empty databases.
    /// </summary>
    public class MongoFixture : IDisposable
    {
        public MongoServer.Server Server { get; } = new MongoServer.Server(0);

        public string ConnectString => $"mongodb://127.0.0.1:{Server.Port}";

        public IMongoCollection<BsonDocument> Collection(string name) =>
            new MongoClient(ConnectString).GetDatabase("HERMES_AUTOMATION").GetCollection<BsonDocument>(name);

        /// <summary>
        /// A DataAccessor of system ST-01 pointed at the stand-in, after Init.
        /// </summary>
        public DataAccessor CreateAccessor()
        {
            var accessor = new DataAccessor { ConnectString = ConnectString, SystemName = "ST-01" };
            accessor.Init();
            return accessor;
        }

        /// <summary>
        /// Trace data of two points with S11 and S21, as a network analyser would give it.
        /// </summary>
        public static TraceCollection Traces(double value)
        {
            var collection = new TraceCollection();
            foreach (var param in new[] { SParameterEnum.S11, SParameterEnum.S21 })
            {
                var trace = new Trace { Param = param };
                trace.SetSData(new[] { 1e9, 2e9 }, new[] { value, 0, value, 0 });
                collection.Traces.Add(trace);
            }
            return collection;
        }

        /// <summary>
        /// Stores a DUT as the station does: registered, marked, then updated, with its processing
        /// moved to the given start, its INIT and FINAL traces and one polish record per request.
        /// </summary>
        public static async Task<DUT> StoreDutAsync(DataAccessor accessor, DUTStateEnum state, DateTime start, string system = "ST-01", params PolishRequest[] polish)
        {
            var dut = new DUT { SystemName = system };
            await accessor.RegisterDUTAsync(dut);
            dut.StartProcess();
            await accessor.SaveDutTracesAsync(dut, "INIT", Traces(0.9));
            foreach (var request in polish)
                dut.AddPolishRecord(request, Traces(0.5));
            Mark(dut, state);
            await accessor.SaveDutTracesAsync(dut, "FINAL", Traces(0.1));
            dut.TuningStartTime = start;
            dut.TuningEndTime = start.AddMinutes(1);
            await accessor.UpdateDUTAsync(dut);
            return dut;
        }

        /// <summary>
        /// The Mark… call that gives a DUT the state; New and InProcess need none.
        /// </summary>
        public static void Mark(DUT dut, DUTStateEnum state)
        {
            if (state == DUTStateEnum.Passed) dut.MarkPassed();
            if (state == DUTStateEnum.Failed) dut.MarkFailed();
            if (state == DUTStateEnum.Rejected) dut.MarkReject(1, "reject");
            if (state == DUTStateEnum.Error) dut.MarkError(1, "error");
        }

        /// <summary>
        /// Waits for what a screen model does in the background, for ten seconds at most.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                    throw new TimeoutException();
                Thread.Sleep(10);
            }
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// A test class whose tests use a DataAccessor, after Init, on the stand-in of its own fixture.
    /// </summary>
    public abstract class AccessorTests : IClassFixture<MongoFixture>, IDisposable
    {
        protected readonly MongoFixture mongo;
        protected readonly DataAccessor accessor;

        protected AccessorTests(MongoFixture mongo)
        {
            this.mongo = mongo;
            accessor = mongo.CreateAccessor();
        }

        public void Dispose() => accessor.Term();
    }
}
