using System;
using ChahoFW;
using Hermes.DataAccess;
using MongoDB.Bson;
using MongoDB.Driver;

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

        public void Dispose() => Server.Dispose();
    }
}
