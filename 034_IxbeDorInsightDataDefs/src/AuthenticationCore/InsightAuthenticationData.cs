/*
 * Bundles every administration setting and document list into one serializable object, and builds
 * such a bundle from a flat sequence of exported objects. Each list property starts empty and each
 * single setting starts null, so a new instance has no null lists until a caller assigns one.
 * CreateAuthenticationData sorts a mixed sequence by runtime type: single settings take the first
 * object of their type, and lists take all of theirs in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Everything the administration client edits, loaded at once: mail and distribution
    /// settings, authentication, users, roles, projects, shared connections, formats, calendars,
    /// nodes and their plans, and the licence usage (named and concurrent users).
    /// </summary>
    [DataContract]
    [Serializable]
    public class InsightAuthenticationData : InsightObject
    {
        /// <summary>
        /// A single setting that stays null until assigned; CreateAuthenticationData fills it with
        /// the first DistributionOptions in its input and ignores any later ones.
        /// </summary>
        [DataMember]
        public DistributionOptions DistributionOptions { get; set; }

        [DataMember]
        public AuthenticationObject AuthenticationObject { get; set; }

        [DataMember]
        public EMailNotificationsSettings EMailSettings { get; set; }

        [DataMember]
        public List<Connection> SharedConnections { get; set; } = new List<Connection>();

        [DataMember]
        public List<ProjectDefinition> Projects { get; set; } = new List<ProjectDefinition>();

        [DataMember]
        public List<InsightUser> InsightUsers { get; set; } = new List<InsightUser>();

        [DataMember]
        public UserMappingsObject UserMappings { get; set; }

        [DataMember]
        public List<Role> Roles { get; set; } = new List<Role>();

        [DataMember]
        public List<Filter> Filters { get; set; } = new List<Filter>();

        /// <summary>
        /// Connection of the admin database.
        /// </summary>
        [DataMember]
        public ConnectionInformation AuthenticationConnectionInformation { get; set; }

        [DataMember]
        public List<DashboardTheme> Themes { get; set; } = new List<DashboardTheme>();

        /// <summary>
        /// Typed by interface, so it takes any IDriverGroup implementation; a GlobalDriverGroup
        /// from an export lands here because OfType matches the interface.
        /// </summary>
        [DataMember]
        public List<IDriverGroup> DriverGroups { get; set; } = new List<IDriverGroup>();

        [DataMember]
        public List<DateTimeFormat> DateTimeFormats { get; set; } = new List<DateTimeFormat>();

        [DataMember]
        public List<Format> Formats { get; set; } = new List<Format>();

        [DataMember]
        public List<CalendarObject> Calendars { get; set; } = new List<CalendarObject>();

        [DataMember]
        public List<NodeObject> Nodes { get; set; } = new List<NodeObject>();

        /// <summary>
        /// Filled separately from Nodes; nothing in this class links a plan to a node or checks
        /// that its node exists.
        /// </summary>
        [DataMember]
        public List<NodeObjectPlan> ObjectPlans { get; set; } = new List<NodeObjectPlan>();

        [DataMember]
        public NodeOptimizationPlan NodeOptimizationPlan { get; set; }

        [DataMember]
        public List<MapAggregation> MapAggregations { get; set; } = new List<MapAggregation>();

        [DataMember]
        public List<SQLFunctionDocument> SQLFunctionDocuments { get; set; } = new List<SQLFunctionDocument>();

        [DataMember]
        public List<ExternalProgram> ExternalPrograms { get; set; } = new List<ExternalProgram>();

        /// <summary>
        /// CreateAuthenticationData does not set this, so a bundle built from an export leaves it
        /// null even when the input holds a FinancialYear object.
        /// </summary>
        [DataMember]
        public FinancialYear FinancialYear { get; set; }

        /// <summary>
        /// Per database kind: provider short name → the name shown.
        /// </summary>
        [DataMember]
        public Dictionary<string, Dictionary<string, string>> DataBaseOptions { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        [DataMember]
        public List<TooltipFormat> AllTooltipFormats { get; set; } = new List<TooltipFormat>();

        [DataMember]
        public List<CustomFont> CustomFonts { get; set; } = new List<CustomFont>();

        /// <summary>
        /// Families and loose fonts come from separate OfType passes; a CustomFont appears in
        /// CustomFonts only if it is its own object in the input, not when it sits inside a
        /// FontFamily's Fonts array.
        /// </summary>
        [DataMember]
        public List<FontFamily> FontFamilies { get; set; } = new List<FontFamily>();

        [DataMember]
        public List<ViewLayout> ViewLayouts { get; set; } = new List<ViewLayout>();

        /// <summary>
        /// Users who have logged in (licence's named users).
        /// </summary>
        [DataMember]
        public int NamedUsers { get; set; }

        /// <summary>
        /// Highest number of users logged in at once, and when it was reached.
        /// </summary>
        [DataMember]
        public int ConcurrentUsers { get; set; }

        [DataMember]
        public DateTime ConcurrentTime { get; set; }

        /// <summary>
        /// Defaults to 0; CreateAuthenticationData sets neither this, the licence counts,
        /// DataBaseOptions nor AuthenticationConnectionInformation.
        /// </summary>
        [DataMember]
        public int NodeServiceDefaultPort { get; set; }

        /// <summary>
        /// The objects of an admin export, sorted into the lists (and single settings) of their
        /// types; what the administration client shows before an import.
        /// </summary>
        public static InsightAuthenticationData CreateAuthenticationData(IEnumerable<InsightObject> objects)
        {
            // ToList enumerates the input once, so the many OfType passes below do not re-run a
            // lazy source; a null argument makes ToList throw ArgumentNullException.
            var objectList = objects.ToList();
            // OfType matches by runtime type, including subclasses and interfaces, so one object
            // can fill several properties if it is of several listed types. Objects of no listed
            // type are dropped, and OfType skips null elements. Example: an input of two
            // DistributionOptions, three Role and one GlobalDriverGroup gives the first
            // DistributionOptions, all three roles and a one-item DriverGroups list.
            return new InsightAuthenticationData
            {
                DistributionOptions = objectList.OfType<DistributionOptions>().FirstOrDefault(),
                AuthenticationObject = objectList.OfType<AuthenticationObject>().FirstOrDefault(),
                EMailSettings = objectList.OfType<EMailNotificationsSettings>().FirstOrDefault(),
                SharedConnections = objectList.OfType<Connection>().ToList(),
                Projects = objectList.OfType<ProjectDefinition>().ToList(),
                InsightUsers = objectList.OfType<InsightUser>().ToList(),
                UserMappings = objectList.OfType<UserMappingsObject>().FirstOrDefault(),
                Roles = objectList.OfType<Role>().ToList(),
                Filters = objectList.OfType<Filter>().ToList(),
                Themes = objectList.OfType<DashboardTheme>().ToList(),
                DriverGroups = objectList.OfType<IDriverGroup>().ToList(),
                DateTimeFormats = objectList.OfType<DateTimeFormat>().ToList(),
                Formats = objectList.OfType<Format>().ToList(),
                Calendars = objectList.OfType<CalendarObject>().ToList(),
                Nodes = objectList.OfType<NodeObject>().ToList(),
                ObjectPlans = objectList.OfType<NodeObjectPlan>().ToList(),
                NodeOptimizationPlan = objectList.OfType<NodeOptimizationPlan>().FirstOrDefault(),
                MapAggregations = objectList.OfType<MapAggregation>().ToList(),
                SQLFunctionDocuments = objectList.OfType<SQLFunctionDocument>().ToList(),
                ExternalPrograms = objectList.OfType<ExternalProgram>().ToList(),
                AllTooltipFormats = objectList.OfType<TooltipFormat>().ToList(),
                CustomFonts = objectList.OfType<CustomFont>().ToList(),
                FontFamilies = objectList.OfType<FontFamily>().ToList(),
                ViewLayouts = objectList.OfType<ViewLayout>().ToList()
            };
        }
    }
}
