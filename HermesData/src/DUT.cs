/*
 * Models one unit as it moves through tuning, plus the rule counters and configuration that go
 * with it. DUT holds identity, timestamps, location history, polish records and a result state
 * that one of its Mark methods sets at the end. JobRuleCounter builds counters from a JobRules
 * object and is fed each finished DUT. It then reports the most severe configured action. SData
 * turns interleaved real/imaginary arrays into complex traces with a dB value per point. The
 * remaining classes are plain holders, many shaped for XML serialization by their attributes.
 */
namespace Hermes.Data
{
    using ChahoFW;
    using ChahoFW.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;

    /// <summary>
    /// One unit under test. The expected sequence is: construct, StartProcess, any number of
    /// RecordPath and AddPolishRecord calls, then one of MarkError, MarkPassed, MarkFailed or
    /// MarkReject, each of which stamps TuningEndTime.
    /// </summary>
    public class DUT : NotifyPropertyChangedObject
    {
        public DUT()
        {
            // One GUID feeds both serial numbers, so SN is always the tail of LongSN. The default
            // GUID string has 36 characters in 8-4-4-4-12 groups, and Substring(24) keeps the last
            // 12 hex digits after the final hyphen.
            var guid = Guid.NewGuid();
            SN = guid.ToString().Substring(24);
            LongSN = guid.ToString();
            // These tracked properties are set explicitly so the reasons start as empty strings
            // rather than null and the state starts at New.
            State = DUTStateEnum.New;
            CreateTime = DateTime.Now;
            ErrorCode = 0;
            ErrorReason = "";
            RejectCode = 0;
            RejectReason = "";
        }

        /// <summary>
        /// Placeholder values that stay in place unless a caller overwrites them.
        /// </summary>
        public string PartNumber { get; set; } = "CHAHO TEST";

        public string BatchNumber { get; set; } = "CHAHO DRY RUN";

        public string SystemName { get; set; } = "CHAHO001";

        public string SN { get; private set; }
        public string LongSN { get; private set; }

        public DateTime CreateTime { get; private set; }

        public DateTime TuningStartTime { get; set; }

        public DateTime TuningEndTime { get; set; }

        public DateTime OutputTime { get; set; }

        public UnitIndex UnitIndex { get; set; }

        public UnitConfig UnitConfig { get; set; }

        /// <summary>
        /// The getter returns the same list for the object's lifetime. AddPolishRecord relies on
        /// its Count to number records, so adding records directly would bypass that numbering.
        /// </summary>
        public List<PolishRecord> PolishRecords { get; } = new List<PolishRecord>();

        public List<DUTPath> Pathes { get; } = new List<DUTPath>();

        public List<DUTAmount> Amounts { get; } = new List<DUTAmount>();

        public DUTBottomCameraData BottomCameraData { get; } = new DUTBottomCameraData();

        public DUTFrontCameraData FrontCameraData { get; } = new DUTFrontCameraData();

        public DUTBackCameraData BackCameraData { get; } = new DUTBackCameraData();

        /// <summary>
        /// IsPolished and PolishsedCount are computed from PolishRecords on every read, so they
        /// never disagree with the list.
        /// </summary>
        public bool IsPolished { get { return PolishRecords.Any(); } }

        public int PolishsedCount { get { return PolishRecords.Count; } }

        public int TurnOverCount { get; set; }

