/*
 * Tallies test results read from a MongoDB collection over a user-chosen date and time range. It
 * reports pass, fail, reject, error and first-pass counts, both in total and per time bracket, and
 * sums polish amounts for each HID and PID pair. The view model joins separate date and time
 * properties into one range and splits it into year, month, day or hour brackets depending on its
 * length. It then pages through the records in ascending ProcessStartTime order, publishing the
 * totals through its properties only after all pages are read. A shared _InProcess flag disables
 * the search command while a run is active, and two debug routines fill the same properties with
 * random figures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using MongoDB.Bson;
using MongoDB.Driver;

using ChahoFW;
using ChahoFW.Client.Chart;

using Hermes.Data;

namespace Hermes.DataAccess.Mongo.Screens
{
	internal class DutPageInfo
	{
		public int Index { get; set; }

		public Boolean HasData { get; set; }

		public DateTime Start { get; set; }

		public DateTime Stop { get; set; }
	}

	/// <summary>
	/// 
	/// </summary>
	internal class DutInfo
	{
		/// <summary>
		/// 
		/// </summary>
		public string DUTID { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public string SN { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public string Result { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public int PolishCount { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public TimeSpan Span { get; set; }
	}

	/// <summary>
	/// 
	/// </summary>
	public class DutTraceData
	{
		/// <summary>
		/// 
		/// </summary>
		public string DUTID { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public TraceCollection Data { get; set; }
	}

	/// <summary>
	/// DutStatisticsScreen.xaml 的互動邏輯
	/// </summary>
	public partial class DutStatisticsScreen : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// 
		/// </summary>
		public DutStatisticsScreen ()
		{
			InitializeComponent ();
		}
	}

	/// <summary>
	/// 
	/// </summary>
	internal class DutStatisticsScreenModel : NotifyPropertyChangedObject
	{
		/// <summary>
		/// 
		/// </summary>
		public DutStatisticsScreenModel ()
		{
			// Commands are created before the date properties are set. The defaults cover the
			// whole current day, from midnight to the last millisecond.
			InitCommands ();

			StartDate = DateTime.Today;
			StartTime = DateTime.Today;

			EndDate = DateTime.Today;
			// Only the time-of-day part of this value is used later, where it is added to EndDate,
			// so the date it carries does not matter.
			EndTime = DateTime.Today.AddHours (23).AddMinutes (59).AddSeconds (59).AddMilliseconds (999);
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public DateTime? StartDate
		{
			// A query bound is this value plus StartTime's time of day, so any time already on
			// StartDate is kept and added to.
			get { return GetPropertyValue<DateTime?> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public DateTime? StartTime
		{
			// Only TimeOfDay is read from this value, and its date part is ignored.
			get { return GetPropertyValue<DateTime?> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public DateTime? EndDate
		{
			get { return GetPropertyValue<DateTime?> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public DateTime? EndTime
		{
			get { return GetPropertyValue<DateTime?> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public List<DutInfo> DUTs
		{
			get { return GetPropertyValue<List<DutInfo>> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 Passed
		{
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 FirstPass
		{
			// In a search this counts PASS records whose PolishCount is 0.
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 Failed
		{
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 Rejected
		{
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 Error
		{
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Int32 Total
		{
			get { return GetPropertyValue<Int32> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public double Yield
		{
			// A search sets this to Passed / (Passed + Failed), leaving rejects and errors out of
			// the denominator. It stays 0 when that sum is 0.
			get { return GetPropertyValue<double> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public double FirstPassPercent
		{
			get { return GetPropertyValue<double> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public TimeBracket[] TimeBrackets
		{
			// ResetCounters sets this to null when a run starts. At the end of a run it is
			// replaced by the brackets in ascending Start order.
			get { return GetPropertyValue<TimeBracket[]> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public PolishRequest[] PolishRecords
		{
			// Holds one entry per distinct HID and PID pair, with the amounts from all matching
			// records summed.
			get { return GetPropertyValue<PolishRequest[]> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public Boolean IsLocalSelf
		{
			// When true, the search adds a filter so that only records whose SystemName equals
			// MongoSystem.SystemName are counted.
			get { return GetPropertyValue<Boolean> (); }
			set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		private void InitCommands ()
		{
			// The CanExecute check runs before ExecuteSearchCommand dereferences the four nullable
			// date values.
			this.SearchCommand = new RelayCommand (this.ExecuteSearchCommand, this.CanExecuteSearchCommand);
		}

		/// <summary>
		/// 
		/// </summary>
		[ChahoProperty]
		public System.Windows.Input.ICommand SearchCommand
		{
			get { return GetPropertyValue<System.Windows.Input.ICommand> (); }
			private set { SetPropertyValue (value); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		private bool CanExecuteSearchCommand (object param)
		{
			// This blocks a second search while an earlier one is still awaiting the database.
			if (_InProcess)
			{
				return false;
			}

			if (StartDate == null || StartTime == null || EndDate == null || EndTime == null)
			{
				return false;
			}

			// For example, a date at midnight plus a time of 08:30 gives 08:30 on that date. Equal
			// or reversed bounds disable the search.
			DateTime qs = StartDate.Value.AddSeconds (StartTime.Value.TimeOfDay.TotalSeconds);
			DateTime qe = EndDate.Value.AddSeconds (EndTime.Value.TimeOfDay.TotalSeconds);

			if (qs >= qe)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Each run sets this to true at its start and back to false when it ends.
		/// </summary>
		private bool _InProcess = false;

		/// <summary>
		/// Fills the counters, brackets and polish records with random numbers instead of querying.
		/// Here Yield uses Total as its denominator, unlike the search.
		/// </summary>
		private void _DebugTest ()
		{
			_InProcess = true;
			ResetCounters ();

			List<PolishRequest> polish = new List<PolishRequest> ();

			DateTime start = StartDate.Value.AddSeconds (StartTime.Value.TimeOfDay.TotalSeconds);
			DateTime end = EndDate.Value.AddSeconds (EndTime.Value.TimeOfDay.TotalSeconds);

			List<TimeBracket> brackets = this.GenerateBrackets (start, end).OrderBy (x => x.Start).ToList ();
			
			Random rand = new Random (DateTime.Now.GetHashCode ());

			var pass = 0;
			var fail = 0;
			var rej = 0;
			var err = 0;
			var fp = 0;
			var total = 0;

			foreach (var t in brackets)
			{
				// Next(-5, 3) returns -5 to 2, and negative values are clamped, so six of the
				// eight possible draws give 0.
				t.Error = rand.Next (-5, 3);
				if (t.Error < 0) t.Error = 0;
				t.Reject = rand.Next (3, 12);
				t.Fail = rand.Next (8, 22);
				t.Pass = rand.Next (190, 255);
				t.FP = rand.Next (15, 35);
				t.Total = t.Error + t.Fail + t.Pass + t.Reject;

				pass += t.Pass;
				fail += t.Fail;
				rej += t.Reject;
				err += t.Error;
				fp += t.FP;
				total += t.Total;

				t.Yield = Convert.ToDouble (t.Pass) / Convert.ToDouble (t.Total);
			}

			Passed = pass;
			Failed = fail;
			Rejected = rej;
			Error = err;
			FirstPass = fp;
			Total = total;

			Yield = Convert.ToDouble (Passed) / Convert.ToDouble (Total);

			this.TimeBrackets = brackets.ToArray ();

			var h = new List<int> { 5, 24, 31, 47, 53 };
			var p = new List<int> { 9, 18, 41, 53, 60, 60, 66, 70, 75 };

			int hmax = 54;
			int pmax = 76;

			for (int z = 0; z < Passed; z++)
			{
				// The upper bound rand.Next(0, 40) is drawn again on every iteration, so the inner
				// loop has no fixed count.
				for (int z2 = 0; z2 < rand.Next(0, 40); z2++)
				{
					int hid = rand.Next(0, hmax);
					int pid = rand.Next(0, pmax);

					// A draw maps to one more than the index of the first threshold at or above
					// it. For example, 30 maps to 31 at index 2, giving HID 3. hmax keeps every
					// draw at or below the last threshold.
					hid = h.IndexOf(h.First(x => x >= hid)) + 1;
					pid = p.IndexOf(p.First(x => x >= pid)) + 1;

					var q = polish.FirstOrDefault (x => x.HID == hid && x.PID == pid);
					if (q == null)
					{
						q = new PolishRequest { HID = hid, PID = pid };
						polish.Add (q);
					}

					// Each hit adds between 0.01 and 0.02 to that pair's amount.
					q.Amount += 0.01 + 0.01 * rand.NextDouble();
				}
			}

			this.PolishRecords = polish.ToArray ();

			_InProcess = false;
		}

		/// <summary>
		/// Works the same way as _DebugTest, but with smaller per-bracket ranges and a nine-value
		/// HID threshold list capped by hmax.
		/// </summary>
		private void _DebugTest2 ()
		{
			_InProcess = true;
			ResetCounters ();

			List<PolishRequest> polish = new List<PolishRequest> ();

			DateTime start = StartDate.Value.AddSeconds (StartTime.Value.TimeOfDay.TotalSeconds);
			DateTime end = EndDate.Value.AddSeconds (EndTime.Value.TimeOfDay.TotalSeconds);

			List<TimeBracket> brackets = this.GenerateBrackets (start, end).OrderBy (x => x.Start).ToList ();

			Random rand = new Random (DateTime.Now.GetHashCode ());

			var pass = 0;
			var fail = 0;
			var rej = 0;
			var err = 0;
			var fp = 0;
			var total = 0;

			foreach (var t in brackets)
			{
				t.Error = rand.Next (-5, 3);
				if (t.Error < 0) t.Error = 0;
				t.Reject = rand.Next (3, 14);
				t.Fail = rand.Next (6, 17);
				t.Pass = rand.Next (100, 150);
				t.FP = rand.Next (3, 10);
				t.Total = t.Error + t.Fail + t.Pass + t.Reject;

				pass += t.Pass;
				fail += t.Fail;
				rej += t.Reject;
				err += t.Error;
				fp += t.FP;
				total += t.Total;

				t.Yield = Convert.ToDouble (t.Pass) / Convert.ToDouble (t.Total);
			}

			Passed = pass;
			Failed = fail;
			Rejected = rej;
			Error = err;
			FirstPass = fp;
			Total = total;

			Yield = Convert.ToDouble (Passed) / Convert.ToDouble (Total);

			this.TimeBrackets = brackets.ToArray ();

			var h = new List<int> { 15, 16, 35, 60, 74, 91, 105, 106, 121 };
			var p = new List<int> { 9, 18, 41, 53, 60, 60, 66, 70, 75 };

			int hmax = 122;
			int pmax = 76;

			for (int z = 0; z < Passed; z++)
			{
				for (int z2 = 0; z2 < rand.Next(0, 40); z2++)
				{
					int hid = rand.Next(0, hmax);
					int pid = rand.Next(0, pmax);

					hid = h.IndexOf(h.First(x => x >= hid)) + 1;
					pid = p.IndexOf(p.First(x => x >= pid)) + 1;

					var q = polish.FirstOrDefault (x => x.HID == hid && x.PID == pid);
					if (q == null)
					{
						q = new PolishRequest { HID = hid, PID = pid };
						polish.Add (q);
					}

					q.Amount += 0.01 + 0.01 * rand.NextDouble();
				}
			}

			this.PolishRecords = polish.ToArray ();

			_InProcess = false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="param"></param>
		public async void ExecuteSearchCommand (Object param)
		{
			// The flag is set before the first await, so the command stays disabled for the whole
			// asynchronous run.
			_InProcess = true;

			ResetCounters ();

			// This relies on CanExecuteSearchCommand having already rejected null dates.
			DateTime start = StartDate.Value.AddSeconds (StartTime.Value.TimeOfDay.TotalSeconds);
			DateTime end = EndDate.Value.AddSeconds (EndTime.Value.TimeOfDay.TotalSeconds);

			List<TimeBracket> brackets = this.GenerateBrackets (start, end).OrderBy (x => x.Start).ToList ();
			// The last matched bracket is cached because records arrive in time order, so
			// consecutive records usually share a bracket.
			TimeBracket bracketCurrent = brackets.FirstOrDefault ();

			int pass = 0;
			int fail = 0;
			int rej = 0;
			int err = 0;
			int fp = 0;
			int total = 0;

			try
			{
				// When the collection is null nothing is published, and the properties keep the
				// zeros set by ResetCounters.
				IMongoCollection<BsonDocument> coll = MongoSystem.GetCollection<BsonDocument> (MongoSystem.DatabaseName, MongoSystem.CollName_DUTInfo);
				if (coll != null)
				{
					List<PolishRequest> polish = new List<PolishRequest> ();

					// Each pass queries start to end in ascending order, with at most 10000
					// records. After each record, start moves 1 ms past that record's time, so the
					// next query resumes after it.
					while (start < end)
					{
						FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.Gte<DateTime>("ProcessStartTime", start) &
							Builders<BsonDocument>.Filter.Lte<DateTime>("ProcessStartTime", end);

						if (this.IsLocalSelf == true)
						{
							filter &= Builders<BsonDocument>.Filter.Eq<String> ("SystemName", MongoSystem.SystemName);
						}

						// The projection keeps only the four fields read below.
						ProjectionDefinition<BsonDocument> p = Builders<BsonDocument>.Projection
							.Include ("ProcessStartTime")
							.Include ("PolishCount")
							.Include ("PolishAmount")
							.Include ("Result");

						SortDefinition<BsonDocument> sort = Builders<BsonDocument>.Sort.Ascending ("ProcessStartTime");

						var count = 0;

						using (var cursor = await coll.FindAsync <BsonDocument> (filter, new FindOptions<BsonDocument, BsonDocument> { Projection = p, Limit = 10000, Sort = sort }))
						{
							while (cursor.MoveNext () && cursor.Current != null)
							{
								foreach (BsonDocument b in cursor.Current)
								{
									// MongoDB stores dates as UTC. Converting to local time lets
									// the value be compared with bracket bounds, which are built
									// from local date and time picker values.
									DateTime time = b["ProcessStartTime"].ToLocalTime ();
									// If the time falls outside the cached bracket, all brackets
									// are searched again. A record that matches none still counts
									// toward the overall totals.
									if (bracketCurrent != null)
									{
										if (bracketCurrent.Start <= time && time <= bracketCurrent.Stop)
										{
										}
										else
										{
											bracketCurrent = null;
										}
									}

									if (bracketCurrent == null)
									{
										bracketCurrent = brackets?.FirstOrDefault (x => x.Start <= time && time <= x.Stop);
									}

									// Every record counts toward Total and the page count,
									// whatever its Result.
									total++;
									count++;

									if (bracketCurrent != null)
									{
										bracketCurrent.Total += 1;
									}

									// The BsonValue is compared with a string. A Result other than
									// these four values adds to Total only.
									if (b["Result"] == "PASS")
									{
										pass += 1;
										if (bracketCurrent != null)
										{
											bracketCurrent.Pass += 1;
										}

										// A first pass is a PASS whose PolishCount equals 0.
										if (b["PolishCount"] == 0)
										{
											fp += 1;
											if (bracketCurrent != null)
											{
												bracketCurrent.FP += 1;
											}
										}
									}
									else if (b["Result"] == "FAIL")
									{
										fail += 1;
										if (bracketCurrent != null)
										{
											bracketCurrent.Fail += 1;
										}
									}
									else if (b["Result"] == "REJECT")
									{
										rej += 1;
										if (bracketCurrent != null)
										{
											bracketCurrent.Reject += 1;
										}
									}
									else if (b["Result"] == "ERROR")
									{
										err += 1;
										if (bracketCurrent != null)
										{
											bracketCurrent.Error += 1;
										}
									}

									// Moving start here is what makes the outer loop advance.
									// Without it the same page would be fetched forever.
									start = time.AddMilliseconds (1);

									// A record without a PolishAmount array, or with malformed
									// entries, throws here. The exception is swallowed so the
									// record stays counted. Entries added before the failure are
									// kept.
									try
									{
										var polishes = b["PolishAmount"]?.AsBsonArray;
										if (polishes != null)
										{
											foreach (var b2 in polishes)
											{
												int hid = b2["HID"].AsInt32;
												int pid = b2["PID"].AsInt32;

												double amount = b2["Amount"].AsDouble;

												// A linear search merges amounts for the same HID
												// and PID pair across all records.
												var polish1= polish.FirstOrDefault (x => x.HID == hid && x.PID == pid);
												if (polish1 == null)
												{
													polish1 = new PolishRequest { HID = hid, PID = pid };
													polish.Add (polish1);
												}

												polish1.Amount += amount;
											}
										}
									}
									catch (Exception)
									{
									}
								}
							}
						}

						// An empty page means every record up to end has been read.
						if (count <= 0)
						{
							break;
						}
					}

					this.Passed = pass;
					this.Failed = fail;
					this.Rejected = rej;
					this.Error = err;
					this.FirstPass= fp;
					this.Total = total;

					// Example: 90 passes, 10 fails and 5 rejects give a Yield of 0.9.
					var denominator = pass + fail;
					if (denominator > 0)
					{
						this.Yield = Convert.ToDouble (this.Passed) / Convert.ToDouble (denominator);
						this.FirstPassPercent = Convert.ToDouble (this.FirstPass) / Convert.ToDouble (denominator);
					}

					// Each bracket's yield uses the same pass-plus-fail denominator. Brackets with
					// no passes or fails keep their yield unchanged.
					foreach (var t in brackets)
					{
						denominator = t.Pass + t.Fail;
						if (denominator > 0)
						{
							t.Yield = Convert.ToDouble (t.Pass) / Convert.ToDouble (denominator);
						}
					}

					// Results are published only here, after every page has been read.
					this.PolishRecords = polish.ToArray ();

					this.TimeBrackets = brackets.ToArray ();
				}
			}
			catch (Exception ex)
			{
				// After an exception nothing found so far is published. The flag below is still
				// cleared, so the search can run again.
				Logger.Error ("[Mongo] Exception when search statistics", ex);
			}

			_InProcess = false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		private List<TimeBracket> GenerateBrackets (DateTime start, DateTime end)
		{
			// The span picks the granularity. The default range, from midnight to 23:59:59.999,
			// spans just under one day and so gets 24 hourly brackets.
			List<TimeBracket> list = new List<TimeBracket> ();

			var span = end-start;

			if (span.TotalDays > 365) // several years
			{
				this.GenerateBracketsByYear (list, start, end);
			}
			else if (span.TotalDays > 31)
			{
				this.GenerateBracketsByMonth (list, start, end);
			}
			else if (span.TotalDays >= 1)
			{
				this.GenerateBracketsByDay (list, start, end);
			}
			else
			{
				this.GenerateBracketsByHour (list, start, end);
			}

			return list;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="list"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		private void GenerateBracketsByYear (List<TimeBracket> list, DateTime start, DateTime end)
		{
			// The first bracket starts at start and each later one at 1 January. Each ends on 31
			// December at 23:59:59.999, or at end, whichever comes first.
			DateTime d = start;
			while (d < end)
			{
				DateTime tb = d;
				DateTime te = new DateTime (d.Year, 12, 31, 23, 59, 59, 999);
				if (te > end)
				{
					te = end;
				}

				// This stops the loop if a bracket would be empty, so no zero-length bracket is
				// added.
				if (tb >= te)
				{
					break;
				}

				TimeBracket br = new TimeBracket { Label = d.ToString ("yyyy"), Start = tb, Stop = te };
				list.Add (br);

				d = new DateTime (d.Year, 1, 1, 0, 0, 0, 0).AddYears (1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="list"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		private void GenerateBracketsByMonth (List<TimeBracket> list, DateTime start, DateTime end)
		{
			DateTime d = start;

			while (d < end)
			{
				DateTime tb = d;
				// The month's last day is found by moving to day 1, adding a month and subtracting
				// a day. A day in a 30-day month gives 30.
				DateTime te = new DateTime (d.Year, d.Month, d.AddDays (1 - d.Day).AddMonths (1).AddDays (-1).Day, 23, 59, 59, 999);
				if (te > end)
				{
					te = end;
				}

				if (tb >= te)
				{
					break;
				}

				// The label is the first three letters of the English month name, whatever the
				// current culture.
				var m = new TimeBracket { Label = d.ToString ("MMM", new System.Globalization.CultureInfo ("en-us")).Substring (0, 3), Start = tb, Stop = te };
				list.Add (m);

				d = new DateTime (d.Year, d.Month, 1, 0, 0, 0, 0).AddMonths (1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="list"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		private void GenerateBracketsByWeek (List<TimeBracket> list, DateTime start, DateTime end)
		{
			DateTime d = new DateTime (start.Year, start.Month, start.Day);

			// This maps DayOfWeek so that Monday becomes 0 and Sunday becomes 6.
			int dows = Convert.ToInt32 (d.DayOfWeek);
			dows = (dows == 0) ? 6 : dows - 1;

			var d1 = d.AddDays (1 - dows);

			while (d.Year <= end.Year && d.Month <= end.Month)
			{
				TimeBracket h = new TimeBracket
					{
						Label = d.Month.ToString ("MMMM", new System.Globalization.CultureInfo ("en-us")).Substring (0, 3),
						Start = d.AddDays (1 - d.Day),
					};

				h.Stop = d.AddDays (1 - d.Day).AddMonths (1).AddDays (-1).AddHours (23).AddMinutes (59).AddSeconds (59).AddMilliseconds (999);
				list.Add (h);

				d = d.AddMonths (1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="list"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		private void GenerateBracketsByDay (List<TimeBracket> list, DateTime start, DateTime end)
		{
			DateTime d = start;
			while (d < end)
			{
				DateTime tb = d;
				// Each bracket ends at 23:59:59.999 on its own day, or at end. Later brackets
				// start at midnight, and the label is the two-digit day of the month.
				DateTime te = new DateTime (d.Year, d.Month, d.Day, 23, 59, 59, 999);
				if (te > end)
				{
					te = end;
				}

				if (tb >= te)
				{
					break;
				}

				TimeBracket br = new TimeBracket { Label = d.ToString ("dd"), Start = tb, Stop = te };
				list.Add (br);

				d = new DateTime (d.Year, d.Month, d.Day, 0, 0, 0, 0).AddDays (1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="list"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		private void GenerateBracketsByHour (List<TimeBracket> list, DateTime start, DateTime end)
		{
			DateTime d = start;
			while (d < end)
			{
				DateTime tb = d;
				// Each bracket ends at minute 59, second 59, millisecond 999 of its hour, or at
				// end. The label is the two-digit hour followed by "h".
				DateTime te = new DateTime (d.Year, d.Month, d.Day, d.Hour, 59, 59, 999);
				if (te > end)
				{
					te = end;
				}

				if (tb >= te)
				{
					break;
				}

				TimeBracket br = new TimeBracket { Label = d.ToString ("HH") + "h", Start = tb, Stop = te };
				list.Add (br);

				d = new DateTime (d.Year, d.Month, d.Day, d.Hour, 0, 0, 0).AddHours (1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void ResetCounters ()
		{
			// PolishRecords is not cleared here. It keeps its old value until a run replaces it.
			Passed = 0;
			Failed = 0;
			FirstPass = 0;
			Failed = 0;
			Rejected = 0;
			Error = 0;
			Total = 0;
			Yield = 0;
			FirstPassPercent = 0;
			TimeBrackets = null;
		}
	}
}
