/*
 * Holds the shared MongoClient and the database and collection names used by the data access code,
 * and wraps common driver calls. The lookup and existence checks return null or false when no
 * client has been assigned or when the driver throws, and they log the exception. This gives
 * callers a single failure value to handle. Two converters map a ChahoFW.TraceCollection to and
 * from a BSON document that has an AxisX array and one array each for S11, S12, S21 and S22.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Hermes.DataAccess
{
    /// <summary>
    /// Mongo系统
    /// </summary>
    internal static class MongoSystem
    {
        #region Const

        /// <summary>
        /// Mongo数据库名称
        /// </summary>
        public static readonly string DatabaseName = "HERMES_AUTOMATION";
        /// <summary>
        /// DUT_INFO Collection名称
        /// </summary>
        public static readonly string CollName_DUTInfo = "DUT_INFO";
        /// <summary>
        /// DUT_PART Collection
        /// </summary>
        public static readonly string CollName_DUTPart = "DUT_PART";
        /// <summary>
        /// DUT_BATCH Collection
        /// </summary>
        public static readonly string CollName_DUTBatch = "DUT_BATCH";
        /// <summary>
        /// DUT_TRACE_DATA Collection
        /// </summary>
        public static readonly string CollName_DUTTraces = "DUT_TRACE_DATA";
        /// <summary>
        /// DUT_POLISH_DATA Collection
        /// </summary>
        public static readonly string CollName_DUTPolishData = "DUT_POLISH_DATA";
        /// <summary>
        /// DUT_CAMERA_DATA Collection
        /// </summary>
        public static readonly string CollName_DUTCameraData = "DUT_CAMERA_DATA";
        /// <summary>
        /// DUT_EQU Collection
        /// </summary>
        public static readonly string CollName_EQU = "DUT_EQU";
        // DUT_STAT_VIEW Collection
        public static readonly string CollName_StatView = "DUT_STAT_VIEW";
        #endregion

        #region Properties

        /// <summary>
        /// Mongo客户端
        /// </summary>
        public static MongoClient Client { get; set; }
        /// <summary>
        /// 系统名称
        /// </summary>
        public static string SystemName { get; set; } = null;

        #endregion

        #region Methods

        /// <summary>
        /// 获得Collection实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbName"></param>
        /// <param name="collName"></param>
        /// <returns></returns>
        public static IMongoCollection<T> GetCollection<T>(string dbName, string collName)
        {
            try
            {
                // Without a client there is nothing to query; callers such as DataCleaner treat
                // the null as a failure.
                if(Client == null)
                {
                    return null;
                }

                // GetDatabase and GetCollection only build handles and do not contact the server.
                // A database or collection that does not exist still yields a handle, so existence
                // is checked by the methods below.
                var db = Client.GetDatabase(dbName);
                if (db == null)
                {
                    return null;
                }

                var collection = db.GetCollection<T>(collName);
                if (collection == null)
                {
                    return null;
                }

                return collection;
            }
            catch(Exception ex)
            {
                // The exception is logged, and control falls through to the null return.
                ChahoFW.Logger.Error("[Mongo] Exception when get mongo collection, db=[" + dbName + "], coll=[" + collName + "]", ex);
            }

            return null;
        }

        /// <summary>
        /// 检查指定数据库是否存在
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool IsDataBaseExist(string dbName)
        {
            try
            {
                if (Client == null) return false;

                // Filters listDatabases by exact name on the server, so at most one name comes
                // back.
                var filter = new MongoDB.Bson.BsonDocument { { "name", dbName } };
                using(var cursor = Client.ListDatabaseNames(new ListDatabaseNamesOptions { Filter = filter }))
                {
                    if(cursor == null)
                    {
                        return false;
                    }

                    // A single returned name means the database exists.
                    return cursor.Any();
                }
            }
            catch(Exception ex)
            {
                ChahoFW.Logger.Error("[Mongo] Exception when check mongo database existance, db=[" + dbName + "], " , ex);
                return false;
            }
        }

        /// <summary>
        /// 检查指定Collection是否存在
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="collName"></param>
        /// <returns></returns>
        public async static Task<bool> IsCollectionExistAsync(string dbName, string collName)
        {
            try
            {
                if (Client == null) return false;

                var db = Client.GetDatabase(dbName);
                if(db == null)
                {
                    return false;
                }

                var filter = new BsonDocument { { "name", collName } };
                // Applies the same exact-name filter to listCollections for the given database.
                var cursor = await db.ListCollectionNamesAsync(new ListCollectionNamesOptions { Filter = filter });
                if(cursor == null)
                {
                    return false;
                }

                // AnyAsync is true when the server returned the requested name.
                return await cursor.AnyAsync();
            }
            catch(Exception ex)
            {
                ChahoFW.Logger.Error("[Mongo] Exception when check mongo collection existance, db=[" + dbName + "], coll=[" + collName + "]", ex);
                return false;
            }
        }


        /// <summary>
        /// TraceCollection转为BsonDocument
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static MongoDB.Bson.BsonDocument TraceCollection2BsonDocument(ChahoFW.TraceCollection data)
        {
            //构造Bson Array
            var s11 = data.GetTrace(ChahoFW.SParameterEnum.S11);
            // A parameter missing from the collection is stored as an empty array, so the document
            // always has all five fields.
            var s11Bson = s11 != null ? new MongoDB.Bson.BsonArray(s11.SData) : new MongoDB.Bson.BsonArray();
            var s12 = data.GetTrace(ChahoFW.SParameterEnum.S12);
            var s12Bson = s12 != null ? new MongoDB.Bson.BsonArray(s12.SData) : new MongoDB.Bson.BsonArray();
            var s21 = data.GetTrace(ChahoFW.SParameterEnum.S21);
            var s21Bson = s21 != null ? new MongoDB.Bson.BsonArray(s21.SData) : new MongoDB.Bson.BsonArray();
            var s22 = data.GetTrace(ChahoFW.SParameterEnum.S22);
            var s22Bson = s22 != null ? new MongoDB.Bson.BsonArray(s22.SData) : new MongoDB.Bson.BsonArray();

            //构造Bson Document
            MongoDB.Bson.BsonDocument document = new MongoDB.Bson.BsonDocument();
            // These field names must match the ones read back in TraceCollectionFromBsonDocument.
            document.Add("AxisX", new MongoDB.Bson.BsonArray(data.AxisX));
            document.Add("S11", s11Bson);
            document.Add("S12", s12Bson);
            document.Add("S21", s21Bson);
            document.Add("S22", s22Bson);

            return document;
        }

        /// <summary>
        /// BsonDocument转为TraceCollection
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static ChahoFW.TraceCollection TraceCollectionFromBsonDocument(MongoDB.Bson.BsonDocument document)
        {
            double[] axisX = (document?.GetValue("AxisX") as BsonArray)?.Select(x => x.ToDouble())?.ToArray();
            double[] s11 = (document?.GetValue("S11") as BsonArray)?.Select(x => x.ToDouble())?.ToArray();
            double[] s12 = (document?.GetValue("S12") as BsonArray)?.Select(x => x.ToDouble())?.ToArray();
            double[] s21 = (document?.GetValue("S21") as BsonArray)?.Select(x => x.ToDouble())?.ToArray();
            double[] s22 = (document?.GetValue("S22") as BsonArray)?.Select(x => x.ToDouble())?.ToArray();

            ChahoFW.TraceCollection traceCollect = new ChahoFW.TraceCollection();
            // Only non-null arrays produce traces, added in the order S11, S12, S21, S22. An empty
            // stored array is not null, so a parameter that TraceCollection2BsonDocument wrote as
            // empty comes back as a trace built from an empty array.
            if (s11 != null)
            {
                var trace = new ChahoFW.Trace();
                trace.Param = ChahoFW.SParameterEnum.S11;
                // Every trace gets the same axisX array, which is null when AxisX is not an array.
                trace.SetSData(axisX, s11);
                traceCollect.Traces.Add(trace);
            }
            if (s12 != null)
            {
                var trace = new ChahoFW.Trace();
                trace.Param = ChahoFW.SParameterEnum.S12;
                trace.SetSData(axisX, s12);
                traceCollect.Traces.Add(trace);
            }
            if (s21 != null)
            {
                var trace = new ChahoFW.Trace();
                trace.Param = ChahoFW.SParameterEnum.S21;
                trace.SetSData(axisX, s21);
                traceCollect.Traces.Add(trace);
            }
            if (s22 != null)
            {
                var trace = new ChahoFW.Trace();
                trace.Param = ChahoFW.SParameterEnum.S22;
                trace.SetSData(axisX, s22);
                traceCollect.Traces.Add(trace);
            }

            // A null document returns an empty collection rather than null.
            return traceCollect;
        }
        #endregion
    }
}
