/*
 * Sets the contract a storage back end fills for the station: settings read around Init, Init and
 * Term around use, and Task<bool> calls that record jobs, units, their traces, polish and camera
 * data, statistics and cleanup. Only SystemName holds logic, passing each assignment to an
 * overridable hook.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChahoFW;

namespace Hermes.Data
{
  /// <summary>
  /// The base of a data-access plug-in: the station sets the connection and the system name,
  /// calls Init, then stores its jobs, units, traces and statistics through it.
  /// </summary>
  public abstract class DataAccessorBase
  {
    private string systemName;

    public string ConnectString { get; set; }

    public string SystemName
    {
      get { return systemName; }
      set
      {
        systemName = value;
        // Fires on each assignment, even of an unchanged name; HermesHost assigns SystemName last
        // in its initializer, so an override already sees the other settings in place.
        OnSystemNameChanged();
      }
    }

    public bool NeedSavePolishData { get; set; } = true;

    public bool NeedSaveCameraData { get; set; }

    public abstract double ExpireDays { get; set; }

    public abstract void Init();
    public abstract void Term();

    protected virtual void OnSystemNameChanged()
    {
    }

    public abstract Task<bool> CleanDataAsync();
    public abstract Task<bool> RegisterJobStart(string jobName);
    public abstract Task<bool> RegisterJobStop(string reason);
    public abstract Task<bool> RegisterPartNumberAsync(string pn);
    public abstract Task<bool> RegisterBatchNumberAsync(string pn, string bn);
    public abstract Task<bool> RegisterDUTAsync(DUT dut);
    public abstract Task<bool> UpdateDUTAsync(DUT dut);
    public abstract Task<bool> SaveDutTracesAsync(DUT dut, string state, TraceCollection data);
    public abstract Task<bool> SaveDutPolishDataAsync(DUT dut, PolishRecord record);
    public abstract Task<bool> SaveDutCameraDataAsync(DUT dut, string catalog, Dictionary<string, object> data);
    public abstract Task<bool> SetStatisticsCountAsync(StatisticsSnap snap);
    /// <summary>
    /// HermesHost hands in an empty snap and prints its counts afterwards, so the counts come back
    /// in the argument's fields.
    /// </summary>
    public abstract Task<bool> GetStatisticsCountAsync(StatisticsSnap snap);
    public abstract List<ScreenItem> CreateStatisticsScreens();
  }
}
