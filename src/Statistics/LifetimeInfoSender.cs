/*
 * Reports the program's launch state through one shared requester. Each call adds the program
 * version and a launch_state of Start, Finish or Fail, then sends.
 */
using ZendeTo.Common;

namespace ZendeTo.Statistics
{
    public class LifetimeInfoSender : ILifetimeInfoSender
    {
        private readonly IRequester _requester;

        private const string _launchState = "launch_state";
        private const string _programVersion = "ProgramVersion";
        
        public LifetimeInfoSender(IRequester requester)
        {
            _requester = requester;
        }

        /// <summary>
        /// The three methods differ only in the launch_state value they add.
        /// </summary>
        public void ProcessStart(string version)
        {
            _requester.Add(_programVersion, version).Add(_launchState, "Start").Send();
        }

        public void ProcessFinish(string version)
        {
            _requester.Add(_programVersion, version).Add(_launchState, "Finish").Send();
        }

        public void ProcessFail(string version)
        {
            _requester.Add(_programVersion, version).Add(_launchState, "Fail").Send();
        }
    }
}
