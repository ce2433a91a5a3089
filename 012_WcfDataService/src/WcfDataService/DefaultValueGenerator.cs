/*
 * Returns the boxed default value for a runtime Type: null for reference and nullable types, a
 * zero value for enums, and for other value types a default instance, served from a fixed table
 * for common primitives and otherwise created once and cached.
 */
using System;
using System.Collections.Generic;

namespace WcfDataService
{
    public class DefaultValueGenerator
    {
        /// <summary>
        /// A Dictionary is not thread-safe, so this cache is read and written only inside the lock
        /// on _lockValues.
        /// </summary>
        private static Dictionary<Type, object> _values = new Dictionary<Type, object>();
        private static readonly object _lockValues = new object();

        private static readonly Dictionary<Type, object> _basicValues = new Dictionary<Type, object>
                                                                        {
                                                                            {typeof (bool), false},
                                                                            {typeof (int), default(int)},
                                                                            {typeof (long), default(long)},
                                                                            {typeof (double), default(double)},
                                                                            {typeof (Guid), default(Guid)},
                                                                            {typeof (DateTime), default(DateTime)}
                                                                        };

        public static object GetDefaultValue(Type t)
        {
            if (t.IsValueType == false)
            {
                return null;
            }
            if (Nullable.GetUnderlyingType(t) != null)
            {
                return null;
            }
            if (t.IsEnum)
            {
                // Enum.ToObject yields a boxed value of the enum type itself, even when no member
                // equals 0.
                return Enum.ToObject(t, 0);
            }

            if (_basicValues.TryGetValue(t, out object ret))
            {
                return ret;
            }
            lock (_lockValues)
            {
                // Checking inside the lock adds each type once under races; the first TimeSpan
                // request stores a boxed TimeSpan.Zero that later calls reuse.
                if (_values.TryGetValue(t, out ret) == false)
                {
                    ret = Activator.CreateInstance(t);
                    _values.Add(t, ret);
                }
            }
            return ret;
        }
    }
}
