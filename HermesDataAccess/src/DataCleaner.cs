/*
 * Deletes old records from the Mongo collections on a timer that runs on its own background
 * thread. Init starts the ChahoFW worker and a one-second DispatcherTimer attached to that
 * worker's dispatcher. Each tick checks the client, the in-progress flag, the enable switch and a
 * three-hour interval before calling CleanDataAsync. That call removes from seven collections
 * every document whose time field is older than ExpireDays. CleanEnable, InProcess and
 * LastCleanTime are used by the timer ticks, and SetCleanEnableAsync writes its value through the
 * same dispatcher. Term stops the timer first and then the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Hermes.DataAccess
{
    /// <summary>
    /// 数据清除类
    /// </summary>
    internal class DataCleaner
    {
        #region Properties
        /// <summary>
        /// 是否处理中
        /// </summary>
        private bool InProcess = false;
        /// <summary>
        /// 最后一次清除时间
        /// </summary>
        private DateTime LastCleanTime { get; set; } = DateTime.MinValue;
        /// <summary>
        /// data后台处理线程
        /// </summary>
        private ChahoFW.BackgroundWorker Worker { get; set; }
        /// <summary>
        /// 线程对应的Dispatcher
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher
        {
            // Null before Init and again after Term, because it comes from the worker; both the
            // timer and SetCleanEnableAsync depend on it.
            get { return Worker?.Dispatcher; }
        }
        /// <summary>
        /// 数据过期时间
        /// </summary>
        public double ExpireDays { get; set; } = 30;
        /// <summary>
        /// 数据清除定时器
        /// </summary>
        private System.Windows.Threading.DispatcherTimer CleanTimer { get; set; }
        /// <summary>
        /// 数据是否可清除
        /// </summary>
        public bool CleanEnable { get; protected set; } = false;
        #endregion

        #region Method

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            //启动后台处理线程
            Worker = new ChahoFW.BackgroundWorker();
            // The worker must be running before the timer is created, because the timer is
            // attached to the worker's dispatcher and its ticks run there.
            Worker.StartBackgroundTask();

            //创建定时器
            CleanTimer = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromSeconds(1),
                System.Windows.Threading.DispatcherPriority.Normal,
                new EventHandler(CleanTimerHandler),
                Dispatcher);
            // The timer fires every second, but the handler limits real cleaning to once every
            // three hours.
            CleanTimer.Start();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Term()
        {
            // The null checks mean that Term does nothing when run before Init or a second time.
            if (CleanTimer != null)
            {
                // The timer is stopped before the worker is terminated, so no further tick is
                // raised on the dispatcher that is being shut down.
                CleanTimer.Stop();
                CleanTimer = null;
            }

            if (Worker != null)
            {
                Worker.TermBackgroundTask();
                Worker = null;
            }
        }

        /// <summary>
        /// 清楚数据
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CleanDataAsync()
        {
            // An ExpireDays of zero or below turns cleaning off and reports success without
            // touching the database. Fractional values work: 0.5 keeps only the last 12 hours.
            if (ExpireDays > 0)
            {
                // Example: with ExpireDays = 30 the cutoff is 30 days before the current local
                // time. DUT_INFO is matched on CreateTime and the other six collections on Time.
                DateTime limit = DateTime.Now.AddDays(-ExpireDays);

                //DutInfo
                var result = await CleanDataAsync(MongoSystem.CollName_DUTInfo, "CreateTime", limit);

                //DutPart
                result &= await CleanDataAsync(MongoSystem.CollName_DUTPart, "Time", limit);

                //DutBatch
                result &= await CleanDataAsync(MongoSystem.CollName_DUTBatch, "Time", limit);

                //DutTrace
                result &= await CleanDataAsync(MongoSystem.CollName_DUTTraces, "Time", limit);

                //DutPolishData
                result &= await CleanDataAsync(MongoSystem.CollName_DUTPolishData, "Time", limit);

                //DutCameraData
                result &= await CleanDataAsync(MongoSystem.CollName_DUTCameraData, "Time", limit);

                //Equ
                result &= await CleanDataAsync(MongoSystem.CollName_EQU, "Time", limit);

                // The &= operator does not short-circuit, so every deletion runs even after one
                // fails. The result is true only when all seven calls returned true.
                return result;
            }

            return true;
        }

        /// <summary>
        /// 设置自动清理使能
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public async Task SetCleanEnableAsync(bool enable)
        {
            // Writes CleanEnable on the worker's dispatcher thread, which is where the timer reads
            // it. This needs Init first, since Dispatcher is null until the worker exists.
            await Dispatcher.InvokeAsync(() => { CleanEnable = enable; }).Task;
        }
        #endregion

        #region Private & Protected

        /// <summary>
        /// 定时清除处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected async void CleanTimerHandler(object sender, EventArgs e)
        {
            // No cleaning is tried until a MongoClient has been assigned to MongoSystem.Client.
            if (MongoSystem.Client == null)
            {
                return;
            }

            // The handler is async void, so the timer treats a tick as finished at its first
            // await. This flag makes ticks that arrive during a running clean return at once.
            if (InProcess)
            {
                return;
            }

            this.InProcess = true;
            try
            {
                //检查是否超过清理时间
                if ((DateTime.Now - LastCleanTime).TotalHours > 3
                    && CleanEnable == true)
                {
                    // LastCleanTime starts at DateTime.MinValue, so the first enabled tick cleans
                    // immediately. After that, more than three hours must pass between runs.
                    await CleanDataAsync();
                    // A false result still moves the timestamp forward. Only an exception escaping
                    // CleanDataAsync leaves it unchanged, so the next tick tries again.
                    LastCleanTime = DateTime.Now;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The flag is cleared in finally, so an exception cannot leave later ticks
                // blocked.
                this.InProcess = false;
            }
        }

        /// <summary>
        /// 列出符合条件的DUT列表
        /// </summary>
        /// <returns></returns>
        protected async Task<IEnumerable<BsonDocument>> ListTargetDUTsAsync()
        {
            try
            {
                List<BsonDocument> ret = new List<BsonDocument>();

                //获得DUT信息
                var collDUT = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                if (collDUT == null)
                {
                    return Enumerable.Empty<BsonDocument>();
                }

                //仅返回DUTID
                DateTime limit = DateTime.Now.AddDays(-ExpireDays);
                // Uses the same CreateTime cutoff as the DUT_INFO deletion, which selects DUTs
                // older than ExpireDays.
                var filter = Builders<BsonDocument>.Filter.Lt("CreateTime", limit);
                // The projection returns DUTID plus the _id field, which Mongo includes by
                // default.
                var projection = Builders<BsonDocument>.Projection.Include("DUTID");
                using(var cursor = await collDUT.FindAsync(filter, new FindOptions<BsonDocument,BsonDocument>() { Projection = projection }))
                {
                    // Batches are appended as the cursor advances, so the whole result is held in
                    // memory before it is returned.
                    while(await cursor.MoveNextAsync())
                    {
                        var docs = cursor.Current;
                        if (docs.Any())
                        {
                            ret.AddRange(docs);
                        }
                    }
                }
                
                return ret;
            }
            catch (Exception)
            {
                // A failure and a missing collection both return an empty sequence, the same
                // result as finding no matching DUTs.
                return Enumerable.Empty<BsonDocument>();
            }
        }

        /// <summary>
        /// 清除指定collection中start之前的数据
        /// </summary>
        /// <param name="collName"></param>
        /// <param name="fieldName"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        protected async Task<bool> CleanDataAsync(string collName, string fieldName, DateTime start)
        {
            try
            {
                var coll = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, collName);
                // GetCollection returns null when no client is set or the lookup threw; this is
                // reported as a failed clean.
                if (coll == null)
                {
                    return false;
                }

                // $lt matches only documents whose field holds a value that compares with the
                // date. Documents without the field are left in place.
                var filter = Builders<BsonDocument>.Filter.Lt(fieldName, start);
                await coll.DeleteManyAsync(filter);
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged with the collection, field and cutoff, then turned into
                // false so the caller goes on to the next collection.
                ChahoFW.Logger.Error(string.Format("[Mongo] Exception when clean db=[{0}] , field=[{1}], start=[{2}]", collName, fieldName, start), ex);
                return false;
            }
        }
        #endregion
    }
}
