namespace ZendeTo.Statistics
{
    /// <summary>
    /// Reports the program's launch state with its version.
    /// </summary>
    public interface ILifetimeInfoSender
    {
        void ProcessStart(string version);
        void ProcessFinish(string version);
        void ProcessFail(string version);
    }
}
