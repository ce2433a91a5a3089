/*
 * Holds values keyed by Guid and drops those left untouched for longer than Timeout. Each entry
 * stores its value with the time it was added or last read through GetValue. Add starts a sweep at
 * most once per tenth of Timeout; the sweep removes stale entries, disposes those that implement
 * IDisposable, and logs a warning when a logger was given. Extract and TryExtract return a value
 * and remove it without disposing it. The dictionary is always read and written under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using log4net;


namespace WcfDataService.Code
{
    public class Cache<T>
    {
        private readonly ILog _logger;

        public TimeSpan Timeout { get; private set; }


        private readonly object _lock = new object();

        /// <summary>
        /// Starting at MinValue makes the first Add run a sweep.
        /// </summary>
        private DateTime _lastCollect = DateTime.MinValue;

        private readonly Dictionary<Guid, Pair<T, DateTime>> _values =
            new Dictionary<Guid, Pair<T, DateTime>>();

        public Cache(TimeSpan timeout, ILog logger = null)
        {
            Timeout = timeout;
            _logger = logger;
        }

        public void Add(Guid id, T value)
        {
            TryCollect();

            lock (_lock) {
                // Dictionary.Add throws ArgumentException for an id already present, so existing
                // entries are never replaced.
                _values.Add(id, new Pair<T, DateTime>(value, DateTime.Now));
            }
        }

        public void Remove(Guid id)
        {
            lock (_lock) {
                _values.Remove(id);
            }
        }

        public T GetValue(Guid id)
        {
            lock (_lock) {
                var pair = InternalGetValue(id);

                pair.Second = DateTime.Now;
                return pair.First;
            }
        }

        public T this[Guid id]
        {
            get { return GetValue(id); }
        }

        private Pair<T, DateTime> InternalGetValue(Guid id)
        {
            Pair<T, DateTime> pair;

            // An unknown id makes GetValue, the indexer and Extract throw, whereas TryExtract
            // returns false.
            if (!_values.TryGetValue(id, out pair))
                throw new InvalidOperationException(String.Format("Object '{0}' not found", id));

            return pair;
        }

        public T Extract(Guid id)
        {
            lock (_lock) {
                var pair = InternalGetValue(id);
                _values.Remove(id);

                return pair.First;
            }
        }

        public bool TryExtract(Guid id, out T value)
        {
            lock (_lock) {
                Pair<T, DateTime> pair;

                if (_values.TryGetValue(id, out pair)) {
                    value = pair.First;
                    _values.Remove(id);
                    return true;
                }
            }

            // On a miss the out value is default(T), which is null for reference types.
            value = default(T);
            return false;
        }

        private void Collect()
        {
            var now = DateTime.Now;

            // An entry is stale once its last access plus Timeout is before now. With a 10-minute
            // Timeout and a last touch at minute 0, the entry is removed by the first sweep after
            // minute 10. ToList takes the keys before any removal, so the dictionary is not
            // changed while it is being enumerated.
            var removeList =
                _values.Keys.Where(k => _values[k].Second + Timeout < now)
                            .Select(k => k)
                            .ToList();


            foreach (var guid in removeList) {
                var disposable = _values[guid].First as IDisposable;

                _values.Remove(guid);

                if (disposable != null) {
                    // Dispose exceptions are swallowed, so one failing value does not stop the
                    // sweep of the remaining stale entries.
                    try {
                        disposable.Dispose();
                    } catch {
                    }
                }

                if (_logger != null)
                    _logger.Warn(String.Format("Timeout expired '{0}' : '{1}' ", guid, typeof(T).Name));
            }
        }

        private void TryCollect()
        {
            // With a 10-minute Timeout, sweeps happen at most once a minute, and only when Add is
            // called, so an idle cache keeps stale entries.
            if (_lastCollect.AddTicks(Timeout.Ticks / 10) < DateTime.Now) {
                lock (_lock) {
                    _lastCollect = DateTime.Now;

                    Collect();
                }
            }
        }
    }
}
