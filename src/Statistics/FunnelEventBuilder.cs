/*
 * Fluent builder for FunnelEvent. Create fixes the user, session and application, and each With
 * method sets one more value and returns the same builder. The implicit conversion to FunnelEvent
 * copies out the current values. Any field that is never set passes through as null or zero.
 */
namespace ZendeTo.Statistics
{
    public class FunnelEventBuilder
    {
        private readonly string _userId;
        private readonly string _sessionId;
        private readonly string _application;

        private string _eventName;
        private string _eventLabel;
        private long _elapsed;
        private object _parameters;
        private int _parametersVersion;

        private FunnelEventBuilder(string userId, string sessionId, string application)
        {
            _userId = userId;
            _sessionId = sessionId;
            _application = application;
            // This default applies when no parameters are given, or when the one-argument
            // WithParameters is used.
            _parametersVersion = 1;
        }

        public FunnelEventBuilder WithName(string name)
        {
            _eventName = name;
            return this;
        }

        public FunnelEventBuilder WithLabel(string label)
        {
            _eventLabel = label;
            return this;
        }

        public FunnelEventBuilder WithElapsedTime(long elapsed)
        {
            _elapsed = elapsed;
            return this;
        }

        public FunnelEventBuilder WithParameters(object parameters)
        {
            return WithParameters(parameters, 1);
        }

        public FunnelEventBuilder WithParameters(object parameters, int parametersVersion)
        {
            _parameters = parameters;
            _parametersVersion = parametersVersion;
            return this;
        }

        public static FunnelEventBuilder Create(string userId, string sessionId, string application)
        {
            return new FunnelEventBuilder(userId, sessionId, application);
        }

        /// <summary>
        /// Each conversion makes a new FunnelEvent from the builder's state at that moment, so the
        /// builder can be changed and converted again.
        /// </summary>
        public static implicit operator FunnelEvent(FunnelEventBuilder builder)
        {
            return new FunnelEvent(builder._userId, builder._sessionId, builder._application, builder._eventName,
                builder._eventLabel, builder._elapsed, builder._parametersVersion, builder._parameters);
        }

    }
}
