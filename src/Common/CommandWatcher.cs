using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace ZendeTo.Common
{
    /// <summary>
    /// Watches the product processes that report their start. A process that exits without
    /// reporting its exit, or that reports its termination, has failed.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CommandWatcher : ICommandWatcher, IProductFailObserver
    {
        private readonly Dictionary<int, Process> _watchedProcesses = new Dictionary<int, Process>();

        public event EventHandler ProcessFailed;

        public void ProcessStart(int processId, string appId)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                // not running, so there is nothing to watch
                return;
            }

            lock (_watchedProcesses)
            {
                _watchedProcesses[processId] = process;
            }
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) =>
            {
                if (StopWatching(processId))
                {
                    ProcessFailed?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public void ProcessExit(int processId, bool termination)
        {
            if (StopWatching(processId) && termination)
            {
                ProcessFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns whether the process was still watched.
        /// </summary>
        private bool StopWatching(int processId)
        {
            lock (_watchedProcesses)
            {
                return _watchedProcesses.Remove(processId);
            }
        }
    }
}
