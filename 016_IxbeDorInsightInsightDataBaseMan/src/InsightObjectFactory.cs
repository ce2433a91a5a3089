/*
 * Routes operations on stored objects to the helper registered for their type. A fixed array holds
 * one helper per object type. Lookups scan it in order and return the first helper whose category
 * or type name matches, so earlier entries win any clash. Save, Delete, reads and existence checks
 * all go through that lookup, and any BaseStyle subclass is sent to the BaseStyle helper.
 * GetReferenceId maps ids from imported data onto objects that already exist here, first by id and
 * then by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.InsightDataBaseManager.AlertMessages;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code.AlertMessages;
using IxbeDor.Insight.InsightDataBaseManager.Code.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings;
using IxbeDor.Insight.DataDefs;
using UserSettings = IxbeDor.Insight.DataDefs.UserSettings;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    public static partial class InsightObjectFactory
    {
        /// <summary>
        /// Created once and shared by all callers; order matters because every lookup returns the
        /// first match. A type with no entry here makes GetHelper throw.
        /// </summary>
        private static readonly IInsightObjectHelper[] Helpers =
        {
                    new DistributionOptionsHelper(),
                    new InsightUserHelper(),
                    new RoleHelper(),
                    new DashboardThemeHelper(),
                    new InsightAuthenticationDataHelper(),
                    new InsightSettingsHelper(),
                    new FilterHelper(),
                    new EscalationAlertMessageHelper(),
                    new GroupAlertMessageHelper(),
                    new GroupProcessAlertMessageHelper(),
                    new EMailNotificationsSettingsHelper(),
                    new NotResolvedAlertMessageHelper(),
                    new DashboardSettingsHelper(),
                    new CriticalAlertMessageHelper(),
                    new LogSettingsHelper(),
                    new NodeObjectPlanHelper(),
                    new NodeOptimizationPlanHelper(),
                    new SQLFunctionHelper(),
                    new BookmarkHelper(),
                    new MarkerHelper(),
                    new BaseStyleHelper(),
                    new BaseDocumentHelper<DateTimeNamedFormat>(),
                    new BaseDocumentHelper<DashboardSnapshot>(),
                    new BaseDocumentHelper<CalendarObject>(),
                    new BaseDocumentHelper<MapAggregation>(),
                    new BaseDocumentHelper<CustomFont>(),
                    new BaseDocumentHelper<NodeObject>(),
                    new BaseDocumentHelper<Condition>(),
                    new BaseDocumentHelper<Connection>(),
                    new InsightProjectHelper(),
                    new BaseDocumentHelper<GlobalDriverGroup>(),
                    new BaseDocumentHelper<UserMappingsObject>(),
                    new BaseDocumentHelper<Format>(),
                    new BaseDocumentHelper<DateTimeFormat>(),
                    new BaseDocumentHelper<TooltipFormat>(),
                    new RecordAlertMessageHelper(),
                    new MetricAlertMessageHelper(),
                    new ProcessAlertMessageHelper(),
                    new BaseDocumentHelper<AlertOwnerServiceRecord>(),
                    new BaseDocumentHelper<RoleUsers>(),
                    new BaseDocumentHelper<InsightObjectsSettings>(),
                    new BaseDocumentHelper<AuthenticationObject>(),
                    new BaseDocumentHelper<UserSettings>(),
                    new BaseDocumentHelper<ExternalProgram>(),
        };

        /// <summary>
        /// Matches either the helper's category or the simple name of its object type, and throws
        /// ArgumentException when no helper matches.
        /// </summary>
        public static IInsightObjectHelper GetHelper(string objectType)
        {
            foreach (var helper in Helpers)
            {
                if (helper.GetCategory() == objectType || helper.ObjectType.Name == objectType)
                {
                    return helper;
                }
            }
            throw new ArgumentException("object type");
        }

        /// <summary>
        /// Uses the same match as GetHelper(string) but answers false instead of throwing, so
        /// callers can test before looking up.
        /// </summary>
        public static bool HasHelper(string objectType)
        {
            foreach (var helper in Helpers)
            {
                if (helper.GetCategory() == objectType || helper.ObjectType.Name == objectType)
                {
                    return true;
                }
            }

            return false;
        }

        public static IInsightObjectHelper GetHelper(Type type)
        {
            foreach (var helper in Helpers)
            {
                // Compares simple type names only, so same-named types from different namespaces
                // resolve to the same helper, and a subclass does not find its base type's helper.
                if (helper.ObjectType.Name == type.Name)
                {
                    return helper;
                }
            }
            throw new ArgumentException("object type");
        }

        public static void Save(User user, InsightServiceCache cache, InsightObject obj)
        {
            // Every BaseStyle, whatever its subclass, is handled by the BaseStyle helper rather
            // than by a lookup on its own object type.
            if (obj is BaseStyle)
            {
                GetHelper(typeof (BaseStyle)).Save(user, cache, obj);
            }
            else
            {
                GetHelper(obj.GetObjectType()).Save(user, cache, obj);
            }
        }

        public static void Delete(User user, InsightServiceCache cache, InsightObject obj)
        {
            // Uses the same routing as Save; the helper receives only the object's Id.
            if (obj is BaseStyle)
            {
                GetHelper(typeof (BaseStyle)).Delete(user, cache, obj.Id);
            }
            else
            {
                GetHelper(obj.GetObjectType()).Delete(user, cache, obj.Id);
            }
        }

        public static IDictionary<Guid, T> ReadAllDocuments<T>(InsightServiceCache cache) where T : InsightObject
        {
            // Keys the result by Id. ToDictionary throws ArgumentException if two documents share
            // an Id, and the cast throws if the helper returns something other than T.
            return GetHelper(typeof(T)).ReadAllDocuments(cache).ToDictionary(document=> document.Id, document=>(T)document);
        }

        public static List<T> GetAll<T>(User user, InsightServiceCache cache) where T : InsightObject
        {
            // Returns only what the helper lets this user see, cast to T; Cast throws
            // InvalidCastException on any element that is not a T.
            return GetHelper(typeof(T)).GetAll(user, cache).Cast<T>().ToList();
        }

        public static string GetObjectName<T>(User user, InsightServiceCache cache, Guid id) where T : InsightObject
        {
            // Null when no object with this id is found for the user.
            var insightObject = GetById<T>(user, cache, id);
            if (insightObject != null)
            {
                return insightObject.Name;
            }
            return null;
        }

        /// <summary>
        /// Resolves an id from imported data to one usable here, trying these steps in order. First
        /// it keeps the id if that object exists. Next it takes the id of an existing object with
        /// the same name, using the name parameter or, when that is empty, idsToName. Then it keeps
        /// the id if the id is among the imported ones, and otherwise returns Guid.Empty. Example:
        /// id A is missing, idsToName[A] = "Sales" and the existing "Sales" has id B, so B is
        /// returned.
        /// </summary>
        public static Guid GetReferenceId<T>(User user, InsightServiceCache cache, Guid id, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds, string name = null)where T : InsightObject
        {
            var insightObject = GetById<T>(user, cache, id);
            if (insightObject != null)
            {
                return id;
            }

            if ((!string.IsNullOrEmpty(name) || idsToName.TryGetValue(id, out name)))
            {
                var origObj = GetAll<T>(user, cache).FirstOrDefault(t => t.Name == name);
                if (origObj != null)
                {
                    return origObj.Id;
                }
            }

            // An object imported in the same run keeps its id even though neither lookup above
            // found it.
            if (importedObjectIds.Contains(id))
            {
                return id;
            }

            return Guid.Empty;

        }

        public static bool HasObject(User user, InsightServiceCache cache, InsightObject obj)
        {
            // Checks existence by id first, then by name among what this user can see; either
            // match counts.
            var helper = GetHelper(obj.GetObjectType());
            var dbObject = helper.GetById(user, cache, obj.Id);
            if (dbObject != null)
            {
                return true;
            }

            return helper.GetAll(user, cache).FirstOrDefault(t => t.Name == obj.Name) != null;
        }
    }
}
