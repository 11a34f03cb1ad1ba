/*
 * Immutable record of one analytics funnel event, carrying user, session and application
 * identifiers, the event name and label, elapsed time, and free-form parameters with their
 * version.
 */
namespace ZendeTo.Statistics
{
    public class FunnelEvent
    {
        public string UserId { get; }
        public string SessionId { get; }
        public string Name { get; }
        public string Application { get; }
        public string Label { get; }
        public int ParametersVersion { get; }
        public object Parameters { get; }
        public long ElapsedTime { get; }

        /// <summary>
        /// The parameter names match the property names, which lets Newtonsoft.Json build an
        /// instance through this constructor when deserializing.
        /// </summary>
        public FunnelEvent(string userId, string sessionId, string application, string name, string label,
            long elapsedTime, int parametersVersion, object parameters)
        {
            UserId = userId;
            SessionId = sessionId;
            Name = name;
            Label = label;
            ElapsedTime = elapsedTime;
            ParametersVersion = parametersVersion;
            Parameters = parameters;
            Application = application;
        }
    }
}
