// Stand-in for ChahoFW, a framework library that can't be had here: only the members this
// project calls, written from its callers.
using System.Threading;
using System.Windows.Threading;

namespace ChahoFW
{
    /// <summary>
    /// A background thread that runs a WPF Dispatcher, so timers and work can be bound to it.
    /// </summary>
    public class BackgroundWorker
    {
        private Thread thread;

        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Returns once the thread's Dispatcher is set.
        /// </summary>
        public void StartBackgroundTask()
        {
            using (var ready = new ManualResetEventSlim())
            {
                thread = new Thread(() =>
                {
                    Dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
        }

        /// <summary>
        /// Shuts the dispatcher down from its own thread and waits for the thread to end.
        /// </summary>
        public void TermBackgroundTask()
        {
            var dispatcher = Dispatcher;
            dispatcher?.BeginInvoke(DispatcherPriority.Normal, new System.Action(dispatcher.InvokeShutdown));
            thread?.Join();
            thread = null;
            Dispatcher = null;
        }
    }
}
