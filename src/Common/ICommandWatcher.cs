/*
 * WCF service contract for process start and exit notices; the start call is one-way, while the
 * exit call waits for completion.
 */
using System.ServiceModel;

namespace ZendeTo.Common
{
    [ServiceContract]
    public interface ICommandWatcher
    {
        [OperationContract(IsOneWay = true)]
        void ProcessStart(int processId, string appId);

        [OperationContract]
        void ProcessExit(int processId, bool termination);
    }
}
