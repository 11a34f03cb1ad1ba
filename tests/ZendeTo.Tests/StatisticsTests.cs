/*
 * Tests event batching to the staging backend, the log processor's handling of a missing, empty or
 * broken file, the event builder and the lifetime reports. EventsFile and SaveEvents are also used
 * by ServiceTests to seed the file the service reads at start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Tools;
using Newtonsoft.Json.Linq;
using Xunit;
using ZendeTo.Common;
using ZendeTo.Statistics;

namespace ZendeTo.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// The tests expect the log processor to read and delete the file at this path.
        /// </summary>
        public static readonly string EventsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Dravoto", "DravotoVideoConverter", "funnel_events.log");

        public static void SaveEvents(params JObject[] events)
        {
            // The directory may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(EventsFile));
            // Each event is written as one line of Base64 holding its UTF-8 JSON.
            File.WriteAllLines(EventsFile, events.Select(e => Convert.ToBase64String(Encoding.UTF8.GetBytes(e.ToString()))));
        }

        public static JObject SavedEvent(string name, long elapsedTime) => JObject.FromObject(
            (FunnelEvent)FunnelEventBuilder.Create("user", "session", "app").WithName(name).WithLabel("label")
                .WithElapsedTime(elapsedTime).WithParameters(new { size = 3 }, 2));

        [Fact]
        public void SendsEventsToTheStagingBackendInBatchesOf40()
        {
            Backend.Clear();
            // With 85 events the expected split is 40 + 40 + 5. The null property checks that
            // nulls are kept.
            var events = Enumerable.Range(0, 85).Select(i => new JObject { ["n"] = i, ["empty"] = null });

            // EnvironmentProvider reports staging unless ZENDETO_ENVIRONMENT is "Production", so
            // the batches go to the staging URL.
            new ProductAnalyticsSender(new EnvironmentProvider(), new Slicer()).SendEvents(events.ToList());

            // Batches may arrive in any order, so they are sorted by their first n.
            var batches = Enumerable.Range(0, 3).Select(_ => Backend.Take(Backend.EventsUrl).Body)
                .OrderBy(body => (int)JArray.Parse(body)[0]["n"]).ToList();
            Assert.Equal(new[] { 40, 40, 5 }, batches.Select(body => JArray.Parse(body).Count));
            Assert.Equal(Enumerable.Range(0, 85), batches.SelectMany(JArray.Parse).Select(e => (int)e["n"]));
            Assert.Contains("\"empty\":null", batches[0]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not Base64!")]
        [InlineData("")]
        public void NothingIsSentForAMissingEmptyOrBrokenFileAndTheFileIsDeleted(string content)
        {
            File.Delete(EventsFile);
            if (content != null)
            {
                // Creates the directory; the next line replaces the file's content with the case's
                // text.
                SaveEvents();
                File.WriteAllText(EventsFile, content);
            }
            var sender = new RecordingSender();

            // For all three cases the processor sends nothing and deletes the file.
            new FunnelEventsLogProcessor(sender, new CommandWatcher(), new FileSystem()).HandleServiceStarted();

            Assert.Empty(sender.Sent);
            Assert.False(File.Exists(EventsFile));
        }

        [Fact]
        public void BuilderPutsEveryFieldInItsPlace()
        {
            var parameters = new object();
            // The second WithParameters call replaces the first one's object. The expected version
            // of 1 shows the version it takes when none is given.
            var builder = FunnelEventBuilder.Create("user", "session", "app").WithName("name").WithLabel("label")
                .WithElapsedTime(7).WithParameters(new object(), 3).WithParameters(parameters);

            FunnelEvent built = builder;

            // 7L is used because ElapsedTime is a long, and a boxed int would not equal it.
            Assert.Equal(new object[] { "user", "session", "app", "name", "label", 7L, 1, parameters },
                new[] { built.UserId, built.SessionId, built.Application, built.Name, built.Label, built.ElapsedTime,
                    built.ParametersVersion, built.Parameters });
        }

        [Fact]
        public void LifetimeReportsPostTheVersionAndTheLaunchStateEachWithItsOwnPairs()
        {
            Backend.Clear();
            var sender = new LifetimeInfoSender(new Requester(Backend.LifetimeUrl));

            sender.ProcessStart("1.2");
            sender.ProcessFinish("1.2");
            sender.ProcessFail("1.2");

            // Each body holds only its own pairs because Send clears the list after building the
            // content.
            Assert.Equal(new[]
            {
                "ProgramVersion=1.2&launch_state=Start",
                "ProgramVersion=1.2&launch_state=Finish",
                "ProgramVersion=1.2&launch_state=Fail"
            }, Enumerable.Range(0, 3).Select(_ => Backend.Take(Backend.LifetimeUrl).Body));
        }

        /// <summary>
        /// Collects the events in place of posting them.
        /// </summary>
        private class RecordingSender : IProductAnalyticsSender
        {
            public List<JObject> Sent = new List<JObject>();

            public void SendEvents(IEnumerable<JObject> events) => Sent.AddRange(events);
        }
    }
}
