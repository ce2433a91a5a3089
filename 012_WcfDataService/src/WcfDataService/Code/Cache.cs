/*
 * Keeps values under Guid keys, each with a last-touched time, so entries expire on a sliding
 * basis. Reads through GetValue, TryGetValue or the indexer refresh that time. Update replaces
 * both the value and the time. Extract and TryExtract remove an entry and hand it back without
 * disposing it. Expired entries are swept only from Add, at most once per tenth of Timeout, and
 * every swept value that is IDisposable is disposed. All dictionary access goes through the one
 * lock object.
 */
namespace WcfDataService.Code
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.Common;

    using log4net;

    public class Cache<T> : ICache<T>
    {
        public TimeSpan Timeout { get; private set; }
        private readonly ILog _logger;
        
        public Cache(TimeSpan timeout) : this(timeout, null)
        {
        }
        
        private readonly object _lock = new object();
        /// <summary>
        /// Starts at MinValue so the first Add always runs a sweep.
        /// </summary>
        private DateTime _lastCollect = DateTime.MinValue;
        private readonly Dictionary<Guid, Pair<T, DateTime>> _values = new Dictionary<Guid, Pair<T, DateTime>>();

        public Cache(TimeSpan timeout, ILog logger = null)
        {
            this.Timeout = timeout;
            this._logger = logger;
        }

        public void Add(Guid id, T value)
        {
            TryCollect();
            lock (this._lock)
            {
                // Dictionary.Add throws ArgumentException if the id is already present; Update
                // overwrites instead.
                this._values.Add(id, new Pair<T, DateTime>(value, DateTime.Now));
            }
        }

        public void Remove(Guid id)
        {
            lock (this._lock)
            {
                this._values.Remove(id);
            }
        }

        public T GetValue(Guid id)
        {
            lock (this._lock)
            {
                var result = this.InternalGetValue(id);
                // Touching the entry restarts its timeout, so values read often enough never
                // expire.
                result.Second = DateTime.Now;
                return result.First;
            }
        }

        public bool TryGetValue(Guid id, out T value)
        {
            lock (this._lock)
            {
                // Passing false makes a miss return null instead of throwing, which the null check
                // below relies on.
                var result = this.InternalGetValue(id, false);
                if (result != null)
                {
                    result.Second = DateTime.Now;
                    value = result.First;
                    return true;
                }
            }

            value = default(T);
            return false;
        }

        public T this[Guid id]
        {
            get
            {
                return this.GetValue(id);
            }
        }

        /// <summary>
        /// Callers must already hold _lock. On a missing id it throws InvalidOperationException, or
        /// returns null when the flag is false.
        /// </summary>
        private Pair<T, DateTime> InternalGetValue(Guid id, bool throwExceptionIfNotFond = true)
        {
            Pair<T, DateTime> result = null;
            if (!this._values.TryGetValue(id, out result))
            {
                if (throwExceptionIfNotFond)
                {
                    throw new InvalidOperationException(string.Format("Object '{0}' not found", id));
                }

            }

            return result;
        }

        public T Extract(Guid id)
        {
            lock (this._lock)
            {
                var result = this.InternalGetValue(id);
                // The value goes back to the caller as-is; unlike expired entries, it is not
                // disposed here.
                this._values.Remove(id);
                return result.First;
            }
        }

        public bool TryExtract(Guid id, out T value)
        {
            lock (this._lock)
            {
                Pair<T, DateTime> result;
                if (this._values.TryGetValue(id, out result))
                {
                    value = result.First;
                    this._values.Remove(id);
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public void Update(Guid id, T value)
        {
            lock (this._lock)
            {
                this._values[id] = new Pair<T, DateTime>(value, DateTime.Now);
            }
        }

        private void Collect()
        {
            var now = DateTime.Now;
            // ToList snapshots the expired keys so that removing them does not change the
            // dictionary while it is being enumerated. With a Timeout of 5 minutes, an entry last
            // touched at 10:00 is removed by the first sweep after 10:05.
            foreach (var key in _values.Keys.Where(k => _values[k].Second + Timeout < now).Select(k => k).ToList())
            {
                var item = _values[key].First as IDisposable;
                _values.Remove(key);
                if (item != null)
                {
                    try
                    {
                        // Dispose failures are swallowed so that one failing value does not stop
                        // the rest of the sweep.
                        item.Dispose();
                    }
                    catch
                    {
                    }
                }
                if (_logger != null)
                {
                    _logger.Warn(string.Format("Timeout expired '{0}' : '{1}' ", key, typeof(T).Name));
                }
            }
        }

        private void TryCollect()
        {
            // The sweep interval is a tenth of Timeout, so a 10-minute Timeout sweeps at most once
            // a minute. Collect itself runs only inside the lock.
            if (_lastCollect.AddTicks(Timeout.Ticks / 10)  < DateTime.Now)
            {
                lock (_lock)
                {
                   _lastCollect = DateTime.Now;
                    Collect();
                }
            }
        }
    }
}
