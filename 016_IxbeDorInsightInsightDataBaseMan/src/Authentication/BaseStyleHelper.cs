/*
 * Treats styles as living inside dashboard themes rather than as documents of their own, so GetAll
 * yields an empty list and GetById yields null. Save adds a copy of the style to every theme the
 * user can get, and Delete removes the style id from each of them, both under the cache write
 * lock.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class BaseStyleHelper : LockInsightObjectHelper<BaseStyle>
    {
        public override List<BaseStyle> GetAll(User user, InsightServiceCache cache)
        {
            return new List<BaseStyle>();
        }

        public override BaseStyle GetById(User user, InsightServiceCache cache, Guid id)
        {
            return null;
        }

        public override void Save(User user, InsightServiceCache cache, BaseStyle obj)
        {
            List<DashboardTheme> dashboardThemes = InsightObjectFactory.GetAll<DashboardTheme>(user, cache);
            using (cache.CacheLock.LockWrite())
            {
                foreach (var dashboardTheme in dashboardThemes)
                {
                    // Each theme receives its own deep clone, so later changes to one theme's
                    // style do not reach the others or the caller's object.
                    CommonInsightSettings.DashboardThemeHelper.AddStyle(cache, user, dashboardTheme, obj.DeepClone<BaseStyle>());
                }
            }
        }

        public override void Delete(User user, InsightServiceCache cache, Guid id)
        {
            List<DashboardTheme> dashboardThemes = InsightObjectFactory.GetAll<DashboardTheme>(user, cache);
            using (cache.CacheLock.LockWrite())
            {
                foreach (var dashboardTheme in dashboardThemes)
                {
                    CommonInsightSettings.DashboardThemeHelper.RemoveStyle(cache, user, dashboardTheme, id);
                }
            }
        }
    }
}
