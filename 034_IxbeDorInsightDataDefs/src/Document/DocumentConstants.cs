/*
 * Builds a single static lookup table that maps a document type name to the list of rules saying
 * which application types may read or write that document. Each rule pairs an EApplicationType
 * with an EOpeartionType. Four Admin write entries (ProjectDefinition, ExternalProgram, Tenant and
 * DatabaseServer) also carry a delegate that receives the application, the operation, the user, a
 * multi-tenant flag and the tenant, and returns either null or a message string. The class has no
 * methods, so matching a request against these lists is up to whatever code reads Rules. The table
 * is filled once, when the type is first touched, and every reader shares that one instance.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Tenants;

namespace IxbeDor.Insight.DataDefs.Document
{
    /// <summary>
    /// Holds no instance state: the class is not declared static, but its only member is the static
    /// Rules table, so an instance created with new gives access to nothing extra. The usings for
    /// AuthenticationCore and Tenants bring in EApplicationType, EOpeartionType and DocumentRule,
    /// which every entry needs. System.Linq is only needed by the FontFamily entry at the end,
    /// which builds its list with Select and Append.
    /// </summary>
    public class DocumentConstants
    {
        /// <summary>
        /// Keys are document type names, matched by the default ordinal, case-sensitive string
        /// comparer, so "Marker" and "MarkerDocument" are separate entries and "User mappings" must
        /// be looked up with its space. The collection initializer calls Add for each pair, so
        /// adding a key that already exists makes Add throw ArgumentException during static
        /// initialization, which surfaces as TypeInitializationException and leaves the whole class
        /// unusable. Reading an absent key through the indexer throws KeyNotFoundException, while
        /// TryGetValue returns false. Both the field and its Lists are mutable and shared
        /// process-wide, so any change made to them applies to every later reader.
        /// </summary>
        public static Dictionary<string, List<DocumentRule>> Rules = new Dictionary<string, List<DocumentRule>>
        {
            { "Process",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read),
                    new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                } },
            { "Parameter",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "Constant", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "DataSource", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "DataSourceTable", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "Record", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                } },
            { "RModel", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                } },
            { "RFunction", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "AutoMetric", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                } },
            { "TranslationTable", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "MetricOlap", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },

            { "OlapMetricDocument", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "MetricDerived", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "MetricStandard", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "MetricPool", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },


            { "Metric", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "MetricProcess",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                } },
            { "MetricRegression", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "RecordAlert", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)


                } },
            { "ProcessAlert", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)

                } },
            { "MetricAlert", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)

                } },
            { "FilterPeerGroup", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },

            { "SwimlaneGroup", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "ProcessFilterDefinition", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },

            { "Bookmark", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "BookmarkSnapshot", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },


            { "Calendar", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "FinancialYear", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "NodeOptimizationPlan", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },


            { "Marker", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "User mappings", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },
            { "ExecutionPlan", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Write)

                } },
            { "Report", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "TitleColors", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "GriverGroup", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },

            { "MetricGroup", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)

                } },
            { "SolutionConfigDocument", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "DataCachingAccelerator", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "FileProviderTemplate", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "FileProviderBatch", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "FileProviderDownloaderTask", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "FileProviderDownloaderServer", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "View", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "AuthenticationObject", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },
            {
                "ProjectDefinition", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write,
                        (app, oper, user, isMT, tenant) =>
                        {
                            // Returns null, and so produces no message, when any of these holds,
                            // checked left to right with short-circuiting: the call is not
                            // multi-tenant, the operation is not Write, the user is a tenant
                            // administrator, or the tenant permits project creation. Because
                            // tenant?.CanCreateProject yields null when tenant is null, and null
                            // == true is false, a missing tenant never satisfies the last test.
                            // Example: isMT true, oper Write, user not a tenant admin, tenant null
                            // gives the message; the same call with isMT false gives null; a Read
                            // with isMT true also gives null because the operation test fails
                            // first.
                            if (!isMT || oper != EOpeartionType.Write || user.IsTenantAdmin ||
                                tenant?.CanCreateProject == true) return null;
                            // Reached only in the multi-tenant case where a Write comes from a
                            // user who is not a tenant administrator and whose tenant is either
                            // absent or lacks CanCreateProject. The text uses a typographic
                            // apostrophe (U+2019) in "tenants’", so any code or test that compares
                            // against this exact string must use the same character rather than a
                            // plain ASCII quote. This is the only one of the four delegates in the
                            // table that looks at the operation or at the tenant object.
                            return "Only tenants’ administrator can modify Project Definition";
                        }
                    )
                }
            },
                    
                    { "Connection", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },
            { "DateTimeFormat", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)
                } },
            { "DashboardTheme", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)
                } },
            { "DashboardThemeStyle", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)
                } },
            { "Format", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)
                } },
            { "TooltipFormat", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)
                } },
            { "Filter", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                    ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Read)
                    ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "InsightUser",    new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },

            { "AlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "MetricAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "RecordAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "ProcessAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "GroupAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "GroupProcessAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },

            { "CriticalAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "NotResolvedAlertMessage",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },
            { "MarkerDocument",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Write)
                } },

            { "GlobalDriverGroup",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write),
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Read),
                    new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "InsightSettings",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)

                } },
            { "LogSettingsInfo",new List<DocumentRule> {
                                                          new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                                                      } },
            { "RoleUsers",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)

                } } ,
                                     { "Role",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)

                } },
             { "WebService",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                     ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                     ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)

                } },
               { "SQLFunction",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                     ,new DocumentRule(EApplicationType.Studio, EOpeartionType.Read)

                } },

            { "Folder",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Read)
                    , new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    , new DocumentRule(EApplicationType.DataLoadManager, EOpeartionType.Read)
                    , new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },

            { "GeoDatabase",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                    , new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                } },
            { "DistributionOptions",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
                } },
            { "FTPLog",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            { "ManualJob",new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                } },
            {"EMailNotificationsSettings",new List<DocumentRule>
            {
                new DocumentRule(EApplicationType.Admin, EOpeartionType.Write)
            }},
            {"ExternalProgram",new List<DocumentRule>
            {
                new DocumentRule(EApplicationType.Admin, EOpeartionType.Write,((app, oper, user, isMT, tenant) =>
                {
                    // Unlike the ProjectDefinition check, this one ignores both the operation and
                    // the tenant parameter. Only the multi-tenant flag and the user's
                    // IsTenantAdmin decide the result. Example: isMT false gives null for any
                    // user. isMT true with a tenant administrator gives null. isMT true with any
                    // other user gives the message, whether the operation passed in is Read or
                    // Write, because oper is never examined. The user object is touched only when
                    // isMT is true, since the || short-circuits on the first operand.
                    if (!isMT || user.IsTenantAdmin) return null;
                    // Message returned to the caller when a non-tenant-administrator works with
                    // ExternalProgram in multi-tenant mode. It sits on the Admin rule, which is
                    // the only rule listed for this document, so no other application type has an
                    // entry here at all. The wording uses the same typographic apostrophe as the
                    // other three messages in this table.
                    return "Only tenants’ administrator can modify 'ExternalProgram' document";

                }))
            }},
            {"ProjectSettings",new List<DocumentRule>
            {
                new DocumentRule(EApplicationType.Studio, EOpeartionType.Read)
            }},
            { "ViewLayout",new List<DocumentRule>
            {
                new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write),
                new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
            }},
               {
                    "Tenant", new List<DocumentRule>
                    {
                        new DocumentRule(EApplicationType.Tenant, EOpeartionType.Write),
                        new DocumentRule(EApplicationType.Admin, EOpeartionType.Write,
                            ((app, oper, user, isMT, tenant) =>
                            {
                                // The Tenant document has two rules. The Tenant application type
                                // gets a plain Write rule with no delegate. The Admin Write rule
                                // carries this check, which has the same shape as the
                                // ExternalProgram one. It returns null outside multi-tenant mode
                                // or for a tenant administrator, and the message otherwise. The
                                // tenant and oper parameters are unused. Example: in multi-tenant
                                // mode an ordinary Admin user gets the message, while a tenant
                                // administrator gets null.
                                if (!isMT || user.IsTenantAdmin) return null;
                                // The text says "view", while the condition above does not look at
                                // the operation. The message is therefore returned for any
                                // operation passed in once the multi-tenant and non-tenant-admin
                                // conditions hold. Callers that show or match this string see
                                // exactly this wording, including the typographic apostrophe in
                                // "tenants’".
                                return "Only tenants’ administrator can view 'Tenant' document";
                            }))
                    }
                },
                {
                    "DatabaseServer", new List<DocumentRule>
                    {
                        new DocumentRule(EApplicationType.Tenant, EOpeartionType.Write),
                        new DocumentRule(EApplicationType.Admin,
                            EOpeartionType.Write, (((app, oper, user, isMT, tenant) =>
                            {
                                // Same pairing as the Tenant entry. The Tenant application type
                                // may write with no extra check, and Admin may write subject to
                                // this delegate. It returns null when the call is not multi-tenant
                                // or the user is a tenant administrator, and the message in every
                                // other case regardless of oper or tenant. The extra parentheses
                                // wrapped around the lambda are only grouping and do not change
                                // the delegate that DocumentRule receives.
                                if (!isMT || user.IsTenantAdmin) return null;
                                // Returned for DatabaseServer when, in multi-tenant mode, the user
                                // lacks IsTenantAdmin. Apart from the document name, this string
                                // matches the ExternalProgram message. Code that needs to tell
                                // which document caused the refusal can only do so through that
                                // name inside the text, because the delegate returns nothing but
                                // the string.
                                return "Only tenants’ administrator can modify 'DatabaseServer' document";

                            })))
                    }
                },
                {
                    "TestCase", new List<DocumentRule>
                {
                    new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                }},
                {
                    "TestGroup", new List<DocumentRule>
                {
                     new DocumentRule(EApplicationType.Studio, EOpeartionType.Write)
                     ,new DocumentRule(EApplicationType.Viewer, EOpeartionType.Read)
                }

                },
                { "FontFamily",

                    new List<EApplicationType>{EApplicationType.Viewer,EApplicationType.Admin,EApplicationType.Studio}.Select(
                            t => new DocumentRule(t, EOpeartionType.Read))
                        .Append(new DocumentRule(EApplicationType.ThemeManager, EOpeartionType.Write)).ToList()

                }
        };
    }
}
