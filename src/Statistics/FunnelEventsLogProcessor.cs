/*
 * Reads a log of base64-encoded JSON funnel events left on disk and appends a synthetic shutdown
 * event based on the last entry. It then sends all the events to analytics and deletes the file.
 * This runs when the service starts and whenever the fail observer raises ProcessFailed, each with
 * its own event name. Any failure in reading, decoding or sending is swallowed, and the file is
 * still deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZendeTo.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZendeTo.Statistics
{
    public class FunnelEventsLogProcessor
    {
        private readonly IProductAnalyticsSender _productAnalyticsSender;
        private readonly IFileSystem _fileSystem;

        public FunnelEventsLogProcessor(IProductAnalyticsSender productAnalyticsSender,
            IProductFailObserver productFailObserver, IFileSystem fileSystem)
        {
            _productAnalyticsSender = productAnalyticsSender;
            _fileSystem = fileSystem;

            // The handler stays subscribed for the lifetime of this object, so every reported
            // failure triggers a processing pass.
            productFailObserver.ProcessFailed += (s, e) =>
            {
                HandleApplicationDown();
            };
        }

        public void HandleServiceStarted()
        {
            ProcessEventsFile("Host Down");
        }

        public void HandleApplicationDown()
        {
            ProcessEventsFile("Service Stopped Unexpectedly");
        }

        private void ProcessEventsFile(string serviceDownEventName)
        {
            var eventsFilePath = GetEventsFilePath();
            if (!_fileSystem.File.Exists(eventsFilePath))
            {
                return;
            }

            try
            {
                var rawEvents = GetRawEvents(eventsFilePath);

                // An empty file makes Last throw, the catch absorbs it, and nothing is sent.
                var serviceDownEvent = CreateFunnelEvent(rawEvents.Last(), serviceDownEventName);

                var jsonEvents = rawEvents.Select(JObject.Parse).ToList();
                jsonEvents.Add(JObject.FromObject(serviceDownEvent));
                _productAnalyticsSender.SendEvents(jsonEvents);
            }
            catch (Exception)
            {
               // swallow all as we only want to send statistics without interrupting the application
            }

            // This runs after the try, so a malformed or unsent log is discarded rather than
            // retried on a later pass.
            SafeDeleteFile(eventsFilePath);
        }

        private IEnumerable<string> GetRawEvents(string eventsFilePath)
        {
            // Each line is one base64 string holding a UTF-8 JSON event. Decoding is lazy and
            // repeats every time the result is enumerated.
            return _fileSystem.File.ReadAllLines(eventsFilePath)
                .Select(s => Encoding.UTF8.GetString(Convert.FromBase64String(s)));
        }

        private FunnelEvent CreateFunnelEvent(string lastDecodedFunnelEvent, string eventName)
        {
            // Only the identifiers and the elapsed time of the last event are reused. The elapsed
            // time is raised by one, so 1200 becomes 1201, which places the synthetic event just
            // after it.
            var parsedEvent = JsonConvert.DeserializeObject<FunnelEvent>(lastDecodedFunnelEvent);

            //no parameters so default parametersVersion will be used
            return FunnelEventBuilder.Create(parsedEvent.UserId, parsedEvent.SessionId, parsedEvent.Application)
                .WithName(eventName)
                .WithLabel(string.Empty)
                .WithElapsedTime(parsedEvent.ElapsedTime + 1);
        }

        private string GetEventsFilePath() => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dravoto", "DravotoVideoConverter", "funnel_events.log");
        
        private void SafeDeleteFile(string eventsFilePath)
        {
            try
            {
                _fileSystem.File.Delete(eventsFilePath);
            }
            catch (Exception)
            {
            }
        }
    }
}
