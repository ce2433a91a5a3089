/*
 * Immutable record of one profiler session. The private constructor turns null text fields into
 * empty strings. Two factories either create a new session with a fresh Guid and no end time, or
 * rebuild one from stored values.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ProfilerSession
    {
        private ProfilerSession(Guid id, string name, string description, string user, DateTime started, DateTime? ended = null)
        {
            Id = id;
            Name = name ?? string.Empty;
            Description = description ?? string.Empty;
            User = user ?? string.Empty;
            Started = started;
            Ended = ended;
        }

        public Guid Id { get; }

        public string Name { get; }

        public string Description { get; }

        public string User { get; }

        public DateTime Started { get; }

        public DateTime? Ended { get; }

        /// <summary>
        /// When started is omitted it stays default(DateTime), which is DateTime.MinValue; Ended is
        /// always null for sessions made here.
        /// </summary>
        public static ProfilerSession Create(string name = null, string description = null, string user = null, DateTime started = default(DateTime))
        {
            var id = Guid.NewGuid();
            return new ProfilerSession(id, name, description, user, started, null);
        }

        public static ProfilerSession Create(Guid id, string name, string description, string user, DateTime started, DateTime? ended = null)
        {
            return new ProfilerSession(id, name, description, user, started, ended);
        }

        /// <summary>
        /// Id is left out of this text; ProfilerService formats its own string that includes it.
        /// </summary>
        public override string ToString()
        {
            return new LogBuilder(null, false, 0, 0)
                .Value("Name", Name)
                .Value("Description", Description)
                .Value("User", User)
                .Value("Started", Started)
                .Value("Ended", Ended)
                .ToString();
        }
    }
}
