/*
 * Declares the shared enumerations and two service contracts for the data layer. An algorithm
 * wrapper is initialised with Init, fed TraceCollection data through StartProcess or Calculate,
 * and shut down with StopProcess and Term. A banner holds one leveled message that can be shown or
 * reset either directly or as an awaitable Task.
 */
using System.Threading.Tasks;
using ChahoFW;

namespace Hermes.Data
{
  public enum AlgSide { Front, Back }
  public enum UserGroupEnum
  {
    Operator,
    Engineer
  }
  public enum DUTStateEnum
  {
    New,
    InProcess,
    Passed,
    Failed,
    Rejected,
    Error
  }

  /// <summary>
  /// Each member has an explicit value, so casts between these enums and int stay fixed even if the
  /// members are reordered.
  /// </summary>
  public enum LightEnum
  {
    Red = 0,
    Yellow = 1,
    Green = 2,
    Alarm = 3
  }
  public enum LightStateEnum
  {
    OFF = 0,
    ON = 1,
    Flash = 2
  }

  public interface IAlgWrapper
  {
    UnitIndex UnitIndex { get; set; }
    UnitConfig UnitConfig { get; }
    TraceCollection Standard { get; set; }
    TraceCollection[] Standards { get; set; }

    bool Init(string spath = null);
    void Term();
    void SetLastPolishSide(AlgSide side);
    AlgResult StartProcess(TraceCollection coll);
    void StopProcess();
    AlgResult Calculate(TraceCollection coll);
  }

  public enum BannerMessageLevel { Info, Warning, Alarm }
  public interface IBanner
  {
    BannerMessageLevel Level { get; }
    string Message { get; }
    void Reset();
    Task ResetAsync();
    void ShowMessage(BannerMessageLevel lvl, string message);
    Task ShowMessageAsync(BannerMessageLevel lvl, string message);
  }

  public enum UnitSide
  {
    Front,
    Back
  }

  public enum PlaceModeEnum
  {
    DetectAlways,
    DetectOnce,
    UseFixed
  }

  public enum AlgDecision
  {
    /// <summary>
    /// Error is pinned to -1, so the members after it count up from zero: Normal is 0,
    /// TooMuchCouple 1, FarAwayFreq 2 and TooStrongMatch 3.
    /// </summary>
    Error = -1,
    Normal,
    TooMuchCouple,
    FarAwayFreq,
    TooStrongMatch
  }

  public enum JobRuleAction { Ignore, Abort, Warn }
}