        /// <summary>
        /// Only State carries IsLogChanged = true; the other tracked properties use the default
        /// attribute.
        /// </summary>
        [ChahoProperty(IsLogChanged = true)]
        public DUTStateEnum State
        {
            get { return GetPropertyValue<DUTStateEnum>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public int ErrorCode
        {
            get { return GetPropertyValue<int>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public string ErrorReason
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public int RejectCode
        {
            get { return GetPropertyValue<int>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public string RejectReason
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public string Location
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public TraceCollection InitData
        { 
            get { return GetPropertyValue<TraceCollection>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public TraceCollection FinalData
        {
            get { return GetPropertyValue<TraceCollection>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Numbers records from 1 by taking the count before the add. With two records already
        /// present, the new record gets ID 3. The request and trace collection are stored as passed
        /// in.
        /// </summary>
        public PolishRecord AddPolishRecord(PolishRequest request, TraceCollection coll)
        {
            var record = new PolishRecord
            {
                ID = PolishsedCount + 1,
                Time = DateTime.Now,
                Request = request,
                SData = coll,
            };
            PolishRecords.Add(record);
            return record;
        }

        /// <summary>
        /// Sets the start time and moves the state to InProcess. The end time is set later by
        /// whichever Mark method ends the run.
        /// </summary>
        public void StartProcess()
        {
            TuningStartTime = DateTime.Now;
            State = DUTStateEnum.InProcess;
        }

        /// <summary>
        /// Records an error code and reason but leaves RejectCode and RejectReason as they were.
        /// </summary>
        public void MarkError(int code, string reason)
        {
            TuningEndTime = DateTime.Now;
            State = DUTStateEnum.Error;
            ErrorCode = code;
            ErrorReason = reason;
        }

        /// <summary>
        /// Clears both the error and reject code and reason, so a passed unit carries no leftover
        /// values from an earlier mark.
        /// </summary>
        public void MarkPassed()
        {
            TuningEndTime = DateTime.Now;
            State = DUTStateEnum.Passed;
            ErrorCode = 0;
            ErrorReason = "";
            RejectCode = 0;
            RejectReason = "";
        }

        /// <summary>
        /// Like MarkPassed, this clears every code and reason, so a failed unit keeps no code or
        /// reason through this method.
        /// </summary>
        public void MarkFailed()
        {
            TuningEndTime = DateTime.Now;
            State = DUTStateEnum.Failed;
            ErrorCode = 0;
            ErrorReason = "";
            RejectCode = 0;
            RejectReason = "";
        }

        /// <summary>
        /// Stores the reject code and reason and clears the error fields. The state is Rejected,
        /// which is distinct from Failed.
        /// </summary>
        public void MarkReject(int code, string reason)
        {
            TuningEndTime = DateTime.Now;
            State = DUTStateEnum.Rejected;
            RejectCode = code;
            RejectReason = reason;
            ErrorCode = 0;
            ErrorReason = "";
        }


        /// <summary>
        /// Appends a timestamped entry to the location history and also updates the tracked current
        /// Location, so both always end on the same value.
        /// </summary>
        public void RecordPath(string location)
        {
            var path = new DUTPath()
            {
                Location = location,
                Time = DateTime.Now,
            };
            Pathes.Add(path);
            Location = location;
        }

        /// <summary>
        /// Uses the short serial so lists and logs show the 12-character form.
        /// </summary>
        public override string ToString()
        {
            return SN;
        }
    }

    /// <summary>
    /// An amount bound to a fixed pair of HID and PID. The private setters mean only the
    /// constructor assigns them, while Amount stays writable.
    /// </summary>
    public class DUTAmount : NotifyPropertyChangedObject
    {
        public DUTAmount(int hID, int pID, double amount)
        {
            HID = hID;
            PID = pID;
            Amount = amount;
        }

        [ChahoProperty]
        public int HID
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public int PID
        {
            get { return GetPropertyValue<int>(); }
            private set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double Amount
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }
    }

    /// <summary>
    /// Back camera result. CameraData is null until assigned, so readers should check HasData or
    /// test for null first.
    /// </summary>
    public class DUTBackCameraData : NotifyPropertyChangedObject
    {
        [ChahoProperty]
        public bool HasData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsGoodData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DUTCameraData[] CameraData
        {
            get { return GetPropertyValue<DUTCameraData[]>(); }
            set { SetPropertyValue(value); }
        }
    }

    public class DUTBottomCameraData : NotifyPropertyChangedObject
    {
        [ChahoProperty]
        public bool HasData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsGoodData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double X
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double Y
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double R
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }

        /// <summary>
        /// Exposes IsGoodData under the key "IsGood" together with the three position values.
        /// HasData is not included, so a caller cannot tell from this dictionary whether the values
        /// were ever measured.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "IsGood", IsGoodData }, 
                { "X", X },
                { "Y", Y },
                { "R", R }
            };
        }
    }

    public class DUTFrontCameraData : NotifyPropertyChangedObject
    {
        [ChahoProperty]
        public bool HasData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsGoodData
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public DUTCameraData[] CameraData
        {
            get { return GetPropertyValue<DUTCameraData[]>(); }
            set { SetPropertyValue(value); }
        }
    }

    public class DUTCameraData : NotifyPropertyChangedObject
    {
        [ChahoProperty]
        public double X
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double Y
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public double R
        {
            get { return GetPropertyValue<double>(); }
            set { SetPropertyValue(value); }
        }
    }

    /// <summary>
    /// One entry in a DUT's location history, written by RecordPath.
    /// </summary>
    public class DUTPath
    {
        public string Location { get; set; }

        public DateTime Time { get; set; }
    }


    /// <summary>
    /// Both request collections start as empty lists rather than null.
    /// </summary>
    public class AlgResult
    {
        public List<AlgRequest> Requests { get; set; } = new List<AlgRequest>();

        public List<List<AlgRequest>> Requests2 { get; set; } = new List<List<AlgRequest>>();

        public AlgDecision Decision { get; set; }

        public AlgSide Side { get; set; }        
    }

    public class AlgRequest
    {
        public int HID { get; set; }

        public int PID { get; set; }

        public double Amount { get; set; }
       
    }

    /// <summary>
    /// Turns job rules into counters that watch the stream of finished units. Call ResetRules
    /// first, then AddResult once per finished DUT, then GetAction to see whether any rule has
    /// fired.
    /// </summary>
    public class JobRuleCounter
    {
        List<JobCounter> Counters { get; } = new List<JobCounter>();

        public void ResetRules(JobRules rules)
        {
            // Clearing first discards every previous window. With null rules no counters remain,
            // so GetAction returns Ignore.
            Counters.Clear();
            if ( rules != null )
            {
                // Each rule that is present adds one counter, so up to six counters exist. For a
                // ContinuousRule, its Count becomes the window size, and the counter fires only
                // when every unit in that window has the monitored state.
                if (rules.ContinuousFails is ContinuousRule contrule)
                {
                    Counters.Add(new JobCounter()
                    {
                        Total = contrule.Count,
                        MonitorStatus = DUTStateEnum.Failed,
                        Action = contrule.Action,
                    });

                }

                // For a CountRule, Total is the window size and Count is how many units with the
                // monitored state within it trigger the action.
                if (rules.Fail is CountRule countrule)
                {
                    Counters.Add(new OccurrenceCounter()
                    {
                        Count = countrule.Count,
                        Total = countrule.Total,
                        MonitorStatus = DUTStateEnum.Failed,
                        Action = countrule.Action,
                    });

                }

                // The addition order is fixed: fails, then rejects, then errors, each as a
                // continuous counter followed by an occurrence counter. This order decides which
                // counter supplies the Warn reason.
                if (rules.ContinuousRejects is ContinuousRule contrule2)
                {
                    Counters.Add(new JobCounter()
                    {
                        Total = contrule2.Count,
                        MonitorStatus = DUTStateEnum.Rejected,
                        Action = contrule2.Action,
                    });

                }

                if (rules.Reject is CountRule countrule2)
                {
                    Counters.Add(new OccurrenceCounter()
                    {
                        Count = countrule2.Count,
                        Total = countrule2.Total,
                        MonitorStatus = DUTStateEnum.Rejected,
                        Action = countrule2.Action,
                    });

                }

                if (rules.ContinuousErrors is ContinuousRule contrule3)
                {
                    Counters.Add(new JobCounter()
                    {
                        Total = contrule3.Count,
                        MonitorStatus = DUTStateEnum.Error,
                        Action = contrule3.Action,
                    });

                }

                if (rules.Error is CountRule countrule3)
                {
                    Counters.Add(new OccurrenceCounter()
                    {
                        Count = countrule3.Count,
                        Total = countrule3.Total,
                        MonitorStatus = DUTStateEnum.Error,
                        Action = countrule3.Action,
                    });

                }
            }
        }

        /// <summary>
        /// Reads the DUT's State at the moment of the call, so this should follow the Mark method.
        /// Each counter keeps its own copy of the state.
        /// </summary>
        public void AddResult(DUT dut)
        {
            foreach( var counter in Counters )
            {
                counter.AddResult(dut);
            }
        }

        /// <summary>
        /// Abort wins over Warn. The first Abort returns at once with that counter's description,
        /// and otherwise the first Warn found in addition order is reported. Actions other than
        /// Abort and Warn are not returned here.
        /// </summary>
        public JobRuleAction GetAction(out string reason)
        {
            JobCounter warnCounter = null;
            foreach( var counter in Counters )
            {
                var action = counter.GetAction();
                if ( action == JobRuleAction.Abort)
                {
                    reason = counter.ToString();
                    return action;
                }
                else if ( action == JobRuleAction.Warn )
                {
                    // Only the first warning counter is kept, so later warnings do not replace its
                    // reason.
                    if ( warnCounter == null )
                    {
                        warnCounter = counter;
                    }
                }
            }

            if (warnCounter != null)
            {
                reason = warnCounter.ToString();
                return JobRuleAction.Warn;
            }
            else
            {
                // The reason is an empty string, not null, when nothing fires.
                reason = "";
                return JobRuleAction.Ignore;
            }

        }
    }


    /// <summary>
    /// Sliding window of the last Total unit states. It fires when the window is full and every
    /// entry equals MonitorStatus.
    /// </summary>
    internal class JobCounter
    {
        public List<DUTStateEnum> Results { get; } = new List<DUTStateEnum>();
        public int Total { get; set; }
        public DUTStateEnum MonitorStatus { get; set; }
        public JobRuleAction Action { get; set; }

        /// <summary>
        /// A Total of zero or less disables the counter. It then records nothing and always returns
        /// Ignore.
        /// </summary>
        protected virtual bool IsValidConfig()
        {
            return Total > 0;
        }

        /// <summary>
        /// Keeps at most Total entries by dropping the oldest. With Total = 3 and states Failed,
        /// Passed, Failed, Failed, the window ends as Passed, Failed, Failed.
        /// </summary>
        public virtual void AddResult(DUT dut)
        {
            if ( IsValidConfig() )
            {
                Results.Add(dut.State);
                if ( Results.Count > Total )
                {
                    Results.RemoveAt(0);
                }
            }
        }

        public virtual JobRuleAction GetAction()
        {
            // The window must be full before anything fires. With Total = 3, the window Failed,
            // Failed, Failed returns Action, but Passed, Failed, Failed returns Ignore.
            if (IsValidConfig() && Results.Count >= Total && Results.All( x => x == MonitorStatus ) )
            {
                return Action;
            }
            return JobRuleAction.Ignore;
        }

        public override string ToString()
        {
            return string.Format("Continuous {0} units {1}", Total, MonitorStatus);
        }
    }

    /// <summary>
    /// Fires when at least Count entries in a full window of Total match, instead of requiring all
    /// of them to match. It reuses the base window handling in AddResult.
    /// </summary>
    internal class OccurrenceCounter : JobCounter
    {
        public int Count { get; set; }

        /// <summary>
        /// A Count of zero or less also disables the counter, so a rule cannot fire on zero
        /// occurrences.
        /// </summary>
        protected override bool IsValidConfig()
        {
            return Total > 0 && Count > 0;
        }
        public override JobRuleAction GetAction()
        {
            // With Total = 5 and Count = 2, the window Failed, Passed, Passed, Failed, Passed has
            // two matches and returns Action. Fewer than five results always return Ignore.
            if( IsValidConfig() && Results.Count >= Total 
                && Results.Count( x => x == MonitorStatus ) >= Count )
            {
                return Action;
            }
            return JobRuleAction.Ignore;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} in {2} units", Count, MonitorStatus, Total);
        }
    }


    /// <summary>
    /// Each property left null adds no counter in ResetRules.
    /// </summary>
    public class JobRules
    {
        public CountRule Fail { get; set; }
        public ContinuousRule ContinuousFails { get; set; } 
        public CountRule Reject { get; set; }
        public ContinuousRule ContinuousRejects { get; set; }
        public CountRule Error { get; set; }
        public ContinuousRule ContinuousErrors { get; set; }
    }

    /// <summary>
    /// The XmlAttribute markers make these values read from attributes of the rule element rather
    /// than from child elements.
    /// </summary>
    public class CountRule
    {
        [System.Xml.Serialization.XmlAttribute]
        public int Count { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public int Total { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public JobRuleAction Action { get; set; }
    }

    public class ContinuousRule
    {
        [System.Xml.Serialization.XmlAttribute]
        public int Count { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public JobRuleAction Action { get; set; }
    }

    /// <summary>
    /// ID is assigned by DUT.AddPolishRecord as a 1-based sequence within one unit.
    /// </summary>
    public class PolishRecord
    {
        public int ID { get; set; }

        public DateTime Time { get; set; }

        public PolishRequest Request { get; set; }

        public TraceCollection SData { get; set; }

    }

    public class PolishRequest
    {
        public int HID { get; set; }

        public int PID { get; set; }

        public double Amount { get; set; }  

        public UnitSide Side { get; set; }
    }

    /// <summary>
    /// Screen entry whose view and data context are created lazily through the delegates on first
    /// read.
    /// </summary>
    public class ScreenItem : NotifyPropertyChangedObject
    {
        [ChahoProperty]
        public string Name
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }


        [ChahoProperty]
        public string Description
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool IsDisplay
        {
            get { return GetPropertyValue<bool>(); }
            set
            {
                // Only a changed value, reported by SetPropertyValue returning true, is passed on.
                // Reading View here can create the view through CreateViewDelegate.
                if (SetPropertyValue(value))
                {
                    if (View is IScreenItemView screenView)
                    {
                        screenView.DisplayChanged(value);
                    }
                }
            }
        }

        [ChahoProperty]
        public System.Windows.FrameworkElement View
        { 
            get 
            {
                // On first read the delegate builds the view and the result is stored. If the
                // delegate is unset or returns null, the value stays null and the next read tries
                // again.
                var value = GetPropertyValue<System.Windows.FrameworkElement>();
                if (value == null )
                {
                    value = CreateViewDelegate?.Invoke();
                    SetPropertyValue(value);
                }
                return value;
            } 
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public object DataContext
        {
            get 
            {
                // Same lazy pattern as View. A stored non-null value is never rebuilt by the
                // getter, and only the setter can replace it.
                var value = GetPropertyValue<object>();
                if (value == null)
                {
                    value = CreateDataContextDelegate?.Invoke();
                    SetPropertyValue(value);
                }
                return value;
            }
            set { SetPropertyValue(value); }
        }

        public Func<System.Windows.FrameworkElement> CreateViewDelegate { get; set; }
        public Func<object> CreateDataContextDelegate { get; set; }

    }
    /// <summary>
    /// Four S-parameter traces, each held both as complex values and as per-point dB values. All
    /// arrays share length Points when built by FromVNAData.
    /// </summary>
    public class SData
    {
        public int Points { get; set; }
        public double[] AxisX { get; set; }
        public Complex[] S11 { get; set; }
        public Complex[] S12 { get; set; }
        public Complex[] S21 { get; set; }
        public Complex[] S22 { get; set; }
        public double[] S11_MLOG { get; set; }
        public double[] S12_MLOG { get; set; }
        public double[] S21_MLOG { get; set; }
        public double[] S22_MLOG { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Returns null for any enum value other than the four cases. GetMLOG follows the same
        /// rule.
        /// </summary>
        public Complex[] GetData(SParameterEnum spara)
        {
            switch (spara)
            {
                case SParameterEnum.S11: return S11;
                case SParameterEnum.S12: return S12;
                case SParameterEnum.S21: return S21;
                case SParameterEnum.S22: return S22;
            }
            return null;
        }
        public double[] GetMLOG(SParameterEnum spara)
        {
            switch (spara)
            {
                case SParameterEnum.S11: return S11_MLOG;
                case SParameterEnum.S12: return S12_MLOG;
                case SParameterEnum.S21: return S21_MLOG;
                case SParameterEnum.S22: return S22_MLOG;
            }
            return null;
        }

        /// <summary>
        /// Builds traces from flat arrays where each point takes two slots, real then imaginary.
        /// Each input array therefore needs at least twice as many elements as axisX.
        /// </summary>
        public static SData FromVNAData(double[] axisX, double[] s11, double[] s12, double[] s21, double[] s22, DateTime time)
        {
            SData data = null;
            // A null or empty axisX yields null instead of an empty SData, so callers must check
            // the result.
            int points = axisX != null ? axisX.Length : 0;
            if (points > 0)
            {
                data = new SData
                {
                    AxisX = axisX,
                    Points = points,
                    S11 = new Complex[points],
                    S12 = new Complex[points],
                    S21 = new Complex[points],
                    S22 = new Complex[points],
                    S11_MLOG = new double[points],
                    S12_MLOG = new double[points],
                    S21_MLOG = new double[points],
                    S22_MLOG = new double[points],
                };
                for (int i = 0; i < points; i++)
                {
                    // Point i reads slots 2i and 2i+1. For two points with s11 = {0.1, 0.2, 0.3,
                    // 0.4}, S11 becomes (0.1+0.2i) and (0.3+0.4i). Shorter input arrays throw
                    // IndexOutOfRangeException, and null ones throw NullReferenceException.
                    data.S11[i] = new Complex(s11[i * 2], s11[i * 2 + 1]);
                    data.S12[i] = new Complex(s12[i * 2], s12[i * 2 + 1]);
                    data.S21[i] = new Complex(s21[i * 2], s21[i * 2 + 1]);
                    data.S22[i] = new Complex(s22[i * 2], s22[i * 2 + 1]);
                    // Each dB value is computed from the complex value just built, so both forms
                    // of a trace describe the same point.
                    data.S11_MLOG[i] = data.S11[i].RI2DB();
                    data.S12_MLOG[i] = data.S12[i].RI2DB();
                    data.S21_MLOG[i] = data.S21[i].RI2DB();
                    data.S22_MLOG[i] = data.S22[i].RI2DB();
                }
                // Time is only set when data exists; the null return carries no time.
                data.Time = time;
            }
            return data;
               
        }
    }
    public class StatisticsSnap
    {
        public int Total { get; set; }
        public int Passed { get; set; }
        public int Failed { get; set; }
        public int Rejected { get; set; }
        public int Error { get; set; }
        public DateTime Since { get; set; }
    }
    /// <summary>
    /// Station settings. ProductionRule and ClassifyRule are separate JobRules sets.
    /// </summary>
    public class TeDef
    {
        public string SystemName { get; set; }
        public string RemoteConfig { get; set; }
        public string ReportPath { get; set; }
        public double MaxInputIdle { get; set; }
        public double LaserCoolingTime { get; set; }
        /// <summary>
        /// LaserStep defaults to 0.01 when the configuration does not supply it.
        /// </summary>
        public double LaserStep { get; set; } = 0.01;

        public VnaDef VNA { get; set; }
        public EquipDef Equipment { get; set; }
        public LaserDef Laser { get; set; }

        /// <summary>
        /// These attributes serialize the array as a Lasers element containing Laser items,
        /// alongside the single Laser property.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Lasers")]
        [System.Xml.Serialization.XmlArrayItem("Laser")]
        public LaserDef[] Lasers { get; set; }

        public DataBaseDef DB { get; set; }

        [System.Xml.Serialization.XmlArrayItem("BinMap")]
        public BinMap[] BinMaps { get; set; }

        public JobRules ProductionRule { get; set; }

        public JobRules ClassifyRule { get; set; }
    }

    public class VnaDef
    {
        public string Model { get; set; }
        public string Connect { get; set; }
        public double Timeout { get; set; }
        public bool AutoRefresh { get; set; }
        public string StateName { get; set; }
        public int Channel { get; set; }
        public int S11 { get; set; }
        public int S12 { get; set; }
        public int S21 { get; set; }
        public int S22 { get; set; }
    }
    public class EquipDef
    {
        public string Model { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Defaults used when the configuration omits these values.
        /// </summary>
        public double MotionTimeout { get; set; } = 15;
        public double MotionMinInterval { get; set; } = 0.2;
        public bool BlowEnable { get; set; } = true;
        public double BlowTimeout { get; set; } = 1;
        [System.Xml.Serialization.XmlArrayItem("Bin")]
        public BinDef[] Bins { get; set; }
        public bool MonitorPlacement { get; set; }
    }
    public class LaserDef
    {
        public bool IsFixedSide { get; set; }
        public UnitSide Side { get; set; }
        public string Model { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public double MotionTimeout { get; set; }
    }
    public class DataBaseDef
    {
        public string Model { get; set; }
        public string Connect { get; set; }
        public bool RecordCameraData { get; set; }
        public double ExpireDays { get; set; }
    }
    public class BinDef
    {
        [System.Xml.Serialization.XmlAttribute]
        public int ID { get; set; }
    }

    /// <summary>
    /// Maps a final DUT state to a bin ID, both read from XML attributes named State and BinID.
    /// </summary>
    public class BinMap
    {
        [System.Xml.Serialization.XmlAttribute("State")]
        public DUTStateEnum State { get; set; }

        [System.Xml.Serialization.XmlAttribute("BinID")]
        public int BinID { get; set; }
    }
    public class TimeBracket
    {
        public string Label { get; set; }
        public DateTime Start { get; set; }
        public DateTime Stop { get; set; }
        public int Pass { get; set; }
        public int Fail { get; set; }
        public int Reject { get; set; }
        public int Error { get; set; }
        public int Total { get; set; }
        public double Yield { get; set; }
        public int FP { get; set; }
        public double FPPercent { get; set; }
    }
    /// <summary>
    /// Per-unit measurement and tuning settings. The list and dictionary properties are getter-only
    /// and start empty, so callers fill them in place rather than replacing them.
    /// </summary>
    public class UnitConfig
    {
        public double Start { get; set; }
        public double Stop { get; set; }
        public double IFBW { get; set; }
        public int Points { get; set; }
        public double Power { get; set; }
        public bool StandCal { get; set; }
        public SParameterEnum[] Params { get; set; }
        public DateCalMode CalMode { get; set; }

        public UnitIndex Index { get; set; }

        public string Name { get; set; }
        public string PartNumber { get; set; }
        public int MaxPolishCount { get; set; }
        public double MaxTuningTime { get; set; }
      
        public int MaxTurnOverCount { get; set; }
        public int ALGGen { get; set; }
        public int ALGPrec { get; set; }
        public PlaceModeEnum PlaceMode { get; set; }
        public double FixedPlaceAngle { get; set; }

        public string AlgFolder { get; set; }

        public List<LimitLineConfig> LimitLines { get; } = new List<LimitLineConfig>();
        public List<MarkerConfig> Markers { get; } = new List<MarkerConfig>();

        public List<LimitLineConfig> LimitLineRejs { get; } = new List<LimitLineConfig>();
        public List<MarkerConfig> MarkerRejs { get; } = new List<MarkerConfig>();


        public List<UnitAmount> Amounts { get; } = new List<UnitAmount>();
        /// <summary>
        /// Keyed by an int, with at most one side per key.
        /// </summary>
        public Dictionary<int, UnitSide> Sides { get; } = new Dictionary<int, UnitSide>();                   
    }

    public class UnitAmount
    {
        public int HID { get; set; }

        public int PID { get; set; }

        public double Amount { get; set; }

        public UnitSide Side { get; set; }
    }

    /// <summary>
    /// Points at a unit configuration source and can carry the loaded UnitConfig in Config.
    /// </summary>
    public class UnitIndex
    {
        public string Name { get; set; }
        public string File { get; set; }
        public string Path { get; set; }
        public string MD5 { get; set; }

        public UnitConfig Config { get; set; }
    }
    public class User
    {
        public string UserName { get; set; }
        public UserGroupEnum Group { get; set; }
    }
}
