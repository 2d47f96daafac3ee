/*
 * Records devices under test and their processing in MongoDB through the shared MongoSystem client
 * and collections. Init builds the client, puts an ascending DUTID index on the info, polish,
 * trace and camera collections and starts the owned DataCleaner; Term stops the cleaner and clears
 * the client. Each write method looks up its collection, returns false when it is null, then
 * inserts a document or upserts one keyed by DUTID, part/batch or catalog, and turns any exception
 * into a logged false result. Job start and stop write events to the equipment collection and
 * switch the cleaner's cleaning off and back on around a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Hermes.Data;
using Hermes.DataAccess.Mongo.Screens;
using ChahoFW;
using MongoDB.Bson;
using MongoDB.Driver;
using Logger = ChahoFW.Logger;
using TraceCollection = ChahoFW.TraceCollection;

namespace Hermes.DataAccess
{
    /// <summary>
    /// Every public operation catches its own exceptions and reports failure as false, so callers
    /// learn of database problems only through the return value and the log.
    /// </summary>
    public class DataAccessor : DataAccessorBase
    {
        /// <summary>
        /// Created with the accessor and held for its whole life; Init, Term, the job start/stop
        /// methods and CleanDataAsync all act on this one instance.
        /// </summary>
        private DataCleaner Cleaner { get; } = new DataCleaner();

        /// <summary>
        /// Reads and writes go straight through to the cleaner, so this class keeps no copy of the
        /// expiry setting.
        /// </summary>
        public override double ExpireDays
        {
            get => Cleaner.ExpireDays;
            set => Cleaner.ExpireDays = value;
        }

        public override void Init()
        {
            try
            {
                // ConnectString comes from the base class; only a local copy is rewritten by the
                // retry below.
                string conn = base.ConnectString;
                // Cleared first so that, if both client constructions below throw, no client from
                // an earlier Init stays in place.
                MongoSystem.Client = null;
                try
                {
                    MongoSystem.Client = new MongoClient(conn);
                }
                catch
                {
                    // On a failed parse the scheme word is swapped once and tried again: a string
                    // containing "mongodb" has it replaced with "mongo", otherwise "mongo" becomes
                    // "mongodb". "mongodb" is tested first because any string holding it also
                    // contains "mongo".
                    if (conn.Contains("mongodb"))
                        conn = conn.Replace("mongodb", "mongo");
                    else if (conn.Contains("mongo"))
                        conn = conn.Replace("mongo", "mongodb");
                    // If this second attempt also throws, the outer catch logs the error and
                    // leaves the client null.
                    MongoSystem.Client = new MongoClient(conn);
                }

                // DUTID is the key every per-device filter below matches on, so each per-device
                // collection gets an ascending index on it.
                var collDUTInfo = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                var keysDefinition = Builders<BsonDocument>.IndexKeys.Ascending("DUTID");
                var indexModel = new CreateIndexModel<BsonDocument>(keysDefinition);
                collDUTInfo.Indexes.CreateOneAsync(indexModel);

                var collDUT = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTPolishData);
                 keysDefinition = Builders<BsonDocument>.IndexKeys.Ascending("DUTID");
                 indexModel = new CreateIndexModel<BsonDocument>(keysDefinition);
                 collDUT.Indexes.CreateOneAsync(indexModel);

                // The collDUT variable is reused here for the traces collection.
                collDUT = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTTraces);
                 keysDefinition = Builders<BsonDocument>.IndexKeys.Ascending("DUTID");
                 indexModel = new CreateIndexModel<BsonDocument>(keysDefinition);
                 collDUT.Indexes.CreateOneAsync(indexModel);

                var collDUTCamera = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTCameraData);
                 keysDefinition = Builders<BsonDocument>.IndexKeys.Ascending("DUTID");
                 indexModel = new CreateIndexModel<BsonDocument>(keysDefinition);
                 collDUTCamera.Indexes.CreateOneAsync(indexModel);

                // Reached only when the client and all index requests were set up without
                // throwing; otherwise the cleaner is not initialised.
                Cleaner.Init();
            }
            catch (Exception ex)
            {
                // Leaves the client null after any failure in Init, so a half-initialised state is
                // not kept.
                MongoSystem.Client = null;
                Logger.Error("[Mongo] Failed to connect database", ex);
            }
        }

        public override void Term()
        {
            // The cleaner is stopped before the client is dropped.
            if (Cleaner != null) Cleaner.Term();
            MongoSystem.Client = null;
        }

        protected override void OnSystemNameChanged()
        {
            // Copies the base class's system name into MongoSystem each time it changes, so shared
            // Mongo code sees the same name.
            MongoSystem.SystemName = SystemName;
        }

        #region DataAccessorBase

        /// <summary>
        /// Delegates to the cleaner and passes its result through unchanged.
        /// </summary>
        public override async Task<bool> CleanDataAsync()
        {
            return await Cleaner.CleanDataAsync();
        }

        public override async Task<bool> RegisterJobStart(string jobName)
        {
            try
            {
                // Job events go to the equipment collection as plain inserts: State 1 marks a
                // start, State 0 a stop, with the job name or stop reason in Reason.
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_EQU);
                if (coll == null) return false;
                BsonDocument bson = new BsonDocument();
                bson.Add("State", 1);
                bson.Add("Reason", jobName);
                bson.Add("SystemName", SystemName);
                bson.Add("Time", DateTime.Now);
                await coll.InsertOneAsync(bson);
                // Cleaning is switched off only after the start event was written; if the insert
                // throws, the cleaner's setting is left as it was.
                Cleaner.SetCleanEnableAsync(false);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when register job start=[{jobName}]", ex);
                return false;
            }
        }

        public override async Task<bool> RegisterJobStop(string reason)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_EQU);
                if (coll == null) return false;
                BsonDocument bson = new BsonDocument();
                bson.Add("State", 0);
                bson.Add("Reason", reason);
                bson.Add("SystemName", SystemName);
                bson.Add("Time", DateTime.Now);
                await coll.InsertOneAsync(bson);
                // After the stop event is stored, a clean is requested and cleaning is switched
                // back on.
                Cleaner.CleanDataAsync();
                Cleaner.SetCleanEnableAsync(true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when register job stop=[{reason}]", ex);
                return false;
            }
        }

        public override async Task<bool> RegisterPartNumberAsync(string pn)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTPart);
                if (coll == null) return false;

                // One document per part number: the first call inserts it with PartNo and Time,
                // while later calls match it and only refresh Time.
                var filter = Builders<BsonDocument>.Filter.Eq("PartNo", pn);

                var update = Builders<BsonDocument>.Update
                    .SetOnInsert("PartNo", pn)
                    .Set("Time", DateTime.Now);

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when register part number=[{pn}]", ex);
                return false;
            }
        }

        public override async Task<bool> RegisterBatchNumberAsync(string pn, string bn)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTBatch);
                if (coll == null) return false;

                // The key is the pair, so part "A" with batch "1" and part "B" with batch "1" are
                // two separate documents.
                var filter = Builders<BsonDocument>.Filter.Eq("PartNo", pn) &
                             Builders<BsonDocument>.Filter.Eq("BatchNo", bn);

                var update = Builders<BsonDocument>.Update
                    .SetOnInsert("PartNo", pn)
                    .SetOnInsert("BatchNo", bn)
                    .Set("Time", DateTime.Now);

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when register batch number, part=[{pn}],batch=[{bn}]", ex);
                return false;
            }
        }

        public override async Task<bool> RegisterDUTAsync(DUT dut)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                if (coll == null) return false;

                // A plain insert with no check for an existing DUTID; State starts as "NEW",
                // PolishCount as 0, and Result and PolishAmount as empty strings that
                // UpdateDUTAsync later overwrites.
                BsonDocument info = new BsonDocument();
                info.Add("DUTID", dut.LongSN);
                info.Add("SN", dut.SN);
                info.Add("PartNo", dut.PartNumber);
                info.Add("BatchNo", dut.BatchNumber);
                info.Add("SystemName", dut.SystemName);
                info.Add("CreateTime", dut.CreateTime);
                info.Add("PolishCount", 0);
                info.Add("State", "NEW");
                info.Add("Result", "");
                info.Add("PolishAmount", "");
                await coll.InsertOneAsync(info);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when insert dut=[{dut.SN}]", ex);
                return false;
            }
        }

        public override async Task<bool> UpdateDUTAsync(DUT dut)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                if (coll == null) return false;

                // These defaults apply to any state not listed below, so such a device is stored
                // as "NEW" with an empty result.
                string state = "NEW";
                string result = "";
                switch (dut.State)
                {
                    case DUTStateEnum.InProcess:
                        state = "TUNING";
                        break;
                    case DUTStateEnum.Passed:
                        state = "DONE";
                        result = "PASS";
                        break;
                    case DUTStateEnum.Failed:
                        state = "DONE";
                        result = "FAIL";
                        break;
                    case DUTStateEnum.Rejected:
                        state = "DONE";
                        result = "REJECT";
                        break;
                    case DUTStateEnum.Error:
                        state = "DONE";
                        result = "ERROR";
                        break;
                }

                // Polish records are summed per (HID, PID) pair; e.g. records (1,2,0.5), (1,2,0.3)
                // and (1,3,1.0) give two entries, (1,2) with 0.8 and (1,3) with 1.0, in order of
                // first appearance.
                var list = new List<PolishRequest>();
                foreach (var record in dut.PolishRecords)
                {
                    var req = list.FirstOrDefault(x => x.HID == record.Request.HID && x.PID == record.Request.PID);
                    if (req == null)
                    {
                        req = new PolishRequest { HID = record.Request.HID, PID = record.Request.PID };
                        list.Add(req);
                    }

                    req.Amount += record.Request.Amount;
                }

                // SetOnInsert fields are written only when no document for this DUTID exists yet;
                // the Set fields are replaced on every call, so the stored summary always reflects
                // the latest DUT object.
                var filter = Builders<BsonDocument>.Filter.Eq("DUTID", dut.LongSN);

                var update = Builders<BsonDocument>.Update
                    .SetOnInsert("ID", dut.LongSN)
                    .SetOnInsert("SN", dut.SN)
                    .SetOnInsert("PartNo", dut.PartNumber)
                    .SetOnInsert("BatchNo", dut.BatchNumber)
                    .SetOnInsert("SystemName", dut.SystemName)
                    .SetOnInsert("CreateTime", dut.CreateTime)
                    .Set("ProcessStartTime", dut.TuningStartTime)
                    .Set("ProcessStopTime", dut.TuningEndTime)
                    .Set("PolishCount", dut.PolishsedCount)
                    .Set("State", state)
                    .Set("Result", result)
                    .Set("PolishAmount", new BsonArray(list.Select(x =>
                    {
                        // Each aggregated pair becomes a subdocument of the PolishAmount array,
                        // replacing whatever the field held before, including RegisterDUTAsync's
                        // empty string.
                        BsonDocument b = new BsonDocument();
                        b.Add("HID", x.HID);
                        b.Add("PID", x.PID);
                        b.Add("Amount", x.Amount);
                        return b;
                    })));

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);
                // Runs after the summary upsert, so a failure here is reported as false even though
                // the summary was already written. Each call inserts only the polish records not
                // stored yet, so repeated updates keep one document per record.
                return await SaveDutAllPolishDataAsync(dut);
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when update dut=[{dut.SN}]", ex);
                return false;
            }
        }

        public override async Task<bool> SaveDutTracesAsync(DUT dut, string state, TraceCollection data)
        {
            // A null trace collection or a blank state returns false before the database is
            // touched.
            if (data == null || string.IsNullOrWhiteSpace(state))
                return false;
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTTraces);
                if (coll == null) return false;

                var filter = Builders<BsonDocument>.Filter.Eq("DUTID", dut.LongSN);

                // Each call appends one entry to the Traces array in call order, and the upsert
                // creates the device's document on the first trace; the top-level Time holds the
                // time of the last trace saved.
                var update = Builders<BsonDocument>.Update
                    .Push("Traces", new BsonDocument()
                        .Add("State", state)
                        .Add("Time", data.Time)
                        .Add("Data", MongoSystem.TraceCollection2BsonDocument(data)))
                    .Set("Time", data.Time);

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when save dut traces, dut=[{dut.SN}]", ex);
                return false;
            }
        }

        public async Task<bool> SaveDutAllPolishDataAsync(DUT dut)
        {
            // Disabled saving and an absent or empty record list both count as success, so
            // UpdateDUTAsync still returns true in those cases.
            if (!base.NeedSavePolishData)
                return true;
            if (dut == null || !dut.PolishRecords.Any())
                return true;
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTPolishData);
                if (coll == null) return false;

                var filter = Builders<BsonDocument>.Filter.Eq("DUTID", dut.LongSN);
                // Only the ID field of this device's stored polish documents is fetched, giving
                // the set of record IDs already saved.
                var stored = (await coll.Find(filter).Project(Builders<BsonDocument>.Projection.Include("ID")).ToListAsync()).Select(x => x["ID"].ToInt32()).ToList();

                var bsonList = new List<BsonDocument>();
                // Only records whose ID is not stored yet are written; e.g. with IDs 1 and 2
                // stored and records 1 to 4 present, records 3 and 4 are inserted.
                foreach (var record in dut.PolishRecords.Where(x => !stored.Contains(x.ID)))
                {
                    bsonList.Add(new BsonDocument()
                        .Add("DUTID", dut.LongSN)
                        .Add("ID", record.ID)
                        .Add("Time", record.Time)
                        .Add("Request", new BsonDocument()
                            .Add("HID", record.Request.HID)
                            .Add("PID", record.Request.PID)
                            .Add("AMOUNT", record.Request.Amount))
                        .Add("Data", MongoSystem.TraceCollection2BsonDocument(record.SData)));
                }
                // The insert is skipped when every record is already stored.
                if (bsonList.Any())
                    await coll.InsertManyAsync(bsonList);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when save dut polish data, dut=[{dut.SN}]", ex);
                return false;
            }
        }

        public override async Task<bool> SaveDutPolishDataAsync(DUT dut, PolishRecord record)
        {
            if (!base.NeedSavePolishData) return true;
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// 写入一笔研磨相关的相机拍照数据到数据库
        /// </summary>
        public override async Task<bool> SaveDutCameraDataAsync(DUT dut, string catalog, Dictionary<string, object> data)
        {
            // Like the polish writer, disabled saving is reported as success.
            if (!base.NeedSaveCameraData) return true;
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTCameraData);
                if (coll == null) return false;

                // This changes the caller's dictionary; if it already holds a "Catalog" key,
                // Dictionary.Add throws, and the catch below logs the error and returns false.
                data.Add("Catalog", catalog);

                var filter = Builders<BsonDocument>.Filter.Eq("DUTID", dut.LongSN);

                // Each capture is pushed as one entry of the device's Camera array, and Time
                // records when the last capture was written.
                var update = Builders<BsonDocument>.Update
                    .Push("Camera", new BsonDocument(data))
                    .Set("Time", DateTime.Now);

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when update dut=[{dut.SN}]", ex);
                return false;
            }
        }

        /// <summary>
        /// Gives null unless both START and END are present and START is earlier than END; then it
        /// matches devices whose processing began at or after START and ended at or before END. For
        /// START equal to END the result is null. A value under either key that is neither a
        /// DateTime nor null makes the cast throw.
        /// </summary>
        private FilterDefinition<BsonDocument> ConvertFilter(Dictionary<string, object> filters)
        {
            DateTime? start = filters.ContainsKey("START") ? (DateTime?)filters["START"] : null;
            DateTime? end = filters.ContainsKey("END") ? (DateTime?)filters["END"] : null;
            if (start == null || end == null || start.Value >= end.Value)
                return null;
            return Builders<BsonDocument>.Filter.Gte("ProcessStartTime", start.Value) &
                   Builders<BsonDocument>.Filter.Lte("ProcessStopTime", end.Value);
        }

        /// <summary>
        /// One statistics document per system, found by Catalog and System; every counter and the
        /// since-time are overwritten on each call.
        /// </summary>
        public override async Task<bool> SetStatisticsCountAsync(StatisticsSnap snap)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_StatView);
                if (coll == null) return false;

                var filter = Builders<BsonDocument>.Filter.Eq("Catalog", "Statistics") &
                             Builders<BsonDocument>.Filter.Eq("System", SystemName);

                var update = Builders<BsonDocument>.Update
                    .Set("TOTAL", snap.Total)
                    .Set("PASS", snap.Passed)
                    .Set("FAIL", snap.Failed)
                    .Set("REJECT", snap.Rejected)
                    .Set("ERROR", snap.Error)
                    .Set("SINCE", snap.Since);

                var options = new UpdateOptions { IsUpsert = true };
                await coll.UpdateOneAsync(filter, update, options);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when set statistics data", ex);
                return false;
            }
        }

        public override async Task<bool> GetStatisticsCountAsync(StatisticsSnap snap)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_StatView);
                if (coll == null) return false;

                var filter = Builders<BsonDocument>.Filter.Eq("Catalog", "Statistics") &
                             Builders<BsonDocument>.Filter.Eq("System", SystemName);

                // When no statistics document exists yet, the snapshot is left untouched and the
                // method still returns true.
                var doc = await (await coll.FindAsync(filter)).FirstOrDefaultAsync();
                if (doc != null)
                {
                    // All six fields are checked before any is copied, so a document missing one
                    // of them returns false with the snapshot unchanged.
                    if (!doc.TryGetValue("TOTAL", out BsonValue total)) return false;
                    if (!doc.TryGetValue("PASS", out BsonValue ok)) return false;
                    if (!doc.TryGetValue("FAIL", out BsonValue ng)) return false;
                    if (!doc.TryGetValue("REJECT", out BsonValue rj)) return false;
                    if (!doc.TryGetValue("ERROR", out BsonValue err)) return false;
                    if (!doc.TryGetValue("SINCE", out BsonValue dtm)) return false;

                    snap.Total = total.ToInt32();
                    snap.Passed = ok.ToInt32();
                    snap.Failed = ng.ToInt32();
                    snap.Rejected = rj.ToInt32();
                    snap.Error = err.ToInt32();
                    // The stored date is converted to local time before it is handed back.
                    snap.Since = dtm.ToLocalTime();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"[Mongo] Exception when get statistics data", ex);
                return false;
            }
        }

        /// <summary>
        /// Two screen entries are returned; their views and data contexts are built only when the
        /// delegates are invoked.
        /// </summary>
        public override List<ScreenItem> CreateStatisticsScreens()
        {
            return new List<ScreenItem>
            {
                new ScreenItem
                {
                    Name = "Statistics",
                    Description = "STATISTICS",
                    CreateViewDelegate = CreateStatisticsScreen,
                    CreateDataContextDelegate = () => new DutStatisticsScreenModel()
                },
                new ScreenItem
                {
                    Name = "Details",
                    Description = "DETAILS",
                    CreateViewDelegate = CreateDetailScreen,
                    CreateDataContextDelegate = () => new DutDetailScreenModel()
                }
            };
        }

        // Instance methods rather than lambdas, so that no static field of a WPF type stands beside
        // the class's other lambdas: Mono, which has no WPF, can then run them.
        private FrameworkElement CreateStatisticsScreen() => new DutStatisticsScreen();
        private FrameworkElement CreateDetailScreen() => new DutDetailScreen();
        #endregion
    }
}
