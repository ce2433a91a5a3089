using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    /// <summary>
    /// Typed forms of the factory's lookups: the helper is found by T, the object is saved by its own type.
    /// </summary>
    public static partial class InsightObjectFactory
    {
        public static T GetById<T>(User user, InsightServiceCache cache, Guid id) where T : InsightObject
        {
            return (T)GetHelper(typeof(T)).GetById(user, cache, id);
        }

        public static void Save<T>(User user, InsightServiceCache cache, T obj) where T : InsightObject
        {
            Save(user, cache, (InsightObject)obj);
        }
    }
}
