/*
 * Tests of the DUT detail screen model against the fixture's in-memory MongoDB server. They cover
 * searching a day's DUTs with result and station filters, turning pages, and stepping through the
 * saved traces of the selected DUT. Each DUT is stored through StoreDutAsync with its tuning start
 * and end set. Commands run in the background, so every check follows a wait that polls until
 * SearchCommand can execute again or a trace is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Hermes.Data;
using Hermes.DataAccess.Mongo.Screens;
using Xunit;

namespace Hermes.Tests
{
    public class DetailScreenTests : AccessorTests
    {
        public DetailScreenTests(MongoFixture mongo) : base(mongo)
        {
        }

        /// <summary>
        /// Runs a command of the model and waits until it has finished.
        /// </summary>
        private static void Run(DutDetailScreenModel model, System.Windows.Input.ICommand command)
        {
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            // Waiting on SearchCommand for every command relies on search being unavailable while
            // any of the model's background work runs.
            MongoFixture.WaitFor(() => model.SearchCommand.CanExecute(null));
        }

        /// <summary>
        /// The search window covers the day from midnight to 23:00, so all DUTs stored between
        /// those hours fall inside it.
        /// </summary>
        private static DutDetailScreenModel Model(DateTime day) => new DutDetailScreenModel
        {
            StartDate = day,
            StartTime = day,
            EndDate = day,
            EndTime = day.AddHours(23),
        };

        [Fact]
        public async Task SearchListsTheFirstPageInTimeOrder()
        {
            var day = new DateTime(2024, 6, 10, 0, 0, 0, DateTimeKind.Local);
            var polished = await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, day.AddHours(12), "ST-01", new PolishRequest { HID = 1, PID = 1, Amount = 1 });
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Failed, day.AddHours(9));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Error, day.AddHours(8));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Rejected, day.AddHours(11), "ST-02");
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.InProcess, day.AddHours(10));

            var model = Model(day);
            Run(model, model.SearchCommand);

            Assert.Equal((1, 1), (model.PageCount, model.PageIndex));
            // The listing runs by start time from 8 to 12 o'clock, not in the order the DUTs were
            // stored.
            Assert.Equal(new[] { "ERROR", "FAIL", "INPROC", "REJECT", "PASS" }, model.DUTs.Select(x => x.Result));
            Assert.Equal(new[] { 8, 9, 10, 11, 12 }, model.DUTs.Select(x => x.Time.Hour));
            var last = model.DUTs.Last();
            // DUTID shows the long serial, and Span is the one minute that StoreDutAsync puts
            // between tuning start and end.
            Assert.Equal((polished.LongSN, polished.SN, 1, TimeSpan.FromMinutes(1)), (last.DUTID, last.SN, last.PolishCount, last.Span));

            model.IsPass = true;
            model.IsReject = true;
            Run(model, model.SearchCommand);
            // With IsPass and IsReject set, only those two results remain.
            Assert.Equal(new[] { "REJECT", "PASS" }, model.DUTs.Select(x => x.Result));

            model.IsLocalSelf = true;
            Run(model, model.SearchCommand);
            // IsLocalSelf keeps only the accessor's own system ST-01, which drops the reject
            // stored under ST-02.
            Assert.Equal(new[] { "PASS" }, model.DUTs.Select(x => x.Result));

            // A DUT stored between the count and the page read is listed, though no page counted it.
            var before = day.AddDays(-1);
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(model.PageCount))
                    MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, before.AddHours(8)).Wait();
            };
            model.StartDate = before;
            model.EndDate = before;
            Run(model, model.SearchCommand);
            Assert.Equal((0, 1), (model.PageCount, model.DUTs.Length));
        }

        [Fact]
        public async Task TracesOfTheSelectedDutStepInOrder()
        {
            var day = new DateTime(2024, 6, 12, 0, 0, 0, DateTimeKind.Local);
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, day.AddHours(8), "ST-01",
                new PolishRequest { HID = 1, PID = 2, Amount = 0.5 }, new PolishRequest { HID = 3, PID = 4, Amount = 0.25 });
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Failed, day.AddHours(9));

            var model = Model(day);
            Run(model, model.SearchCommand);
            // Nothing here selects a DUT, so the model is expected to pick the first one after the
            // search and load its traces by itself.
            MongoFixture.WaitFor(() => model.CurrentTrace != null);

            // Amounts are interpolated with the current culture, matching how the descriptions are
            // expected to format them.
            var polished = new[] { "INIT", $"Polish ID:1, HID=1, PID=2, amount={0.5}", $"Polish ID:2, HID=3, PID=4, amount={0.25}", "FINAL" };
            Assert.Equal(polished, model.Traces.Select(x => x.Description));
            // TraceIndex counts from 1.
            Assert.Equal((1, 4, "INIT"), (model.TraceIndex, model.TraceCount, model.CurrentTrace.Description));
            // INIT was saved from Traces(0.9), so its first S11 value is 0.9.
            Assert.Equal(0.9, model.CurrentTrace.Data.GetTrace(ChahoFW.SParameterEnum.S11).SData[0]);
            Assert.False(model.PrevTraceCommand.CanExecute(null));
            Assert.False(model.FirstTraceCommand.CanExecute(null));

            model.NextTraceCommand.Execute(null);
            Assert.Equal((2, model.Traces[1]), (model.TraceIndex, model.CurrentTrace));
            model.LastTraceCommand.Execute(null);
            Assert.Equal((4, "FINAL"), (model.TraceIndex, model.CurrentTrace.Description));
            Assert.False(model.NextTraceCommand.CanExecute(null));
            Assert.False(model.LastTraceCommand.CanExecute(null));
            model.PrevTraceCommand.Execute(null);
            Assert.Equal(3, model.TraceIndex);
            model.FirstTraceCommand.Execute(null);
            Assert.Equal((1, "INIT"), (model.TraceIndex, model.CurrentTrace.Description));

            // Selecting another DUT and back before its traces are loaded shows only the last one's.
            var shown = model.CurrentTrace;
            model.SelectedDUT = model.DUTs[1];
            model.SelectedDUT = model.DUTs[0];
            MongoFixture.WaitFor(() => model.CurrentTrace != shown);
            // The pause gives a late load of the other DUT's two traces time to arrive, so the
            // checks below would catch it replacing the four.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(polished, model.Traces.Select(x => x.Description));
            Assert.Equal(4, model.TraceCount);
        }

        [Fact]
        public async Task PagesTurnToLaterAndEarlierDuts()
        {
            var day = new DateTime(2024, 6, 11, 0, 0, 0, DateTimeKind.Local);
            for (int i = 0; i < 101; i++)
                await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, day.AddMinutes(i));

            var model = Model(day);
            Run(model, model.SearchCommand);
            // 101 DUTs at 100 per page make two pages, the first holding minutes 0 to 99.
            Assert.Equal((2, 1, 100), (model.PageCount, model.PageIndex, model.DUTs.Length));
            Assert.False(model.PrevPageCommand.CanExecute(null));

            Run(model, model.NextPageCommand);
            Assert.Equal(2, model.PageIndex);
            Assert.Equal(new[] { day.AddMinutes(100) }, model.DUTs.Select(x => x.Time));
            Assert.False(model.NextPageCommand.CanExecute(null));

            Run(model, model.PrevPageCommand);
            Assert.Equal(1, model.PageIndex);
            Assert.Equal(Enumerable.Range(0, 100).Select(x => day.AddMinutes(x)), model.DUTs.Select(x => x.Time));
        }
    }
}
