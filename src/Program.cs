/*
 * Reports the program's start, sends the events left by an earlier run, then serves the process
 * watcher over TCP until Enter is pressed and reports the finish. Any exception on the way, such
 * as a port already in use, is reported as a failure and rethrown.
 */
using System;
using System.ServiceModel;
using Common.Tools;
using ZendeTo.Common;
using ZendeTo.Statistics;

namespace ZendeTo
{
    public static class Program
    {
        public const string CommandWatcherAddress = "net.tcp://localhost:47805/CommandWatcher";

        public static void Main()
        {
            var environmentProvider = new EnvironmentProvider();
            // Posts go to the production URL only when the environment is production; otherwise
            // they go to staging.
            var lifetimeInfoSender = new LifetimeInfoSender(new Requester(environmentProvider.GetEnvironment().IsProduction()
                ? "https://analytics.example/api/v1/lifetime"
                : "http://staging-analytics.example/api/v1/lifetime"));
            var version = typeof(Program).Assembly.GetName().Version.ToString();
            try
            {
                lifetimeInfoSender.ProcessStart(version);
                var fileSystem = new FileSystem();
                var slicer = new Slicer();
                var productAnalyticsSender = new ProductAnalyticsSender(environmentProvider, slicer);
                var commandWatcher = new CommandWatcher();
                var funnelEventsLogProcessor = new FunnelEventsLogProcessor(productAnalyticsSender, commandWatcher, fileSystem);
                funnelEventsLogProcessor.HandleServiceStarted();

                // Hosting an existing instance requires the single-instance mode that
                // CommandWatcher declares.
                var host = new ServiceHost(commandWatcher);
                host.AddServiceEndpoint(typeof(ICommandWatcher), new NetTcpBinding(), CommandWatcherAddress);
                host.Open();
                // Tests wait for this line before they call the watcher.
                Console.WriteLine("Listening at " + CommandWatcherAddress + "; press Enter to stop.");
                // Blocks until stdin gives a line; tests write an empty one to stop the service.
                Console.ReadLine();
                host.Close();
                lifetimeInfoSender.ProcessFinish(version);
            }
            catch (Exception)
            {
                // Requester.Send waits for the post, so the report leaves before the rethrow ends
                // the program.
                lifetimeInfoSender.ProcessFail(version);
                throw;
            }
        }
    }
}
