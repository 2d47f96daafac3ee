/*
 * Checks the statistics screen model against DUT records written through the shared accessor.
 * StoreTwoDaysAsync seeds a fixed two-day data set. Search then fills the model's date window,
 * runs SearchCommand and waits for it to finish. The single test checks four things against that
 * data: the property-change notifications, the overall and per-day counts, the polish totals and
 * the local-station filter. It also checks that a reversed time range cannot be searched, and that
 * a stored document without a result makes the search log an error and report zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hermes.Data;
using Hermes.DataAccess.Mongo.Screens;
using Xunit;

namespace Hermes.Tests
{
    public class StatisticsScreenTests : AccessorTests
    {
        /// <summary>
        /// Fixed local midnight, so every stored time and the bracket labels are predictable; the
        /// labels "04" and "05" are the day of month of Day1 and of the next day.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2024, 3, 4, 0, 0, 0, DateTimeKind.Local);
        public StatisticsScreenTests(MongoFixture mongo) : base(mongo)
        {
        }

        /// <summary>
        /// Seeds seven DUTs: day one has two passes and one fail, and day two has a reject, an
        /// error and two passes. Only the last DUT is stamped "ST-02", so the local-only search
        /// must drop it. Polish on HID 1/PID 2 sums to 0.5 + 0.25 + 1 = 1.75, or 0.75 without the
        /// ST-02 DUT.
        /// </summary>
        private async Task StoreTwoDaysAsync()
        {
            var day2 = Day1.AddDays(1);
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, Day1.AddHours(8));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, Day1.AddHours(9), "ST-01",
                new PolishRequest { HID = 1, PID = 2, Amount = 0.5 }, new PolishRequest { HID = 1, PID = 2, Amount = 0.25 });
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Failed, Day1.AddHours(10), "ST-01", new PolishRequest { HID = 3, PID = 1, Amount = 1 });
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Rejected, day2.AddHours(8));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Error, day2.AddHours(9));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, day2.AddHours(10));
            await MongoFixture.StoreDutAsync(accessor, DUTStateEnum.Passed, day2.AddHours(11), "ST-02", new PolishRequest { HID = 1, PID = 2, Amount = 1 });
        }

        private static DutStatisticsScreenModel Search(bool localOnly, List<string> changed = null)
        {
            var model = new DutStatisticsScreenModel
            {
                StartDate = Day1,
                StartTime = Day1,
                EndDate = Day1.AddDays(1),
                EndTime = Day1.AddHours(23).AddMinutes(59),
                IsLocalSelf = localOnly,
            };
            // Subscribed before Execute so notifications raised while the search runs are
            // recorded; with a null list they are ignored.
            model.PropertyChanged += (s, e) => changed?.Add(e.PropertyName);
            Assert.True(model.SearchCommand.CanExecute(null));
            model.SearchCommand.Execute(null);
            // Execute returns before the search completes, so the helper polls until the command
            // becomes executable again before reading results.
            MongoFixture.WaitFor(() => model.SearchCommand.CanExecute(null));
            return model;
        }

        [Fact]
        public async Task SearchCountsResultsBracketsAndPolish()
        {
            await StoreTwoDaysAsync();
            var changed = new List<string>();

            var model = Search(false, changed);

            // Subset rather than equality, because the model may raise notifications for other
            // properties too.
            Assert.Subset(new HashSet<string>(changed), new HashSet<string> { "Total", "Passed", "Yield", "TimeBrackets", "PolishRecords" });
            // FirstPass is 2, matching the two passed DUTs stored without any polish request.
            Assert.Equal((7, 4, 1, 1, 1, 2), (model.Total, model.Passed, model.Failed, model.Rejected, model.Error, model.FirstPass));
            // These numbers fit passes divided by passes plus fails: 4 / (4 + 1) = 0.8, and first
            // passes 2 / 5 = 0.4.
            Assert.Equal(0.8, model.Yield, 9);
            Assert.Equal(0.4, model.FirstPassPercent, 9);
            // One bracket per day, with each DUT counted in the day of its process start time.
            Assert.Equal(new[] { ("04", 3, 2, 1, 0, 0, 1), ("05", 4, 2, 0, 1, 1, 1) },
                model.TimeBrackets.Select(x => (x.Label, x.Total, x.Pass, x.Fail, x.Reject, x.Error, x.FP)));
            // Day one gives 2 / (2 + 1); on day two the reject and error fall out, giving 2 / 2 =
            // 1.0.
            Assert.Equal(new[] { 2 / 3.0, 1.0 }, model.TimeBrackets.Select(x => x.Yield));
            // Requests with the same HID and PID are summed across DUTs, so the three HID 1
            // requests collapse into one 1.75 record.
            Assert.Equal(new[] { (1, 2, 1.75), (3, 1, 1.0) },
                model.PolishRecords.OrderBy(x => x.HID).Select(x => (x.HID, x.PID, x.Amount)));

            // Local-only keeps six DUTs and three passes once the ST-02 pass is dropped.
            var local = Search(true);
            Assert.Equal((6, 3), (local.Total, local.Passed));
            Assert.Equal(0.75, local.PolishRecords.Single(x => x.HID == 1).Amount, 9);

            // Start at 10:00 and end at 09:00 on the same day must disable the command.
            var reversed = new DutStatisticsScreenModel { StartDate = Day1, StartTime = Day1.AddHours(10), EndDate = Day1, EndTime = Day1.AddHours(9) };
            Assert.False(reversed.SearchCommand.CanExecute(null));

            // A document without a result fails the search, and the failure is logged.
            mongo.Collection("DUT_INFO").InsertOne(new MongoDB.Bson.BsonDocument { { "ProcessStartTime", Day1.AddHours(12) }, { "PolishCount", 0 } });
            var log = new System.IO.StringWriter();
            var error = Console.Error;
            // Console.Error is swapped to capture the logged failure; the finally block restores
            // it so later tests write to the real stream.
            Console.SetError(log);
            try
            {
                Assert.Equal(0, Search(false).Total);
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("Exception when search statistics", log.ToString());
        }
    }
}
