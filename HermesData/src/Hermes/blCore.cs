/*
 * Declares the contracts for jobs and the tasks they run. A job exposes its tasks and its running,
 * abort and error state, and is started, stopped and told of errors or warnings through awaitable
 * calls. Each task wraps a Task and is started, aborted or stopped synchronously. The tuning
 * variants add reference TraceCollections, and algorithm set-up and tear-down.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChahoFW;
using Hermes.Data;

namespace Hermes
{
  public interface IJob
  {
    string Name { get; }
    bool IsRunning { get; }
    bool IsAbortRequested { get; set; }
    bool HasError { get; }
    string ErrorMessage { get; }
    IEnumerable<ITask> Tasks { get; }
    UnitIndex UnitIndex { get; }
    UnitConfig UnitConfig { get; }
    string BatchID { get; }

    Task StartJobAsync(Dictionary<string, object> args);
    Task StopJobAsync();
    Task HandleErrorAsync(string message);
    Task HandleWarnAsync(string message);
    Task ClearWarnAsync();
  }
  public interface ITask
  {
    bool IsRunning { get; }
    /// <summary>
    /// A settable abort request is kept apart from the read-only IsAborted, so a request can be
    /// recorded before the task has actually stopped.
    /// </summary>
    bool IsAbortRequested { get; set; }
    bool IsAborted { get; }
    Task Task { get; }
    UnitIndex UnitIndex { get; set; }
    UnitConfig UnitConfig { get; }
    string BatchID { get; set; }

    void StartTask();
    void AbortTask();
    void StopTask();
  }

  public interface ITuningJob : IJob
  {
    TraceCollection StdCollection { get; set; }
  }

  /// <summary>
  /// ITuningTask does not derive from ITask, so a class has to implement both interfaces to be used
  /// as a tuning task and as a task.
  /// </summary>
  public interface ITuningTask
  {
    TraceCollection Standard { get; set; }
    TraceCollection[] Standards { get; set; }
    TraceCollection CalStand { get; set; }
    Action ResetJobCounterAction { get; set; }

    bool InitAlg();
    void TermAlg();
  }
}
