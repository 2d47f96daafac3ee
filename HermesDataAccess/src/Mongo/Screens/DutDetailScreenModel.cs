/*
 * Searches DUT records in a MongoDB collection by a window on ProcessStartTime and by optional
 * system and result filters, pages the hits, and loads the polish steps and INIT/FINAL traces of
 * the chosen DUT. A search builds Start and End from the date and time pickers, then
 * CountPagesAsync fills Pages and sets PageIndex to 1, and then SearchPageAsync picks a query and
 * SearchAsync fills DUTs. Selecting a DUT, which SearchAsync does for the first row, starts
 * OnSelectedDUTChangedAsync, which replaces Traces; the trace commands only step TraceIndex
 * through that list. Pages, PageIndex, Start and End are shared by counting, paging and querying,
 * so CountPagesAsync must run before any page command.
 */
using ChahoFW;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Hermes.DataAccess.Mongo.Screens
{
    class DutDetailScreenModel : NotifyPropertyChangedObject
    {
        /// <summary>
        /// One entry per page of Limit records, with a 1-based Index. CountPagesAsync rebuilds the
        /// list, and SearchAsync records the first and last record times of a page once it has
        /// loaded it.
        /// </summary>
        public List<DutPageInfo> Pages { get; } = new List<DutPageInfo>();
        /// <summary>
        /// Page size, used both to count pages and as the query limit. For example, 250 matching
        /// records give 3 pages.
        /// </summary>
        public int Limit { get; } = 100;
        /// <summary>
        /// Trace list for SelectedDUT. INIT entries come first, then polish steps in ID order, then
        /// FINAL entries. It is the same list instance for the model's lifetime and is cleared and
        /// refilled in place.
        /// </summary>
        public List<DutTraceData> Traces { get; } = new List<DutTraceData>();

        /// <summary>
        /// Set while a command runs. Only CanExecuteSearchCommand reads it, so it blocks a new
        /// search but not paging or trace stepping.
        /// </summary>
        bool _InProcess = false;

        /// <summary>
        /// Counts the trace loads started by selection changes; only the latest one shows its traces.
        /// </summary>
        int _TraceLoad = 0;

        public DutDetailScreenModel()
        {
            // The commands are created before the date properties are set.
            this.InitCommands();

            // Only the date part of StartDate and the time of day of StartTime are used, so both
            // at midnight today mean the window starts at today 00:00.
            this.StartDate = DateTime.Today;
            this.StartTime = DateTime.Today;
            this.EndDate = DateTime.Today;
            // EndTime is the last millisecond of the day, so the default window covers the whole
            // of today.
            this.EndTime = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);
        }

        /// <summary>
        /// Date part of the window start. It is combined with StartTime's time of day in
        /// CanExecuteSearchCommand and ExecuteSearchCommand.
        /// </summary>
        [ChahoProperty]
        public DateTime? StartDate
        {
            get { return GetPropertyValue<DateTime?>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Only the TimeOfDay of this value is used; its date is ignored.
        /// </summary>
        [ChahoProperty]
        public DateTime? StartTime
        {
            get { return GetPropertyValue<DateTime?>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Combined window start, set only by ExecuteSearchCommand. Page queries use it as their
        /// lower bound until the next search.
        /// </summary>
        [ChahoProperty]
        public DateTime Start
        {
            get { return GetPropertyValue<DateTime>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DateTime? EndDate
        {
            get { return GetPropertyValue<DateTime?>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DateTime? EndTime
        {
            get { return GetPropertyValue<DateTime?>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Combined window end, set only by ExecuteSearchCommand. It is the upper bound for page
        /// queries that read ascending from a cached page.
        /// </summary>
        [ChahoProperty]
        public DateTime End
        {
            get { return GetPropertyValue<DateTime>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DutInfo[] DUTs
        {
            get { return GetPropertyValue<DutInfo[]>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DutInfo SelectedDUT
        {
            get { return GetPropertyValue<DutInfo>(); }
            set
            {
                SetPropertyValue(value);
                // Starts loading the traces of the new DUT. The setter does not wait for it, so
                // quick selection changes can overlap, and _TraceLoad decides which load fills
                // Traces.
                OnSelectedDUTChangedAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Equals Pages.Count after each count; it is 0 when the count found nothing or failed.
        /// </summary>
        [ChahoProperty]
        public int PageCount
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        /// <summary>
        /// 1-based index of the page shown. CountPagesAsync sets it to 1 even when Pages is empty.
        /// </summary>
        [ChahoProperty]
        public int PageIndex
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public int TraceCount
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        /// <summary>
        /// 1-based position in Traces; CurrentTrace is the entry at TraceIndex - 1, or null when
        /// there is none.
        /// </summary>
        [ChahoProperty]
        public int TraceIndex
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DutTraceData CurrentTrace
        {
            get { return GetPropertyValue<DutTraceData>(); }
            private set { SetPropertyValue(value); }
        }

        /// <summary>
        /// When set, counting and searching both keep only documents whose SystemName equals
        /// MongoSystem.SystemName.
        /// </summary>
        [ChahoProperty]
        public bool IsLocalSelf
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// IsPass, IsFail and IsReject are ORed together. When none is set, no Result filter is
        /// added at all, so every result matches.
        /// </summary>
        [ChahoProperty]
        public bool IsPass
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsFail
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsReject
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        void InitCommands()
        {
            this.SearchCommand = new RelayCommand(this.ExecuteSearchCommand, this.CanExecuteSearchCommand);
            this.FirstPageCommand = new RelayCommand(this.ExecuteFirstPageCommand, this.CanExecuteFirstPageCommand);
            this.PrevPageCommand = new RelayCommand(this.ExecutePrevPageCommand, this.CanExecutePrevPageCommand);
            this.NextPageCommand = new RelayCommand(this.ExecuteNextPageCommand, this.CanExecuteNextPageCommand);
            this.LastPageCommand = new RelayCommand(this.ExecuteLastPageCommand, this.CanExecuteLastPageCommand);

            this.FirstTraceCommand = new RelayCommand(this.ExecuteFirstTraceCommand, this.CanExecuteFirstTraceCommand);
            this.PrevTraceCommand = new RelayCommand(this.ExecutePrevTraceCommand, this.CanExecutePrevTraceCommand);
            this.NextTraceCommand = new RelayCommand(this.ExecuteNextTraceCommand, this.CanExecuteNextTraceCommand);
            this.LastTraceCommand = new RelayCommand(this.ExecuteLastTraceCommand, this.CanExecuteLastTraceCommand);
        }

        #region SearchCommand

        [ChahoProperty]
        public ICommand SearchCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Enables Search only when no command is running, all four picker values are set, and the
        /// combined start is strictly before the combined end. For example, with equal dates,
        /// StartTime 08:00 and EndTime 07:00 disable it.
        /// </summary>
        bool CanExecuteSearchCommand(object param)
        {
            if (_InProcess == true)
                return false;

            if (this.StartDate == null || this.StartTime == null || this.EndDate == null || this.EndTime == null)
                return false;

            // StartTime's time of day is added to StartDate. Any time part already on StartDate is
            // kept and the offset is added to it.
            var start = this.StartDate.Value.AddSeconds(this.StartTime.Value.TimeOfDay.TotalSeconds);
            var end = this.EndDate.Value.AddSeconds(this.EndTime.Value.TimeOfDay.TotalSeconds);

            // An equal start and end also disable the command, so the window is never empty by
            // construction.
            if (start >= end)
                return false;

            return true;
        }

        public async void ExecuteSearchCommand(object param)
        {
            _InProcess = true;

            // Start and End are derived exactly as in CanExecuteSearchCommand, so the enabled
            // check and the query window agree.
            Start = this.StartDate.Value.AddSeconds(this.StartTime.Value.TimeOfDay.TotalSeconds);
            End = this.EndDate.Value.AddSeconds(this.EndTime.Value.TimeOfDay.TotalSeconds);

            // This must come first: it rebuilds Pages and resets PageIndex to 1, which the next
            // call relies on.
            await CountPagesAsync(Start, End, Limit);

            // With no page passed and PageIndex 1, this reads ascending from Start, giving the
            // first Limit records.
            await SearchPageAsync(null, null, null);

            _InProcess = false;
        }

        #endregion

        #region FirstPageCommand

        [ChahoProperty]
        public ICommand FirstPageCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteFirstPageCommand(object param)
        {
            // Disabled when there are no pages or page 1 is already shown.
            if (Pages.Any() == false || PageIndex <= 1)
                return false;

            return true;
        }

        public async void ExecuteFirstPageCommand(object param)
        {
            _InProcess = true;

            PageIndex = 1;

            // No neighbour page is passed, so page 1 is always re-read ascending from Start with
            // no skip.
            await SearchPageAsync(null, null, null);

            _InProcess = false;
        }

        #endregion

        #region PrevPageCommand

        [ChahoProperty]
        public ICommand PrevPageCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecutePrevPageCommand(object param)
        {
            if (Pages.Any() == false || PageIndex <= 1)
                return false;

            return true;
        }

        public async void ExecutePrevPageCommand(object param)
        {
            _InProcess = true;

            // The page being left, read before PageIndex changes; Pages is 0-based, so PageIndex -
            // 1 is the current page.
            var prev = this.Pages[PageIndex - 1];
            // Clamped at 1, although the can-execute check already keeps PageIndex above 1 here.
            PageIndex = PageIndex - 1 > 1 ? PageIndex - 1 : 1;
            var cur = this.Pages[PageIndex - 1];

            // The page left goes in as the next parameter. If the new page has no cached bounds
            // but the left page does, the new page is read descending just before the left page's
            // Start. For example, moving from a loaded page 3 to an unloaded page 2 fetches the
            // 100 records nearest before page 3's first record.
            await SearchPageAsync(cur, prev, null);

            _InProcess = false;
        }

        #endregion

        #region NextPageCommand

        [ChahoProperty]
        public ICommand NextPageCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteNextPageCommand(object param)
        {
            // Disabled when there are no pages or the last page is shown.
            if (Pages.Any() == false || PageIndex >= Pages.Count)
                return false;

            return true;
        }

        public async void ExecuteNextPageCommand(object param)
        {
            _InProcess = true;

            // The page being left; its cached Stop becomes the lower bound of the next query when
            // the new page is not yet loaded.
            var prev = this.Pages[PageIndex - 1];
            // Clamped at Pages.Count, so PageIndex never runs past the list.
            PageIndex = PageIndex + 1 > Pages.Count ? Pages.Count : PageIndex + 1;
            var cur = this.Pages[PageIndex - 1];

            // The page left goes in as prev. For example, moving from a loaded page 1 reads
            // ascending from its Stop plus 1 ms up to End, taking the next 100 records.
            await SearchPageAsync(cur, null, prev);

            _InProcess = false;
        }

        #endregion

        #region LastPageCommand

        [ChahoProperty]
        public ICommand LastPageCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteLastPageCommand(object param)
        {
            if (Pages.Any() == false || PageIndex >= Pages.Count)
                return false;

            return true;
        }

        public async void ExecuteLastPageCommand(object param)
        {
            _InProcess = true;

            // With more than one page and nothing passed below, SearchPageAsync reads descending
            // from End. The last page then holds the newest Limit records: with 250 records it
            // shows records 151 to 250.
            PageIndex = Pages.Count;

            await SearchPageAsync(null, null, null);

            _InProcess = false;
        }

        #endregion

        #region FirstTraceCommand

        [ChahoProperty]
        public ICommand FirstTraceCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteFirstTraceCommand(object param)
        {
            // The four trace commands work only on the in-memory Traces list and never query the
            // database.
            if (Traces.Any() == false || TraceIndex <= 1)
                return false;

            return true;
        }

        public void ExecuteFirstTraceCommand(object param)
        {
            _InProcess = true;

            try
            {
                this.TraceIndex = 1;
                // ElementAtOrDefault gives null instead of throwing when the index is past the
                // list, for example on an empty list.
                this.CurrentTrace = Traces.ElementAtOrDefault(this.TraceIndex - 1);
            }
            catch (Exception ex)
            { }

            _InProcess = false;
        }

        #endregion

        #region PrevTraceCommand

        [ChahoProperty]
        public ICommand PrevTraceCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecutePrevTraceCommand(object param)
        {
            if (Traces.Any() == false || TraceIndex <= 1)
                return false;

            return true;
        }

        public void ExecutePrevTraceCommand(object param)
        {
            _InProcess = true;

            try
            {
                // Clamped at 1, so stepping back from the first trace stays on it.
                this.TraceIndex = this.TraceIndex > 1 ? this.TraceIndex - 1 : 1;
                this.CurrentTrace = Traces.ElementAtOrDefault(this.TraceIndex - 1);
            }
            catch (Exception ex)
            { }

            _InProcess = false;
        }

        #endregion

        #region NextTraceCommand

        [ChahoProperty]
        public ICommand NextTraceCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteNextTraceCommand(object param)
        {
            if (Traces.Any() == false || TraceIndex >= Traces.Count)
                return false;

            return true;
        }

        public void ExecuteNextTraceCommand(object param)
        {
            _InProcess = true;

            try
            {
                // Clamped at Traces.Count, so stepping forward from the last trace stays on it.
                this.TraceIndex = this.TraceIndex < Traces.Count ? this.TraceIndex + 1 : Traces.Count;
                this.CurrentTrace = Traces.ElementAtOrDefault(this.TraceIndex - 1);
            }
            catch (Exception ex) { }

            _InProcess = false;
        }

        #endregion

        #region LastTraceCommand

        [ChahoProperty]
        public ICommand LastTraceCommand
        {
            get { return GetPropertyValue<ICommand>(); }
            private set { SetPropertyValue(value); }
        }

        bool CanExecuteLastTraceCommand(object param)
        {
            if (Traces.Any() == false || TraceIndex >= Traces.Count)
                return false;

            return true;
        }

        public void ExecuteLastTraceCommand(object param)
        {
            _InProcess = true;

            try
            {
                // The last trace is at TraceIndex Traces.Count, which is list position Count - 1.
                this.TraceIndex = Traces.Count;
                this.CurrentTrace = Traces.ElementAtOrDefault(this.TraceIndex - 1);
            }
            catch (Exception ex)
            { }

            _InProcess = false;
        }

        #endregion

        private async Task CountPagesAsync(DateTime start, DateTime end, int limit)
        {
            // Cleared first, so when the collection is missing or the count throws, Pages stays
            // empty and PageCount becomes 0.
            Pages.Clear();

            try
            {
                var collDUTInfo = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                if (collDUTInfo != null)
                {
                    // Both ends are inclusive, so a record exactly at Start or End is counted.
                    var filter = Builders<BsonDocument>.Filter.Gte("ProcessStartTime", start) & Builders<BsonDocument>.Filter.Lte("ProcessStartTime", end);

                    // This filter is built the same way as in SearchAsync. Both must stay in step,
                    // or the page count will not match what the page queries return.
                    if (this.IsLocalSelf == true)
                        filter &= Builders<BsonDocument>.Filter.Eq("SystemName", MongoSystem.SystemName);

                    var fltResults = new List<FilterDefinition<BsonDocument>>();

                    if (this.IsPass == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "PASS"));

                    if (this.IsFail == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "FAIL"));

                    if (this.IsReject == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "REJECT"));

                    if (fltResults.Any())
                        filter &= Builders<BsonDocument>.Filter.Or(fltResults);

                    // Counts all matching documents on the server; only the number is fetched.
                    var count = await collDUTInfo.CountDocumentsAsync(filter);

                    // Ceiling division. With 250 records, 250 / 100 = 2 plus 1 for the remainder
                    // of 50 gives 3 pages; 200 gives 2 pages; 0 gives no pages.
                    long pageLen = count / Limit + (count % Limit == 0 ? 0 : 1);

                    for (int i = 0; i < pageLen; i++)
                    {
                        Pages.Add(new DutPageInfo() { Index = i + 1 });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("[Mongo] Exception when count DUT pages", ex);
            }

            // These run even after a failure, so the page display is always reset, with PageIndex
            // 1 even when there are no pages.
            this.PageCount = Pages.Count;
            this.PageIndex = 1;
        }

        private async Task SearchAsync(DateTime start, DateTime end, int? skip, int limit, SortDirection direction)
        {
            // Cleared first, so the previous page's rows are not shown while the query runs.
            this.DUTs = null;

            var duts = new List<DutInfo>();

            try
            {
                var collDUTInfo = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
                if (collDUTInfo != null)
                {
                    var filter = Builders<BsonDocument>.Filter.Gte("ProcessStartTime", start) & Builders<BsonDocument>.Filter.Lte("ProcessStartTime", end);

                    if (this.IsLocalSelf == true)
                        filter &= Builders<BsonDocument>.Filter.Eq("SystemName", MongoSystem.SystemName);


                    var fltResults = new List<FilterDefinition<BsonDocument>>();

                    if (this.IsPass == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "PASS"));

                    if (this.IsFail == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "FAIL"));

                    if (this.IsReject == true)
                        fltResults.Add(Builders<BsonDocument>.Filter.Eq("Result", "REJECT"));

                    if (fltResults.Any())
                        filter &= Builders<BsonDocument>.Filter.Or(fltResults);

                    // Only the fields read below are fetched. Each of them must exist in the
                    // document, because the indexers below throw on a missing field, and the catch
                    // then drops the page.
                    var projection = Builders<BsonDocument>.Projection.Include("DUTID").Include("SN").Include("ProcessStartTime").Include("ProcessStopTime").Include("PolishCount").Include("Result").Include("State");

                    // Sorting on ProcessStartTime together with Limit decides which records a
                    // bounded query returns. Descending gives the records nearest the upper bound;
                    // ascending gives those nearest the lower bound.
                    var sortDefinition = Builders<BsonDocument>.Sort.Ascending("ProcessStartTime");
                    if (direction == SortDirection.Descending)
                        sortDefinition = Builders<BsonDocument>.Sort.Descending("ProcessStartTime");

                    // A null Skip means no records are skipped; only the last fallback in
                    // SearchPageAsync passes a value.
                    var option = new FindOptions<BsonDocument, BsonDocument>()
                    {
                        Projection = projection,
                        Limit = limit,
                        Sort = sortDefinition,
                        Skip = skip,
                    };

                    using (var cursor = await collDUTInfo.FindAsync(filter, option))
                    {
                        // Each MoveNext yields one batch of documents, and the loop ends when the
                        // cursor has no more batches.
                        while (cursor.MoveNext() && cursor.Current != null)
                        {
                            foreach (var item in cursor.Current)
                            {
                                var dutInfo = new DutInfo();

                                var result = item["Result"].ToString();
                                var state = item["State"].ToString();

                                // A record with no result is shown as INPROC while its State is
                                // not DONE, and as ERROR when it is DONE.
                                if (string.IsNullOrWhiteSpace(result))
                                {
                                    if (state == "DONE")
                                        result = "ERROR";
                                    else
                                        result = "INPROC";
                                }

                                dutInfo.Result = result;
                                dutInfo.DUTID = item["DUTID"].ToString();
                                dutInfo.SN = item["SN"].ToString();
                                // The stored time is converted to local time, and this value also
                                // becomes a page bound when the page is cached.
                                dutInfo.Time = item["ProcessStartTime"].ToLocalTime();
                                dutInfo.PolishCount = item["PolishCount"].ToInt32();
                                // Duration of the process, from ProcessStartTime to
                                // ProcessStopTime, both in local time.
                                dutInfo.Span = item["ProcessStopTime"].ToLocalTime() - dutInfo.Time;

                                duts.Add(dutInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A page that failed part-way is not shown, so its bounds are not cached either.
                Logger.Error("[Mongo] Exception when search DUTs", ex);
                duts.Clear();
            }

            // Re-sorted ascending by time, so descending queries are still shown oldest first, and
            // First and Last below are the page's earliest and latest records.
            this.DUTs = duts.OrderBy(x => x.Time).ToArray();
            // Selecting the first row starts its trace load. An empty page selects null, which
            // clears the traces.
            this.SelectedDUT = this.DUTs.ElementAtOrDefault(0);

            // PageIndex is 1-based. Rows stored after CountPagesAsync can leave fewer pages than
            // PageIndex, and such a page has no bounds to keep.
            if (this.DUTs.Any() && this.PageIndex <= this.Pages.Count)
            {
                // The bounds are cached so later navigation can query this page by time instead of
                // by skip.
                var page = this.Pages[this.PageIndex - 1];

                page.Start = this.DUTs.First().Time;
                page.Stop = this.DUTs.Last().Time;

                page.HasData = true;
            }
        }

        /// <summary>
        /// Picks the query for the page now shown. Each page remembers the times of its first and
        /// last records once it has been loaded (HasData), so a known window can be queried
        /// directly instead of skipping through the collection. A loaded current page is re-read
        /// from its own Start to Stop. NextPage passes the page it left as prev, so the next page
        /// is read ascending from just after that page's Stop up to End. PrevPage passes the page
        /// it left as next, so the previous page is read descending from just before that page's
        /// Start down to Start, which gives the nearest records before it.
        /// </summary>
        private async Task SearchPageAsync(DutPageInfo current, DutPageInfo next, DutPageInfo prev)
        {
            // With no cached bounds, page 1 is read ascending from Start, the last page descending
            // from End, and any other page ascending with a skip of (PageIndex - 1) * Limit; page
            // 3, for example, skips 200. A page with one entry takes the page-1 branch, since that
            // check comes first.
            if (current?.HasData ?? false)
                await SearchAsync(current.Start, current.Stop, null, Limit, SortDirection.Ascending);
            else if (prev?.HasData ?? false)
                await SearchAsync(prev.Stop.AddMilliseconds(1), End, null, Limit, SortDirection.Ascending);
            else if (next?.HasData ?? false)
                await SearchAsync(Start, next.Start.AddMilliseconds(-1), null, Limit, SortDirection.Descending);
            else if (this.PageIndex == 1)
                await SearchAsync(Start, End, null, Limit, SortDirection.Ascending);
            else if (this.PageIndex == this.Pages.Count)
                await SearchAsync(Start, End, null, Limit, SortDirection.Descending);
            else
                await SearchAsync(Start, End, (this.PageIndex - 1) * Limit, Limit, SortDirection.Ascending);
        }

        private async Task OnSelectedDUTChangedAsync()
        {
            // Takes a new load number before the first await, so a later selection always gets a
            // higher number than this one.
            var load = ++_TraceLoad;
            // Results collect in a local list, and Traces is replaced only at the end, so an
            // overtaken load leaves Traces as it is.
            var loaded = new List<DutTraceData>();

            // A null selection skips both queries, and the empty list then clears Traces.
            if (this.SelectedDUT != null)
            {
                #region Polish Data

                // A missing collection skips the polish section without an error.
                if (await MongoSystem.IsCollectionExistAsync(MongoSystem.DatabaseName, MongoSystem.CollName_DUTPolishData) == true)
                {
                    // An exception here ends the polish section. Entries already added stay in
                    // loaded, and the trace section still runs.
                    try
                    {
                        var collPolishData = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTPolishData);
                        if (collPolishData != null)
                        {
                            // Every polish record of the DUT is read, ordered by ID, with only the
                            // ID, Request and Data fields fetched.
                            var filter = Builders<BsonDocument>.Filter.Eq("DUTID", this.SelectedDUT.DUTID);
                            var projection = Builders<BsonDocument>.Projection.Include("ID").Include("Request").Include("Data");

                            var sort = Builders<BsonDocument>.Sort.Ascending("ID");

                            var option = new FindOptions<BsonDocument, BsonDocument>()
                            {
                                Projection = projection,
                                Sort = sort,
                            };

                            using (var cursor = await collPolishData.FindAsync(filter, option))
                            {
                                while (await cursor.MoveNextAsync())
                                {
                                    foreach (var item in cursor.Current)
                                    {
                                        var dutID = this.SelectedDUT.DUTID;

                                        var polID = item.GetValue("ID").ToInt32();

                                        // HID, PID and AMOUNT are read from the embedded Request
                                        // document.
                                        var request = item.GetValue("Request") as BsonDocument;
                                        var hid = request.GetValue("HID").ToInt32();
                                        var pid = request.GetValue("PID").ToInt32();
                                        var amount = request.GetValue("AMOUNT").ToDouble();

                                        // The Data sub-document is turned into a trace collection
                                        // by MongoSystem.TraceCollectionFromBsonDocument.
                                        var coll = MongoSystem.TraceCollectionFromBsonDocument(item.GetValue("Data") as BsonDocument);

                                        // For example, ID 3, HID 1, PID 2 and AMOUNT 0.5 give
                                        // "Polish ID:3, HID=1, PID=2, amount=0.5".
                                        loaded.Add(new DutTraceData()
                                        {
                                            DUTID = dutID,
                                            Description = $"Polish ID:{polID}, HID={hid}, PID={pid}, amount={amount}",
                                            Data = coll,
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                #endregion

                #region Trace
                if (await MongoSystem.IsCollectionExistAsync(MongoSystem.DatabaseName, MongoSystem.CollName_DUTTraces) == true)
                {
                    try
                    {
                        // No null check follows, unlike the polish section; a failure here lands
                        // in the catch below.
                        var collTraceData = MongoSystem.GetCollection<BsonDocument>(MongoSystem.DatabaseName, MongoSystem.CollName_DUTTraces);

                        var filter = Builders<BsonDocument>.Filter.Eq("DUTID", this.SelectedDUT.DUTID);
                        var projection = Builders<BsonDocument>.Projection.Include("Traces");
                        // Only the first document matching the DUTID is read, and only its Traces
                        // array is fetched.
                        var option = new FindOptions<BsonDocument, BsonDocument>()
                        {
                            Projection = projection,
                            Limit = 1
                        };

                        using (var cursor = await collTraceData.FindAsync(filter, option))
                        {
                            while (await cursor.MoveNextAsync())
                            {
                                foreach (var item in cursor.Current)
                                {
                                    var dutID = this.SelectedDUT.DUTID;

                                    var traces = item.GetValue("Traces") as BsonArray;
                                    // A missing Traces field or one that is not an array makes the
                                    // cast give null, and the document adds nothing.
                                    if (traces != null)
                                    {
                                        for (int i = 0; i < traces.Count; i++)
                                        {
                                            var trace = traces[i] as BsonDocument;
                                            var state = trace.GetValue("State").ToString();

                                            // Only INIT and FINAL entries are kept; every other
                                            // State is ignored.
                                            if (state == "INIT")
                                            {
                                                var coll = MongoSystem.TraceCollectionFromBsonDocument(trace.GetValue("Data") as BsonDocument);
                                                // Inserting at 0 puts INIT before the polish entries
                                                // already in the list.
                                                loaded.Insert(0, new DutTraceData()
                                                {
                                                    DUTID = dutID,
                                                    Description = "INIT",
                                                    Data = coll,
                                                });
                                            }
                                            else if (state == "FINAL")
                                            {
                                                var coll = MongoSystem.TraceCollectionFromBsonDocument(trace.GetValue("Data") as BsonDocument);
                                                // FINAL is appended after the polish entries.
                                                loaded.Add(new DutTraceData()
                                                {
                                                    DUTID = dutID,
                                                    Description = "FINAL",
                                                    Data = coll,
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                #endregion
            }

            // A later selection has started its own load, which shows its traces instead.
            if (load != _TraceLoad)
                return;
            // Only the newest load gets here, so the list is replaced once per surviving load.
            Traces.Clear();
            Traces.AddRange(loaded);

            try
            {
                // The view returns to the first trace. On an empty list, TraceIndex is 1,
                // TraceCount is 0 and CurrentTrace is null.
                this.TraceIndex = 1;
                this.TraceCount = Traces.Count;
                this.CurrentTrace = Traces.ElementAtOrDefault(this.TraceIndex - 1);
            }
            catch (Exception ex)
            { }
        }

    }
}
