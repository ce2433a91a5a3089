/*
 * Adds up elapsed wall-clock ticks per caller-chosen key across repeated Start and Stop pairs, and
 * writes the totals to the log. All state is static and shared by every caller.
 */
using System.Collections.Generic;
using log4net;

namespace IxbeDor.Insight.Common.Tools
{
    public class PerformanceTimer
    {
        private static readonly ILog                 _logger;
        private static Dictionary<object, long> _totalTicks;
        private static Dictionary<object, long> _currentTicks;

        static PerformanceTimer()
        {
            _logger = LogManager.GetLogger(typeof(PerformanceTimer));
            _totalTicks = new Dictionary<object, long>();
            _currentTicks = new Dictionary<object, long>();
        }

        public static void Start(object id)
        {
            // A null id maps to the _currentTicks dictionary object itself, which serves as a
            // shared default key.
            if(id == null)
            {
                id = _currentTicks;
            }

            _currentTicks[id] = System.DateTime.Now.Ticks;
        }

        public static void Stop(object id)
        {
            var endTicks = System.DateTime.Now.Ticks;

            if(id == null)
            {
                id = _currentTicks;
            }

            // Stop without a matching Start is ignored. The start entry is not removed, so each
            // later Stop counts again from the same start: with Start at 100, Stops at 150 and 180
            // add 50 and then 80.
            long startTicks;
            if (! _currentTicks.TryGetValue(id, out startTicks))
            {
                return; // nothing to stop
            }
            
            long oldTotal;
            if (!_totalTicks.TryGetValue(id, out oldTotal))
                oldTotal = 0;

            _totalTicks[id] = oldTotal + (endTicks - startTicks);
        }

        public static void StoreResultsIntoLog()
        {
            foreach (var v in _totalTicks)
            {
                // Logs each total at Fatal level. Building a TimeSpan from the tick count gives a
                // readable duration next to the raw ticks.
                _logger.Fatal(string.Format("{0}: {1} ({2} Ticks)", v.Key, new System.TimeSpan(v.Value), v.Value));
            }
        }
        
        public static void Clear()
        {
            _currentTicks.Clear();
            _totalTicks.Clear();
        }
    }
}
