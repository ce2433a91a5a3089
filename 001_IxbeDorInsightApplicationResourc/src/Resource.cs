/*
 * Exposes a large set of texts as static string properties, each of which reads one member of
 * StringResources, and decides which culture those texts come from. The static constructor calls
 * TryToInitialize. That method reads the CurrentCulture app setting through ReadCurrentCulture and
 * stores the result in StringResources.Culture, so the culture is set before any property of
 * Resource is first read. GetCurrentCulture and CurrentCulture report that stored culture.
 * ExtendedCulture builds and caches a writable copy of it whose short time pattern includes
 * seconds. GetString looks up any resource name with the same stored culture. The shared state is
 * StringResources.Culture plus the cached _extendedCulture.
 */
using System.ComponentModel;
using System.Globalization;
using System.Configuration;
using IxbeDor.Insight.ApplicationResources.Resources;

namespace IxbeDor.Insight.ApplicationResources
{
    /// <summary>
    /// Resource keeps no data of its own. The culture in force lives in StringResources.Culture,
    /// which TryToInitialize writes, and the only field here is the cached _extendedCulture. Every
    /// member is static, so an instance of the class has nothing of its own to read or change.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// The runtime runs this once, just before the first access to any static member of
        /// Resource, so even a first read of Yes applies the configured culture before the text is
        /// fetched. If ReadCurrentCulture throws, the exception escapes as
        /// TypeInitializationException. A failed type initializer is not run again, so every later
        /// access to any Resource member throws the same way for the life of the process.
        /// </summary>
        static Resource()
        {
            // If a caller's first use of Resource is an explicit call to TryToInitialize, this
            // constructor runs first, so the setting is read twice in a row: once here and once in
            // the explicit call. The second assignment wins, and it stores an equal culture unless
            // the app settings were refreshed in between.
            TryToInitialize();
        }

        /// <summary>
        /// В конфиге можно указать культуру, для которой хотим
        /// отображать текст.
        /// </summary>
        private static CultureInfo ReadCurrentCulture()
        {
            // ConfigurationManager.AppSettings yields null when the appSettings section has no
            // CurrentCulture key, and an empty string when the key is present with an empty value;
            // both take the invariant branch below. The collection is cached by the configuration
            // system, so a change to the configuration made while the process runs is seen here
            // only after ConfigurationManager.RefreshSection("appSettings").
            var cultureName = ConfigurationManager.AppSettings["CurrentCulture"];
            // Only null and the empty string are caught; a value made of spaces goes on to the
            // constructor below. Returning InvariantCulture rather than null keeps
            // StringResources.Culture non-null after initialization. GetCurrentCulture then
            // reports the invariant culture instead of the thread's CurrentUICulture, and
            // GetString reads the neutral resources whatever the user's UI language is.
            if (string.IsNullOrEmpty(cultureName))
                return CultureInfo.InvariantCulture;

            // A setting of "ru-RU" yields that specific culture, and "en" yields a neutral one. If
            // CultureInfo does not accept the name, it throws. Through the static constructor that
            // shows up as TypeInitializationException; through a direct TryToInitialize call it is
            // the constructor's own exception. In both cases StringResources.Culture keeps its
            // previous value, because the assignment in TryToInitialize never runs.
            return new CultureInfo(cultureName);
        }

        /// <summary>
        /// Если вы используете ресурсы из данной сборки, 
        /// необходимо вызвать данный метод для инициализации текущей культуры 
        /// (если данный метод не был вызван, то будут использованы настройки культуры по умолчанию).
        /// А также это необходимо, если вы хотите перегрузить культуру UI в Runtime. 
        /// <remarks>
        /// В противном случае может оказаться, что данные библиотеки ресурсов были загружены раньше, 
        /// чем сменилась культура и нужные ресурсы не загрузятся.
        /// </remarks>
        /// </summary>
        public static void TryToInitialize()
        {
            // This replaces whatever culture any other code put on StringResources.Culture. It
            // does not touch _extendedCulture. Trace: "en-US" is configured and ExtendedCulture is
            // read; then the setting becomes "de-DE", the section is refreshed and TryToInitialize
            // is called. GetCurrentCulture now returns de-DE, but ExtendedCulture is still the
            // en-US based copy.
            StringResources.Culture = ReadCurrentCulture();
        }

        /// <summary>
        /// Each string property from here down returns one StringResources member and stores
        /// nothing. Every read therefore goes back to StringResources and gets whatever it yields
        /// at that moment. The member name is checked at compile time, so a getter naming a member
        /// StringResources does not declare stops the build. The order of these properties has no
        /// effect on any lookup.
        /// </summary>
        public static string Data
		{
            get { return StringResources.Common_Data; }
        }

        public static string Event
		{
            get { return StringResources.Common_Event; }
        }

        public static string Record
        {
            get { return StringResources.Common_Record; }
        }

        public static string Process
		{
            get { return StringResources.Common_Process; }
        }

        public static string Component
        {
            get { return StringResources.Common_Component; }
        }

        public static string Yes
		{
            get { return StringResources.Common_Yes; }
        }

        public static string No
		{
            get { return StringResources.Common_No; }
        }

        public static string Warning
		{
            get { return StringResources.Common_Warning; }
        }

        public static string Scope
		{
            get { return StringResources.Common_Scope; }
        }
        
        /// <summary>
        /// The property name and the member it reads differ here. SimpleScope returns
        /// Common_Scope_Simple, while Scope above returns Common_Scope, so a search for the
        /// property name alone does not lead to the resource entry.
        /// </summary>
        public static string SimpleScope
		{
            get { return StringResources.Common_Scope_Simple; }
        }

        /// <summary>
        /// ConnectionString, DatabaseName and ProviderName return texts held in StringResources,
        /// not values from the application configuration. ConnectionString in particular reads no
        /// connection string through ConfigurationManager, unlike ReadCurrentCulture, which does
        /// read a setting.
        /// </summary>
        public static string ConnectionString
		{
            get { return StringResources.Common_ConnectionString; }
        }

        public static string DatabaseName
		{
            get { return StringResources.Common_DatabaseName; }
        }
        
        public static string ProviderName
		{
            get { return StringResources.Common_ProviderName;}
        }

        public static string Saving
		{
            get { return StringResources.Common_Saving;}
        }
		
        /// <summary>
        /// LongQuarter and ShortQuarter read their own members. These are separate from
        /// TimeType_Quarter below and from Web_Viewer_ETimeInterval_Quarter1 further down, so
        /// rewording one of these texts leaves the others unchanged.
        /// </summary>
        public static string LongQuarter
		{
            get { return StringResources.Common_LongQuarter; }
        }

        public static string ShortQuarter
		{
            get { return StringResources.Common_ShortQuarter; }
        }

        /// <summary>
        /// KPI returns Common_KPI under an all-capitals name. The Studio KPI messages further down
        /// use Kpi-prefixed property names over Studio_KPI_ members, so a search for the
        /// abbreviation must allow for both casings.
        /// </summary>
        public static string KPI
		{
            get { return StringResources.Common_KPI; }
        }

        /// <summary>
        /// Singular and plural forms are separate entries: Dimension and Dimensions here, RealEvent
        /// and RealEvents, User and Users further down. Nothing appends a suffix to one to make the
        /// other, so each language supplies its own plural text.
        /// </summary>
        public static string Dimension
		{
            get { return StringResources.Common_Dimension; }
        }

        public static string Dimensions
		{
            get { return StringResources.Common_Dimensions; }
        }

        public static string Value
		{
            get { return StringResources.Common_Value; }
        }

        public static string Result
		{
            get { return StringResources.Common_Result; }
        }

        /// <summary>
        /// Date reads Common_Date. The date column captions of the bookmark grid, the marker grid
        /// and the alert message view read their own Web_Viewer_ members, so they can be worded
        /// differently from this one.
        /// </summary>
        public static string Date
        {
            get { return StringResources.Common_Date; }
        }

        public static string Attribute
        {
            get { return StringResources.Common_Attribute; }
        }

        public static string Conditions
        {
            get { return StringResources.Common_Conditions; }
        }

        /// <summary>
        /// The captions from OpenButton to EditButton read Common_ members whose names also end in
        /// Button. TurnOff is the exception: neither the property nor its member has that suffix.
        /// </summary>
        public static string OpenButton
        {
            get { return StringResources.Common_OpenButton; }
        }

        public static string CloseButton
        {
            get { return StringResources.Common_CloseButton; }
        }

        /// <summary>
        /// OkButton and CancelButton are distinct from Web_Viewer_Dialog_Ok and
        /// Web_Viewer_Dialog_Cancel. Cancel also exists as Web_Viewer_BusyIndicator_Cancel and
        /// Web_Viewer_TimeWindowSettings_Dialog_Cancel. Changing the text of one of these entries
        /// changes none of the others.
        /// </summary>
        public static string OkButton
        {
            get { return StringResources.Common_OkButton; }
        }

        public static string CancelButton
        {
            get { return StringResources.Common_CancelButton; }
        }

        public static string GoUpButton
        {
            get { return StringResources.Common_GoUpButton; }
        }

        public static string SetButton
        {
            get { return StringResources.Common_SetButton; }
        }

        /// <summary>
        /// ResetButton has counterparts with their own members: Web_Viewer_ResetCommand,
        /// Web_Viewer_DrillDownDialog_Reset and Web_Viewer_Grid_Reset. Each of these is looked up
        /// on its own.
        /// </summary>
        public static string ResetButton
        {
            get { return StringResources.Common_ResetButton; }
        }

        public static string TurnOff
        {
            get { return StringResources.Common_TurnOff; }
        }

        /// <summary>
        /// DeleteButton and EditButton are separate from Web_Viewer_MarkerPanel_Delete and
        /// Web_Viewer_MarkerPanel_Edit, and EditButton is also separate from
        /// Web_Viewer_BookmarkDialog_Edit.
        /// </summary>
        public static string DeleteButton
        {
            get { return StringResources.Common_DeleteButton; }
        }

        public static string ClearButton
        {
            get { return StringResources.Common_ClearButton; }
        }

        public static string AddButton
        {
            get { return StringResources.Common_AddButton; }
        }

        public static string EditButton
        {
            get { return StringResources.Common_EditButton; }
        }

        public static string Total
        {
            get { return StringResources.Common_Total; }
        }

        /// <summary>
        /// Inside Resource, an expression that starts with the simple name Exception binds to this
        /// string property. Code in this class that needs static members of an exception class with
        /// that name must use a qualified name. Callers outside write Resource.Exception and are
        /// not affected.
        /// </summary>
        public static string Exception
        {
            get { return StringResources.Common_Exception; }
        }

        public static string StackTrace
        {
            get { return StringResources.Common_StackTrace; }
        }

        public static string RealEvent
        {
            get { return StringResources.Common_RealEvent; }
        }

        public static string RealEvents
        {
            get { return StringResources.Common_RealEvents; }
        }

        public static string IdealEvent
        {
            get { return StringResources.Common_IdealEvent; }
        }

        /// <summary>
        /// As with Exception, an expression inside Resource that starts with Type, Name, Text or
        /// Value binds to these string properties. For example, Type.Length written here is the
        /// length of the Common_Type text.
        /// </summary>
        public static string Type
        {
            get { return StringResources.Common_Type; }
        }

        public static string Name
        {
            get { return StringResources.Common_Name; }
        }

        public static string Query
        {
            get { return StringResources.Common_Query; }
        }

        public static string Parameters
        {
            get { return StringResources.Common_Parameters; }
        }

        /// <summary>
        /// Roles reads Common_Roles. Web_Viewer_Roles and Web_Viewer_Visibility_Roles further down
        /// read other members, so the same word can be worded per screen.
        /// </summary>
        public static string User
        {
            get { return StringResources.Common_User; }
        }

        public static string Roles
        {
            get { return StringResources.Common_Roles; }
        }

        public static string Users
        {
            get { return StringResources.Common_Users; }
        }

        public static string Text
        {
            get { return StringResources.Common_Text; }
        }

        /// <summary>
        /// Severity is separate from Web_Viewer_AlertView_AlertProperties_Severity and
        /// Web_Viewer_AlertMessageView_Severity. Each of the three reads its own member.
        /// </summary>
        public static string Severity
        {
            get { return StringResources.Common_Severity; }
        }

        public static string Help
        {
            get { return StringResources.Common_Help; }
        }

        /// <summary>
        /// The nine TimeType_ properties, Days through Year, keep the TimeType_ part of the member
        /// name after Common_. They are listed alphabetically, so a property's position here says
        /// nothing about the size of the period it names.
        /// </summary>
        public static string TimeType_Days
        {
            get { return StringResources.Common_TimeType_Days; }
        }

        public static string TimeType_Hours
        {
            get { return StringResources.Common_TimeType_Hours; }
        }

        public static string TimeType_Minutes
        {
            get { return StringResources.Common_TimeType_Minutes; }
        }

        public static string TimeType_Month
        {
            get { return StringResources.Common_TimeType_Month; }
        }

        public static string TimeType_Quarter
        {
            get { return StringResources.Common_TimeType_Quarter; }
        }

        public static string TimeType_Seconds
        {
            get { return StringResources.Common_TimeType_Seconds; }
        }

        public static string TimeType_Ticks
        {
            get { return StringResources.Common_TimeType_Ticks; }
        }

        public static string TimeType_Week
        {
            get { return StringResources.Common_TimeType_Week; }
        }

        public static string TimeType_Year
        {
            get { return StringResources.Common_TimeType_Year; }
        }

        /// <summary>
        /// The names differ: MessageSpecifiedEventIsNotAllowed reads
        /// Common_Messages_EventIsNotAllowed, which has no Specified and puts Messages in the
        /// member path.
        /// </summary>
        public static string MessageSpecifiedEventIsNotAllowed
        {
           get { return StringResources.Common_Messages_EventIsNotAllowed; }
        }

        /// <summary>
        /// The Adapter_ block starts here. The property names drop the Adapter_ prefix, so at a
        /// call site CannotFindConnection and the later entries show nothing of their group; the
        /// member each one reads does.
        /// </summary>
        public static string CannotFindConnection
        {
           get { return StringResources.Adapter_CannotFindConnection; }
        }

        public static string ExecuteStepQuery
        {
            get { return StringResources.Adapter_ExecuteStepQuery; }
        }

        public static string ExecuteStepQueryError
        {
            get { return StringResources.Adapter_ExecuteStepQueryError; }
        }

        public static string CannotLoadConfiguration
        {
            get { return StringResources.Adapter_CannotLoadConfiguration; }
        }

        public static string ExecuteSleepQuery
        {
            get { return StringResources.Adapter_ExecuteSleepQuery; }
        }

        public static string CannotInitializeCach
        {
            get { return StringResources.Adapter_CannotInitializeCach; }
        }

        /// <summary>
        /// TaskFinish and TaskFailed read Adapter_ members. They are independent of the
        /// Studio_Testing_ results TestExecutedSuccessfully, TestAbortedByUser and TestFailed
        /// further down.
        /// </summary>
        public static string TaskFinish
        {
            get { return StringResources.Adapter_TaskFinish; }
        }

        public static string TaskFailed
        {
            get { return StringResources.Adapter_TaskFailed; }
        }

        public static string ManualTaskStart
        {
            get { return StringResources.Adapter_ManualTaskStart; }
        }

        public static string AutomaticTaskStart
        {
            get { return StringResources.Adapter_AutomaticTaskStart; }
        }

        public static string BeginExecuteExecutionPlan
        {
            get { return StringResources.Adapter_BeginExecuteExecutionPlan; }
        }

        public static string EndExecuteExecutionPlan
        {
            get { return StringResources.Adapter_EndExecuteExecutionPlan; }
        }

        /// <summary>
        /// These two getters, like DeletingConfirmTemplate below, return the stored text unchanged.
        /// Resource calls no string.Format, so any placeholders in the text are left for the caller
        /// to fill.
        /// </summary>
        public static string EMailSingleRecordFormattingString
        {
            get { return StringResources.Adapter_EMailSingleRecordFormattingString; }
        }

        public static string EMailSingleMetricFormattingString
        {
            get { return StringResources.Adapter_EMailSingleMetricFormattingString; }
        }

        /// <summary>
        /// The Studio_Common_ block starts here. DocumentIsAbsentMessage and DocumentIsAbsent read
        /// two distinct members, so the longer message and the short one are translated separately.
        /// </summary>
        public static string DocumentIsAbsentMessage
        {
            get
            {
                return StringResources.Studio_Common_DocumentIsAbsentMessage;
            }
        }

        public static string DocumentIsAbsent
        {
            get
            {
                return StringResources.Studio_Common_DocumentIsAbsent;
            }
        }

        public static string NewDocument
        {
            get
            {
                return StringResources.Studio_Common_NewDocument;
            }
        }

        public static string DocumentName
        {
            get
            {
                return StringResources.Studio_Common_DocumentName;
            }
        }

        public static string CreateDerivedField
        {
            get
            {
                return StringResources.Studio_Common_CreateDerivedField;
            }
        }

        public static string FieldName
        {
            get
            {
                return StringResources.Studio_Common_FieldName;
            }
        }

        /// <summary>
        /// StudioMessageBoxTitle reads Studio_Common_MessageBoxTitle. The word Studio moves from
        /// the property name into the member path.
        /// </summary>
        public static string StudioMessageBoxTitle
        {
            get
            {
                return StringResources.Studio_Common_MessageBoxTitle;
            }
        }

        /// <summary>
        /// The word order differs between property and member.
        /// ConfirmDeleteSqlFunctionsInTransformation reads
        /// Studio_Common_Transformation_ConfirmDeleteSqlFunctions, and the next property mirrors
        /// this for ExprFunctions.
        /// </summary>
        public static string ConfirmDeleteSqlFunctionsInTransformation
        {
            get
            {
                return StringResources.Studio_Common_Transformation_ConfirmDeleteSqlFunctions;
            }
        }

        public static string ConfirmDeleteExprFunctionsInTransformation
        {
            get
            {
                return StringResources.Studio_Common_Transformation_ConfirmDeleteExprFunctions;
            }
        }

        public static string LicenseFileNotFound
        {
            get
            {
                return StringResources.Studio_Common_LicenseFileNotFound;
            }
        }

        public static string FailedToGetTrialLicense
        {
            get
            {
                return StringResources.Studio_Common_FailedToGetTrialLicense;
            }
        }

        public static string FailedToSendLicenseRequest
        {
            get
            {
                return StringResources.Studio_Common_FailedToSendLicenseRequest;
            }
        }

        public static string LicenseRequestSended
        {
            get
            {
                return StringResources.Studio_Common_LicenseRequestSended;
            }
        }

        /// <summary>
        /// DBNameMustBeNotEmpty and DBNameCantBeEmpty, further down, read two separate members, so
        /// the two messages can carry different texts even though their names say much the same.
        /// </summary>
        public static string DBNameMustBeNotEmpty
        {
            get
            {
                return StringResources.Studio_Common_DBNameMustBeNotEmpty;
            }
        }

        public static string DBNameMustBeUnique
        {
            get
            {
                return StringResources.Studio_Common_DBNameMustBeUnique;
            }
        }

        public static string DBNameCantUsePredefinedTable
        {
            get
            {
                return StringResources.Studio_Common_DBNameCantUsePredefinedTable;
            }
        }

        public static string DBNameCantUsePredefinedColumn
        {
            get
            {
                return StringResources.Studio_Common_DBNameCantUsePredefinedColumn;
            }
        }

        public static string DBNameCantBeEmpty
        {
            get
            {
                return StringResources.Studio_Common_DBNameCantBeEmpty;
            } 
        }

        public static string DeletingConfirmTemplate
        {
            get
            {
                return StringResources.Studio_Common_DeletingConfirmTemplate;
            }
        }

        /// <summary>
        /// The Studio_Events_ entries start here. ExecutionPlan is a member apart from the Adapter_
        /// texts BeginExecuteExecutionPlan and EndExecuteExecutionPlan above.
        /// </summary>
        public static string ExecutionPlan
        {
            get
            {
                return StringResources.Studio_Events_ExecutionPlan;
            }
        }

        public static string EventMapping
        {
            get
            {
                return StringResources.Studio_Events_EventMapping;
            }
        }

        public static string CustomQueryCouldBeInvalid
        {
            get
            {
                return StringResources.Studio_Events_CustomQueryCouldBeInvalid;
            }
        }

        public static string TableDoesNotContainsInDatabase
        {
            get
            {
                return StringResources.Studio_Events_TableDoesNotContainsInDatabase;
            }
        }

        /// <summary>
        /// The Studio_Company_ entries start here. OpenConnectionString, NewConnectionString and
        /// DeleteConnectionString are texts from StringResources and are unrelated to
        /// ConnectionStringIsNotCorrect, which reads a Studio_Connection_ member further down.
        /// </summary>
        public static string Accelerators
        {
            get { return StringResources.Studio_Company_Accelerators; }
        }

        public static string OpenConnectionString
        {
            get { return StringResources.Studio_Company_OpenConnectionString; }
        }

        public static string NewConnectionString
        {
            get { return StringResources.Studio_Company_NewConnectionString; }
        }

        public static string DeleteConnectionString
        {
            get { return StringResources.Studio_Company_DeleteConnectionString; }
        }

        /// <summary>
        /// The Studio_Testing_ block, the longest of the Studio groups, starts here. One-word
        /// property names such as Test, Step, Count, Time and Stop carry no hint of their group at
        /// a call site; the Studio_Testing_ member each returns is the way to trace them.
        /// </summary>
        public static string Test
        {
            get
            {
                return StringResources.Studio_Testing_Test;
            }
        }

        public static string Steps
        {
            get
            {
                return StringResources.Studio_Testing_Steps;
            }
        }

        public static string Step
        {
            get
            {
                return StringResources.Studio_Testing_Step;
            }
        }

        public static string Count
        {
            get
            {
                return StringResources.Studio_Testing_Count;
            }
        }

        public static string Time
        {
            get
            {
                return StringResources.Studio_Testing_Time;
            }
        }

        public static string Stop
        {
            get
            {
                return StringResources.Studio_Testing_Stop;
            }
        }

        public static string Export
        {
            get
            {
                return StringResources.Studio_Testing_Export;
            }
        }

        public static string AdvancedTest
        {
            get
            {
                return StringResources.Studio_Testing_AdvancedTest;
            }
        }

        public static string TestExecutionResultSaved
        {
            get
            {
                return StringResources.Studio_Testing_TestExecutionResultSaved;
            }
        }

        /// <summary>
        /// ErrorWhileSavingResult reads Studio_Testing_ErrorWhileSavingResult. It is independent of
        /// Common_Saving, which the Saving property returns.
        /// </summary>
        public static string ErrorWhileSavingResult
        {
            get
            {
                return StringResources.Studio_Testing_ErrorWhileSavingResult;
            }
        }

        public static string ConnectToDatabase
        {
            get
            {
                return StringResources.Studio_Testing_ConnectToDatabase;
            }
        }

        /// <summary>
        /// ExecuteMainQuery and ExecuteChildQuery read Studio_Testing_ members. They are separate
        /// from the Adapter_ texts ExecuteStepQuery and ExecuteSleepQuery above.
        /// </summary>
        public static string ExecuteMainQuery
        {
            get
            {
                return StringResources.Studio_Testing_ExecuteMainQuery;
            }
        }

        public static string ExecuteChildQuery
        {
            get
            {
                return StringResources.Studio_Testing_ExecuteChildQuery;
            }
        }

        public static string ConstructEvent
        {
            get
            {
                return StringResources.Studio_Testing_ConstructEvent;
            }
        }

        public static string GenerateMapper
        {
            get
            {
                return StringResources.Studio_Testing_GenerateMapper;
            }
        }

        public static string RowTransformation
        {
            get
            {
                return StringResources.Studio_Testing_RowTransformation;
            }
        }

        public static string CantInitializeTest
        {
            get
            {
                return StringResources.Studio_Testing_CantInitializeTest;
            }
        }

        public static string TestExecutedSuccessfully
        {
            get
            {
                return StringResources.Studio_Testing_TestExecutedSuccessfully;
            }
        }

        public static string TestAbortedByUser
        {
            get
            {
                return StringResources.Studio_Testing_TestAbortedByUser;
            }
        }

        public static string TestFailed
        {
            get
            {
                return StringResources.Studio_Testing_TestFailed;
            }
        }

        public static string ExecutionTime
        {
            get
            {
                return StringResources.Studio_Testing_ExecutionTime;
            }
        }

        public static string TransformTo
        {
            get
            {
                return StringResources.Studio_Testing_TransformTo;
            }
        }

        public static string ReceivingRealEvents
        {
            get
            {
                return StringResources.Studio_Testing_ReceivingRealEvents;
            }
        }

        public static string TransformingRealEventToIdeal
        {
            get
            {
                return StringResources.Studio_Testing_TransformingRealEventToIdeal;
            }
        }

        public static string CompilingEventMapping
        {
            get
            {
                return StringResources.Studio_Testing_CompilingEventMapping;
            }
        }

        public static string GeneratingKPIFormula
        {
            get
            {
                return StringResources.Studio_Testing_GeneratingKPIFormula;
            }
        }

        public static string CalculatingKPI
        {
            get
            {
                return StringResources.Studio_Testing_CalculatingKPI;
            }
        }

        /// <summary>
        /// The Studio_Process_ entries start here, and the names differ:
        /// ProcessPropertyNameMustBeUnique reads Studio_Process_PropertyNameMustBeUnique, where the
        /// member path already holds Process.
        /// </summary>
        public static string ProcessPropertyNameMustBeUnique
        {
            get
            {
                return StringResources.Studio_Process_PropertyNameMustBeUnique;
            }
        }

        /// <summary>
        /// NewProcessPropertyDialogTitle reads Studio_Process_NewProcessPropertyTitle; the word
        /// Dialog appears only in the property name.
        /// </summary>
        public static string NewProcessPropertyDialogTitle
        {
            get
            {
                return StringResources.Studio_Process_NewProcessPropertyTitle;
            }
        }

        public static string NewProcessPropertyNameMessage
        {
            get
            {
                return StringResources.Studio_Process_NewProcessPropertyNameMessage;
            }
        }

        public static string NewProcessPropertyType
        {
            get
            {
                return StringResources.Studio_Process_NewProcessPropertyType;
            }
        }

        /// <summary>
        /// ProcessPropertyMappingEventTree reads Studio_Process_ProcessPropertyMappingEventsTree,
        /// so the member has Events where the property has Event.
        /// </summary>
        public static string ProcessPropertyMappingEventTree
        {
            get
            {
                return StringResources.Studio_Process_ProcessPropertyMappingEventsTree;
            }
        }

        public static string ProcessPropertyMappingPropertiesTree
        {
            get
            {
                return StringResources.Studio_Process_ProcessPropertyMappingPropertiesTree;
            }
        }

        /// <summary>
        /// StateDefinitionStateEventLabel reads Studio_Process_StateDefinitionStateEvent; the word
        /// Label appears only in the property name.
        /// </summary>
        public static string StateDefinitionStateEventLabel
        {
            get
            {
                return StringResources.Studio_Process_StateDefinitionStateEvent;
            }
        }

        public static string StateDefinitionTitle
        {
            get
            {
                return StringResources.Studio_Process_StateDefinitionTitle;
            }
        }


        /// <summary>
        /// DisableKpiSettingsTitle and DeployHasNotBeenPerformed read Studio_Deploy_ members.
        /// ClusterAnalysisNoDeploy, next, reads a member of a different group.
        /// </summary>
        public static string DisableKpiSettingsTitle
        {
            get
            {
                return StringResources.Studio_Deploy_DisableKpiSettingsTitle;
            }
        }

        public static string DeployHasNotBeenPerformed
        {
            get
            {
                return StringResources.Studio_Deploy_DeployHasNotBeenPerformed;
            }
        }

        /// <summary>
        /// The names differ: ClusterAnalysisNoDeploy reads Studio_ClusterAnalysys_NoDeploy, so a
        /// search must use the member's spelling to find the resource entry.
        /// </summary>
        public static string ClusterAnalysisNoDeploy
        {
            get
            {
                return StringResources.Studio_ClusterAnalysys_NoDeploy;
            }
        }

        public static string ConfirmToChangeCommonScopes
        {
            get
            {
                return StringResources.Studio_KPI_ConfirmToChangeCommonScopes;
            }
        }

        /// <summary>
        /// ConnectionStringIsNotCorrect reads a Studio_Connection_ member even though it sits
        /// between Studio_KPI_ entries. Grouping here follows the order of the properties, not the
        /// member prefix.
        /// </summary>
        public static string ConnectionStringIsNotCorrect
        {
            get
            {
                return StringResources.Studio_Connection_ConnectionStringIsNotCorrect;
            }
        }

        /// <summary>
        /// KpiSavingErrorsTitle reads Studio_KPI_SavingErrorsTitle, and
        /// KpiExpressionValidationFailed below likewise reads
        /// Studio_KPI_ExpressionValidationFailed. The Kpi part sits in the property name but in the
        /// member path.
        /// </summary>
        public static string KpiSavingErrorsTitle
        {
            get
            {
                return StringResources.Studio_KPI_SavingErrorsTitle;
            }
        }

        public static string UnfilledKpiSettingsInBasedKpi
        {
            get
            {
                return StringResources.Studio_KPI_UnfilledKpiSettingsInBasedKpi;
            }
        }

        public static string KpiExpressionValidationFailed
        {
            get
            {
                return StringResources.Studio_KPI_ExpressionValidationFailed;
            }
        }

        public static string DefineKpiBeforeTestingMessage
        {
            get
            {
                return StringResources.Studio_KPI_DefineKpiBeforeTestingMessage;
            }
        }

        /// <summary>
        /// From here the Web_Viewer_ properties mostly repeat their member names exactly. The
        /// exceptions are the marker dialog entries, the StackedAres pair and SortEvents, each
        /// noted at its place.
        /// </summary>
        public static string Web_Viewer_ComponentMenu
        {
            get
            {
                return StringResources.Web_Viewer_ComponentMenu;
            }
        }

        public static string Web_Viewer_NoView
        {
            get
            {
                return StringResources.Web_Viewer_NoView;
            }
        }

        public static string Web_Viewer_CouldNotFindView
        {
            get
            {
                return StringResources.Web_Viewer_CouldNotFindView;
            }
        }

        /// <summary>
        /// The context menu commands end in Command, yet ShowPivotTable, Statistics and the
        /// Show...Line and Show... statistics entries that follow read members without that suffix.
        /// The suffix therefore does not mark every menu text.
        /// </summary>
        public static string Web_Viewer_AnimateCommand
        {
            get
            {
                return StringResources.Web_Viewer_AnimateCommand;
            }
        }

        public static string Web_Viewer_CreateMarkerCommand
        {
            get
            {
                return StringResources.Web_Viewer_CreateMarkerCommand;
            }
        }

        public static string Web_Viewer_HideDataCommand
        {
            get
            {
                return StringResources.Web_Viewer_HideDataCommand;
            }
        }

        public static string Web_Viewer_HideSeriesCommand
        {
            get
            {
                return StringResources.Web_Viewer_HideSeriesCommand;
            }
        }

        public static string Web_Viewer_HideDataPointCommand
        {
            get
            {
                return StringResources.Web_Viewer_HideDataPointCommand;
            }
        }

        public static string Web_Viewer_ShowDataLabelsCommand
        {
            get
            {
                return StringResources.Web_Viewer_ShowDataLabelsCommand;
            }
        }

        public static string Web_Viewer_ShowMarkersCommand
        {
            get
            {
                return StringResources.Web_Viewer_ShowMarkersCommand;
            }
        }

        public static string Web_Viewer_ShowUndefinedBreakdownCommand
        {
            get
            {
                return StringResources.Web_Viewer_ShowUndefinedBreakdownCommand;
            }
        }

        public static string Web_Viewer_ShowPivotTable
        {
            get
            {
                return StringResources.Web_Viewer_ShowPivotTable;
            }
        }

        public static string Web_Viewer_Statistics
        {
            get
            {
                return StringResources.Web_Viewer_Statistics;
            }
        }

        public static string Web_Viewer_ShowMeanLine
        {
            get
            {
                return StringResources.Web_Viewer_ShowMeanLine;
            }
        }

        public static string Web_Viewer_ShowMedianLine
        {
            get
            {
                return StringResources.Web_Viewer_ShowMedianLine;
            }
        }

        public static string Web_Viewer_ShowStandardDeviations
        {
            get
            {
                return StringResources.Web_Viewer_ShowStandardDeviations;
            }
        }

        public static string Web_Viewer_ShowFStatistic
        {
            get
            {
                return StringResources.Web_Viewer_ShowFStatistic;
            }
        }

        public static string Web_Viewer_ShowCounts
        {
            get
            {
                return StringResources.Web_Viewer_ShowCounts;
            }
        }

        public static string Web_Viewer_ShowColoredCells
        {
            get
            {
                return StringResources.Web_Viewer_ShowColoredCells;
            }
        }

        public static string Web_Viewer_ShowClusterAnalysis
        {
            get
            {
                return StringResources.Web_Viewer_ShowClusterAnalysis;
            }
        }

        public static string Web_Viewer_ResetCommand
        {
            get
            {
                return StringResources.Web_Viewer_ResetCommand;
            }
        }

        public static string Web_Viewer_ClearCacheCommand
        {
            get
            {
                return StringResources.Web_Viewer_ClearCacheCommand;
            }
        }

        public static string Web_Viewer_ZoomCommand
        {
            get
            {
                return StringResources.Web_Viewer_ZoomCommand;
            }
        }

        public static string Web_Viewer_ComponentTypeCommand
        {
            get
            {
                return StringResources.Web_Viewer_ComponentTypeCommand;
            }
        }

        public static string Web_Viewer_CopyComponentDataCommand
        {
            get
            {
                return StringResources.Web_Viewer_CopyComponentDataCommand;
            }
        }

        public static string Web_Viewer_ExportToImageCommand
        {
            get
            {
                return StringResources.Web_Viewer_ExportToImageCommand;
            }
        }

        public static string Web_Viewer_TearOffCommand
        {
            get
            {
                return StringResources.Web_Viewer_TearOffCommand;
            }
        }

        public static string Web_Viewer_InfoCommand
        {
            get
            {
                return StringResources.Web_Viewer_InfoCommand;
            }
        }

        public static string Web_Viewer_CopyComponentType_SelectedRow
        {
            get
            {
                return StringResources.Web_Viewer_CopyComponentType_SelectedRow;
            }
        }

        public static string Web_Viewer_CopyComponentType_SelectedCell
        {
            get
            {
                return StringResources.Web_Viewer_CopyComponentType_SelectedCell;
            }
        }

        public static string Web_Viewer_ValidateComponentsCommand
        {
            get
            {
                return StringResources.Web_Viewer_ValidateComponentsCommand;
            }
        }

        /// <summary>
        /// The DimensionTitle_ entries are captions apart from the ComponentType_ entries further
        /// down. Each has its own member, including the variants with 100 at the end, which are
        /// separate from the ones without it.
        /// </summary>
        public static string Web_Viewer_DimensionTitle_Xaxis
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Xaxis;
            }
        }

        public static string Web_Viewer_DimensionTitle_Yaxis
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Yaxis;
            }
        }

        public static string Web_Viewer_DimensionTitle_Lines
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Lines;
            }
        }

        public static string Web_Viewer_DimensionTitle_Bars
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Bars;
            }
        }

        public static string Web_Viewer_DimensionTitle_Items
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Items;
            }
        }

        public static string Web_Viewer_DimensionTitle_Groups
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Groups;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedBars
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedBars;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedBars100
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedBars100;
            }
        }

        public static string Web_Viewer_DimensionTitle_Areas
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Areas;
            }
        }

        public static string Web_Viewer_DimensionTitle_Splines
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Splines;
            }
        }

        public static string Web_Viewer_DimensionTitle_SplineAreas
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_SplineAreas;
            }
        }

        /// <summary>
        /// Property and member names differ for this pair. Web_Viewer_DimensionTitle_StackedAres
        /// reads Web_Viewer_DimensionTitle_StackedAreas, and the 100 variant below reads
        /// StackedAreas100.
        /// </summary>
        public static string Web_Viewer_DimensionTitle_StackedAres
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedAreas;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedAres100
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedAreas100;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedLines
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedLines;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedSplines
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedSplines;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedSplineAreas
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedSplineAreas;
            }
        }

        public static string Web_Viewer_DimensionTitle_StackedSplineArea100
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_StackedSplineArea100;
            }
        }

        public static string Web_Viewer_DimensionTitle_HorizontalBars
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_HorizontalBars;
            }
        }

        public static string Web_Viewer_DimensionTitle_HorizontalStackedBars
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_HorizontalStackedBars;
            }
        }

        public static string Web_Viewer_DimensionTitle_HorizontalStackedBars100
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_HorizontalStackedBars100;
            }
        }

        public static string Web_Viewer_DimensionTitle_Dials
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Dials;
            }
        }

        public static string Web_Viewer_DimensionTitle_Bubbles
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Bubbles;
            }
        }

        public static string Web_Viewer_DimensionTitle_Records
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Records;
            }
        }

        public static string Web_Viewer_DimensionTitle_None
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_None;
            }
        }

        public static string Web_Viewer_DimensionTitle_Breakdown
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Breakdown;
            }
        }

        public static string Web_Viewer_DimensionTitle_Pins
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Pins;
            }
        }

        public static string Web_Viewer_DimensionTitle_GeoCode
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_GeoCode;
            }
        }

        /// <summary>
        /// Web_Viewer_PivotHeader_All sits among the DimensionTitle_ entries but is its own member.
        /// It is separate from the other All texts: DrillDownDialog_All, Driver_AdvancedList_All,
        /// MarkerFilter_MarkerTypes_All and MarkerFilter_Visibility_All.
        /// </summary>
        public static string Web_Viewer_PivotHeader_All
        {
            get
            {
                return StringResources.Web_Viewer_PivotHeader_All;
            }
        }

        public static string Web_Viewer_DimensionTitle_Columns
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Columns;
            }
        }

        public static string Web_Viewer_DimensionTitle_Rows
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_Rows;
            }
        }

        /// <summary>
        /// The DimensionTitle_SparkLine caption and Web_Viewer_ComponentType_SparkLine, further
        /// down, read different members, so a spark line's axis caption and its type name can
        /// differ.
        /// </summary>
        public static string Web_Viewer_DimensionTitle_SparkLine
        {
            get
            {
                return StringResources.Web_Viewer_DimensionTitle_SparkLine;
            }
        }

        /// <summary>
        /// The ComponentType_ block starts here. Its names pair only loosely with the
        /// DimensionTitle_ captions, for example ComponentType_Bar against DimensionTitle_Bars, and
        /// each reads its own member.
        /// </summary>
        public static string Web_Viewer_ComponentType_Chart
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Chart;
            }
        }

        /// <summary>
        /// ComponentType_ScatterChart and ComponentType_Scatter, further down, are two separate
        /// entries with separate members.
        /// </summary>
        public static string Web_Viewer_ComponentType_ScatterChart
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_ScatterChart;
            }
        }

        public static string Web_Viewer_ComponentType_Line
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Line;
            }
        }

        public static string Web_Viewer_ComponentType_Bar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Bar;
            }
        }

        public static string Web_Viewer_ComponentType_RangeBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_RangeBar;
            }
        }

        public static string Web_Viewer_ComponentType_Area
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Area;
            }
        }

        public static string Web_Viewer_ComponentType_GroupBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_GroupBar;
            }
        }

        public static string Web_Viewer_ComponentType_Spline
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Spline;
            }
        }

        public static string Web_Viewer_ComponentType_SplineArea
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_SplineArea;
            }
        }

        public static string Web_Viewer_ComponentType_StackedArea
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedArea;
            }
        }

        public static string Web_Viewer_ComponentType_StackedArea100
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedArea100;
            }
        }

        public static string Web_Viewer_ComponentType_StackedBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedBar;
            }
        }

        public static string Web_Viewer_ComponentType_StackedBar100
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedBar100;
            }
        }

        public static string Web_Viewer_ComponentType_StackedLine
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedLine;
            }
        }

        public static string Web_Viewer_ComponentType_StackedSpline
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedSpline;
            }
        }

        public static string Web_Viewer_ComponentType_StackedSplineArea
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedSplineArea;
            }
        }

        public static string Web_Viewer_ComponentType_StackedSplineArea100
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_StackedSplineArea100;
            }
        }

        public static string Web_Viewer_ComponentType_Range
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Range;
            }
        }

        public static string Web_Viewer_ComponentType_SplineRange
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_SplineRange;
            }
        }

        public static string Web_Viewer_ComponentType_CandleStick
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_CandleStick;
            }
        }

        public static string Web_Viewer_ComponentType_ChartWithRange
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_ChartWithRange;
            }
        }

        public static string Web_Viewer_ComponentType_Stick
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Stick;
            }
        }

        public static string Web_Viewer_ComponentType_HorizontalBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_HorizontalBar;
            }
        }

        public static string Web_Viewer_ComponentType_HorizontalRangeBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_HorizontalRangeBar;
            }
        }

        public static string Web_Viewer_ComponentType_HorizontalGroupBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_HorizontalGroupBar;
            }
        }

        public static string Web_Viewer_ComponentType_HorizontalStackedBar
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_HorizontalStackedBar;
            }
        }

        public static string Web_Viewer_ComponentType_HorizontalStackedBar100
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_HorizontalStackedBar100;
            }
        }

        public static string Web_Viewer_ComponentType_Pareto
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Pareto;
            }
        }

        public static string Web_Viewer_ComponentType_Doughnut
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Doughnut;
            }
        }

        public static string Web_Viewer_ComponentType_Pie
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Pie;
            }
        }

        public static string Web_Viewer_ComponentType_TrafficLight
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_TrafficLight;
            }
        }

        public static string Web_Viewer_ComponentType_Bubble
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Bubble;
            }
        }

        public static string Web_Viewer_ComponentType_Scatter
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Scatter;
            }
        }

        public static string Web_Viewer_ComponentType_MetricGrid
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_MetricGrid;
            }
        }

        public static string Web_Viewer_ComponentType_RecordGrid
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_RecordGrid;
            }
        }

        public static string Web_Viewer_ComponentType_DialGauge
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_DialGauge;
            }
        }

        public static string Web_Viewer_ComponentType_LinearGauge
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_LinearGauge;
            }
        }

        public static string Web_Viewer_ComponentType_MapPin
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_MapPin;
            }
        }

        public static string Web_Viewer_ComponentType_MapBubble
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_MapBubble;
            }
        }

        public static string Web_Viewer_ComponentType_MapGradientBubble
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_MapGradientBubble;
            }
        }

        public static string Web_Viewer_ComponentType_TreeMap
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_TreeMap;
            }
        }

        public static string Web_Viewer_ComponentType_RecordTime
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_RecordTime;
            }
        }

        public static string Web_Viewer_ComponentType_CombineChart
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_CombineChart;
            }
        }

        /// <summary>
        /// ComponentType_SearchPanel names the component type. The texts used inside that panel
        /// come from the Web_Viewer_SearchPanel_ members further down.
        /// </summary>
        public static string Web_Viewer_ComponentType_SearchPanel
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_SearchPanel;
            }
        }

        public static string Web_Viewer_ComponentType_RecordForm
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_RecordForm;
            }
        }

        public static string Web_Viewer_ComponentType_View
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_View;
            }
        }

        public static string Web_Viewer_ComponentType_Folder
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Folder;
            }
        }

        public static string Web_Viewer_ComponentType_Label
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Label;
            }
        }

        public static string Web_Viewer_ComponentType_Image
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Image;
            }
        }

        public static string Web_Viewer_ComponentType_Button
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Button;
            }
        }

        public static string Web_Viewer_ComponentType_ViewHolder
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_ViewHolder;
            }
        }

        public static string Web_Viewer_ComponentType_Menu
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Menu;
            }
        }

        /// <summary>
        /// The Driver, TimeDriver and EntityDriver type names are separate from the
        /// Web_Viewer_Driver_ filter and drop-down texts further down.
        /// </summary>
        public static string Web_Viewer_ComponentType_Driver
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Driver;
            }
        }

        public static string Web_Viewer_ComponentType_TimeDriver
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_TimeDriver;
            }
        }

        public static string Web_Viewer_ComponentType_GlobalFilters
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_GlobalFilters;
            }
        }

        public static string Web_Viewer_ComponentType_LanguageSelection
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_LanguageSelection;
            }
        }

        public static string Web_Viewer_ComponentType_TimeWindow
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_TimeWindow;
            }
        }

        public static string Web_Viewer_ComponentType_EntityDriver
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_EntityDriver;
            }
        }

        public static string Web_Viewer_ComponentType_AlertsGrid
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_AlertsGrid;
            }
        }

        public static string Web_Viewer_ComponentType_AlertMessagesGrid
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_AlertMessagesGrid;
            }
        }

        public static string Web_Viewer_ComponentType_Reports
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Reports;
            }
        }

        public static string Web_Viewer_ComponentType_Regression
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_Regression;
            }
        }

        public static string Web_Viewer_ComponentType_MarkerGrid
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_MarkerGrid;
            }
        }

        public static string Web_Viewer_ComponentType_SparkLine
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_SparkLine;
            }
        }

        public static string Web_Viewer_ComponentType_LogViewer
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_LogViewer;
            }
        }

        public static string Web_Viewer_ComponentType_ReportSelfSubscription
        {
            get
            {
                return StringResources.Web_Viewer_ComponentType_ReportSelfSubscription;
            }
        }

        /// <summary>
        /// The word None has three separate entries: DimensionSort_SortOrder_None,
        /// DimensionSort_SortDirection_None and DimensionTitle_None above. Each reads its own
        /// member.
        /// </summary>
        public static string Web_Viewer_DimensionSort_Sort
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_Sort;
            }
        }

        public static string Web_Viewer_DimensionSort_SortBy
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortBy;
            }
        }

        public static string Web_Viewer_DimensionSort_SortOrder
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortOrder;
            }
        }

        public static string Web_Viewer_DimensionSort_SortOrder_ByDimensionName
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortOrder_ByDimensionName;
            }
        }

        public static string Web_Viewer_DimensionSort_SortOrder_ByDimensionId
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortOrder_ByDimensionId;
            }
        }

        public static string Web_Viewer_DimensionSort_SortOrder_BySeriesId
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortOrder_BySeriesId;
            }
        }

        public static string Web_Viewer_DimensionSort_SortOrder_None
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortOrder_None;
            }
        }

        public static string Web_Viewer_DimensionSort_SortDirection_Ascending
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortDirection_Ascending;
            }
        }

        public static string Web_Viewer_DimensionSort_SortDirection_Descending
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortDirection_Descending;
            }
        }

        public static string Web_Viewer_DimensionSort_SortDirection_None
        {
            get
            {
                return StringResources.Web_Viewer_DimensionSort_SortDirection_None;
            }
        }

        public static string Web_Viewer_DrillDownFilter_UseFilterFor
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownFilter_UseFilterFor;
            }
        }

        public static string Web_Viewer_DrillDownFilter_Top
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownFilter_Top;
            }
        }

        public static string Web_Viewer_DrillDownFilter_Bottom
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownFilter_Bottom;
            }
        }

        public static string Web_Viewer_DrillDownFilter_BySeries
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownFilter_BySeries;
            }
        }

        /// <summary>
        /// The DrillDownDialog_ entries include Series and Time, which are separate from
        /// InformationDialog_Series and the other Time texts, and Reset and All, covered with their
        /// counterparts above.
        /// </summary>
        public static string Web_Viewer_DrillDownDialog_Basic
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Basic;
            }
        }

        public static string Web_Viewer_DrillDownDialog_Advanced
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Advanced;
            }
        }

        public static string Web_Viewer_DrillDownDialog_BreakDownBy
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_BreakDownBy;
            }
        }

        public static string Web_Viewer_DrillDownDialog_LimitTo
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_LimitTo;
            }
        }

        public static string Web_Viewer_DrillDownDialog_Selected
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Selected;
            }
        }

        public static string Web_Viewer_DrillDownDialog_All
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_All;
            }
        }

        public static string Web_Viewer_DrillDownDialog_Series
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Series;
            }
        }

        public static string Web_Viewer_DrillDownDialog_Time
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Time;
            }
        }

        public static string Web_Viewer_DrillDownDialog_Reset
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_Reset;
            }
        }

        public static string Web_Viewer_DrillDownDialog_DisplayAs
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_DisplayAs;
            }
        }

        public static string Web_Viewer_DrillDownDialog_DisplayOptions
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_DisplayOptions;
            }
        }

        public static string Web_Viewer_DrillDownDialog_FilterOptions
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_FilterOptions;
            }
        }

        public static string Web_Viewer_DrillDownDialog_DialogHeader
        {
            get
            {
                return StringResources.Web_Viewer_DrillDownDialog_DialogHeader;
            }
        }

        /// <summary>
        /// Web_Viewer_Dialog_Details is separate from Web_Viewer_MarkerDialog_Details and
        /// Web_Viewer_AlertMessageView_Details. Web_Viewer_Dialog_Groups is separate from
        /// Web_Viewer_DimensionTitle_Groups.
        /// </summary>
        public static string Web_Viewer_Dialog_Ok
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Ok;
            }
        }

        public static string Web_Viewer_Dialog_Cancel
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Cancel;
            }
        }

        public static string Web_Viewer_Dialog_Details
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Details;
            }
        }

        public static string Web_Viewer_Dialog_Groups
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Groups;
            }
        }

        public static string Web_Viewer_Dialog_Remove
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Remove;
            }
        }

        public static string Web_Viewer_Dialog_Next
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Next;
            }
        }

        public static string Web_Viewer_Dialog_Prev
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Prev;
            }
        }

        public static string Web_Viewer_Dialog_ConfimDataLoad
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_ConfimDataLoad;
            }
        }

        public static string Web_Viewer_Dialog_UnhandledException
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_UnhandledException;
            }
        }

        public static string Web_Viewer_Dialog_Reason
        {
            get
            {
                return StringResources.Web_Viewer_Dialog_Reason;
            }
        }

        /// <summary>
        /// From here the property names leave out the MarkerDialog_ part that the members have.
        /// Web_Viewer_MarkerType reads Web_Viewer_MarkerDialog_MarkerType, and the same holds
        /// through Web_Viewer_MarkerType_Issue.
        /// </summary>
        public static string Web_Viewer_MarkerType
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerType;
            }
        }

        public static string Web_Viewer_MarkerType_Alert
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerType_Alert;
            }
        }

        public static string Web_Viewer_MarkerType_Info
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerType_Info;
            }
        }

        public static string Web_Viewer_MarkerType_Issue
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerType_Issue;
            }
        }

        /// <summary>
        /// The Visibility properties also leave out MarkerDialog_: Web_Viewer_Visibility reads
        /// Web_Viewer_MarkerDialog_Visibility, and likewise for Personal, Roles and Public.
        /// </summary>
        public static string Web_Viewer_Visibility
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Visibility;
            }
        }

        public static string Web_Viewer_Visibility_Personal
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Visibility_Personal;
            }
        }

        public static string Web_Viewer_Visibility_Roles
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Visibility_Roles;
            }
        }

        public static string Web_Viewer_Visibility_Public
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Visibility_Public;
            }
        }

        /// <summary>
        /// The MarkerImportance properties read Web_Viewer_MarkerDialog_MarkerImportance and its
        /// Low, Medium and High members, again without MarkerDialog_ in the property name.
        /// </summary>
        public static string Web_Viewer_MarkerImportance
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerImportance;
            }
        }

        public static string Web_Viewer_MarkerImportance_Low
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerImportance_Low;
            }
        }

        public static string Web_Viewer_MarkerImportance_Medium
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerImportance_Medium;
            }
        }

        public static string Web_Viewer_MarkerImportance_High
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_MarkerImportance_High;
            }
        }

        /// <summary>
        /// From this entry on, the marker dialog properties again carry MarkerDialog_ in their
        /// names, matching their members exactly.
        /// </summary>
        public static string Web_Viewer_MarkerDialog_Header
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Header;
            }
        }

        public static string Web_Viewer_MarkerDialog_Details
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Details;
            }
        }

        public static string Web_Viewer_MarkerDialog_Details_Text
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Details_Text;
            }
        }

        public static string Web_Viewer_MarkerDialog_Details_URL
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Details_URL;
            }
        }

        public static string Web_Viewer_MarkerDialog_Details_Bookmark
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Details_Bookmark;
            }
        }

        public static string Web_Viewer_MarkerDialog_Details_Create
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Details_Create;
            }
        }

        /// <summary>
        /// Web_Viewer_MarkerDialog_Scope is one of several Scope texts, alongside Common_Scope,
        /// Common_Scope_Simple and Web_Viewer_MarkerGrid_Scope, and each reads its own member.
        /// </summary>
        public static string Web_Viewer_MarkerDialog_Scope
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Scope;
            }
        }

        public static string Web_Viewer_MarkerDialog_Scope_Metric
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Scope_Metric;
            }
        }

        public static string Web_Viewer_MarkerDialog_Scope_Time
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Scope_Time;
            }
        }

        public static string Web_Viewer_MarkerDialog_Scope_Dimensions
        {
            get
            {
                return StringResources.Web_Viewer_MarkerDialog_Scope_Dimensions;
            }
        }

        /// <summary>
        /// The information dialog has both InformationDialog_Dimension and
        /// InformationDialog_Dimension2, two separate members, neither of them linked to
        /// Common_Dimension.
        /// </summary>
        public static string Web_Viewer_InformationDialog
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog;
            }
        }

        public static string Web_Viewer_InformationDialog_Type
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Type;
            }
        }

        public static string Web_Viewer_InformationDialog_Series
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Series;
            }
        }

        public static string Web_Viewer_InformationDialog_Metric
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Metric;
            }
        }

        public static string Web_Viewer_InformationDialog_Conditions
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Conditions;
            }
        }

        public static string Web_Viewer_InformationDialog_TT
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_TT;
            }
        }

        public static string Web_Viewer_InformationDialog_Record
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Record;
            }
        }

        public static string Web_Viewer_InformationDialog_DataSeries
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_DataSeries;
            }
        }

        public static string Web_Viewer_InformationDialog_Display
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Display;
            }
        }

        public static string Web_Viewer_InformationDialog_TimeInterval
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_TimeInterval;
            }
        }

        public static string Web_Viewer_InformationDialog_Group
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Group;
            }
        }

        public static string Web_Viewer_InformationDialog_Dimension
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Dimension;
            }
        }

        public static string Web_Viewer_InformationDialog_Dimension2
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Dimension2;
            }
        }

        public static string Web_Viewer_InformationDialog_Filters
        {
            get
            {
                return StringResources.Web_Viewer_InformationDialog_Filters;
            }
        }

        /// <summary>
        /// The AnnimationDialog_TimeInterval text is separate from InformationDialog_TimeInterval
        /// and Regression_TimeInterval, and AnnimationDialog_Seconds is separate from
        /// Common_TimeType_Seconds.
        /// </summary>
        public static string Web_Viewer_AnnimationDialog
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog;
            }
        }

        public static string Web_Viewer_AnnimationDialog_PlayOptions
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_PlayOptions;
            }
        }

        public static string Web_Viewer_AnnimationDialog_TimeInterval
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_TimeInterval;
            }
        }

        public static string Web_Viewer_AnnimationDialog_Frequency
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_Frequency;
            }
        }

        public static string Web_Viewer_AnnimationDialog_PlayTime
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_PlayTime;
            }
        }

        public static string Web_Viewer_AnnimationDialog_Seconds
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_Seconds;
            }
        }

        public static string Web_Viewer_AnnimationDialog_CurrentPosition
        {
            get
            {
                return StringResources.Web_Viewer_AnnimationDialog_CurrentPosition;
            }
        }

        /// <summary>
        /// The ETimeInterval_ entries, Default through Years10, read members of identical names.
        /// They do not share entries with the Common_TimeType_ texts, so rewording one series
        /// leaves the other unchanged.
        /// </summary>
        public static string Web_Viewer_ETimeInterval_Default
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Default;
            }
        }

        public static string Web_Viewer_ETimeInterval_Second1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Second1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Second30
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Second30;
            }
        }

        public static string Web_Viewer_ETimeInterval_Minute1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Minute1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Minute5
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Minute5;
            }
        }

        public static string Web_Viewer_ETimeInterval_Minute15
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Minute15;
            }
        }

        public static string Web_Viewer_ETimeInterval_Minute30
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Minute30;
            }
        }

        public static string Web_Viewer_ETimeInterval_Hour1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Hour1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Hour3
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Hour3;
            }
        }

        public static string Web_Viewer_ETimeInterval_Hour6
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Hour6;
            }
        }

        public static string Web_Viewer_ETimeInterval_Hour12
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Hour12;
            }
        }

        public static string Web_Viewer_ETimeInterval_Day1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Day1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Week1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Week1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Month1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Month1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Quarter1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Quarter1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Year1
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Year1;
            }
        }

        public static string Web_Viewer_ETimeInterval_Years3
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Years3;
            }
        }

        public static string Web_Viewer_ETimeInterval_Years5
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Years5;
            }
        }

        public static string Web_Viewer_ETimeInterval_Years10
        {
            get
            {
                return StringResources.Web_Viewer_ETimeInterval_Years10;
            }
        }

        /// <summary>
        /// The EFilterType_ texts are separate from the driver's advanced filter texts further
        /// down. Includes stands apart from Driver_AdvancedFilter_Includes, Starts from StartsFrom,
        /// and Ends from EndsWith.
        /// </summary>
        public static string Web_Viewer_EFilterType_Unknown
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Unknown;
            }
        }

        public static string Web_Viewer_EFilterType_Equal
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Equal;
            }
        }

        public static string Web_Viewer_EFilterType_NotEqual
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_NotEqual;
            }
        }

        public static string Web_Viewer_EFilterType_Between
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Between;
            }
        }

        public static string Web_Viewer_EFilterType_Less
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Less;
            }
        }

        public static string Web_Viewer_EFilterType_LessOrEqual
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_LessOrEqual;
            }
        }

        public static string Web_Viewer_EFilterType_Greater
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Greater;
            }
        }

        public static string Web_Viewer_EFilterType_GreaterOrEqual
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_GreaterOrEqual;
            }
        }

        public static string Web_Viewer_EFilterType_Starts
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Starts;
            }
        }

        public static string Web_Viewer_EFilterType_Ends
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Ends;
            }
        }

        public static string Web_Viewer_EFilterType_Includes
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Includes;
            }
        }

        public static string Web_Viewer_EFilterType_EqualsIgnoreCase
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_EqualsIgnoreCase;
            }
        }

        public static string Web_Viewer_EFilterType_Like
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Like;
            }
        }

        public static string Web_Viewer_EFilterType_And
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_And;
            }
        }

        public static string Web_Viewer_EFilterType_Or
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_Or;
            }
        }

        public static string Web_Viewer_EFilterType_IsNotNull
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_IsNotNull;
            }
        }

        public static string Web_Viewer_EFilterType_IsNull
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_IsNull;
            }
        }

        public static string Web_Viewer_EFilterType_WhereIn
        {
            get
            {
                return StringResources.Web_Viewer_EFilterType_WhereIn;
            }
        }

        public static string Web_Viewer_Grid_ExportToExcel
        {
            get
            {
                return StringResources.Web_Viewer_Grid_ExportToExcel;
            }
        }

        public static string Web_Viewer_Grid_Wrap
        {
            get
            {
                return StringResources.Web_Viewer_Grid_Wrap;
            }
        }

        public static string Web_Viewer_Grid_NoWrap
        {
            get
            {
                return StringResources.Web_Viewer_Grid_NoWrap;
            }
        }

        public static string Web_Viewer_Grid_Filter
        {
            get
            {
                return StringResources.Web_Viewer_Grid_Filter;
            }
        }

        public static string Web_Viewer_Grid_Active
        {
            get
            {
                return StringResources.Web_Viewer_Grid_Active;
            }
        }

        public static string Web_Viewer_Grid_Reset
        {
            get
            {
                return StringResources.Web_Viewer_Grid_Reset;
            }
        }

        public static string Web_Viewer_Grid_TotalAmount
        {
            get
            {
                return StringResources.Web_Viewer_Grid_TotalAmount;
            }
        }

        public static string Web_Viewer_Grid_NotImplemented
        {
            get
            {
                return StringResources.Web_Viewer_Grid_NotImplemented;
            }
        }

        public static string Web_Viewer_Grid_NoDataSeries
        {
            get
            {
                return StringResources.Web_Viewer_Grid_NoDataSeries;
            }
        }

        public static string Web_Viewer_Grid_Apply
        {
            get
            {
                return StringResources.Web_Viewer_Grid_Apply;
            }
        }

        public static string Web_Viewer_Grid_FilterConditions
        {
            get
            {
                return StringResources.Web_Viewer_Grid_FilterConditions;
            }
            
        }

        public static string Web_Viewer_Grid_FilterConditions_ColumnMetric
        {
            get
            {
                return StringResources.Web_Viewer_Grid_FilterConditions_ColumnMetric;
            }
            
        }

        public static string Web_Viewer_Grid_FilterConditions_Condition
        {
            get
            {
                return StringResources.Web_Viewer_Grid_FilterConditions_Condition;
            }
            
        }

        public static string Web_Viewer_Grid_FilterConditions_Value
        {
            get
            {
                return StringResources.Web_Viewer_Grid_FilterConditions_Value;
            }
            
        }

        public static string Web_Viewer_Driver_AdvancedFilter_Search
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedFilter_Search;
            }
        }

        public static string Web_Viewer_Driver_AdvancedFilter_StartsFrom
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedFilter_StartsFrom;
            }
        }

        public static string Web_Viewer_Driver_AdvancedFilter_Includes
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedFilter_Includes;
            }
        }

        public static string Web_Viewer_Driver_AdvancedFilter_EndsWith
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedFilter_EndsWith;
            }
        }

        public static string Web_Viewer_Driver_AdvancedFilter_MatchCase
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedFilter_MatchCase;
            }
        }

        public static string Web_Viewer_Driver_AdvancedList_All
        {
            get
            {
                return StringResources.Web_Viewer_Driver_AdvancedList_All;
            }
        }

        public static string Web_Viewer_Driver_DropDown_Set
        {
            get
            {
                return StringResources.Web_Viewer_Driver_DropDown_Set;
            }
        }

        public static string Web_Viewer_Driver_DropDown_CustomFilter
        {
            get
            {
                return StringResources.Web_Viewer_Driver_DropDown_CustomFilter;
            }
        }

        public static string Web_Viewer_Driver_DropDown_CustomFilter_ValuesText
        {
            get
            {
                return StringResources.Web_Viewer_Driver_DropDown_CustomFilter_ValuesText;
            }
        }

        /// <summary>
        /// GlobalFilters_Dimension and GlobalFilters_Value are separate from Common_Dimension,
        /// Common_Value and Grid_FilterConditions_Value.
        /// </summary>
        public static string Web_Viewer_GlobalFilters_Group
        {
            get
            {
                return StringResources.Web_Viewer_GlobalFilters_Group;
            }
        }

        public static string Web_Viewer_GlobalFilters_Dimension
        {
            get
            {
                return StringResources.Web_Viewer_GlobalFilters_Dimension;
            }
        }

        public static string Web_Viewer_GlobalFilters_Value
        {
            get
            {
                return StringResources.Web_Viewer_GlobalFilters_Value;
            }
        }

        /// <summary>
        /// SearchPanel_Set and SearchPanel_Clear are separate from Common_SetButton,
        /// Common_ClearButton, Driver_DropDown_Set and TimeWindowSettings_Dialog_Set.
        /// </summary>
        public static string Web_Viewer_SearchPanel_NoFilter
        {
            get
            {
                return StringResources.Web_Viewer_SearchPanel_NoFilter;
            }
        }

        public static string Web_Viewer_SearchPanel_Set
        {
            get
            {
                return StringResources.Web_Viewer_SearchPanel_Set;
            }
        }
        
        public static string Web_Viewer_SearchPanel_Clear
        {
            get
            {
                return StringResources.Web_Viewer_SearchPanel_Clear;
            }
        }

        public static string Web_Viewer_BusyIndicator_Wait
        {
            get
            {
                return StringResources.Web_Viewer_BusyIndicator_Wait;
            }
        }
        
        public static string Web_Viewer_BusyIndicator_Cancel
        {
            get
            {
                return StringResources.Web_Viewer_BusyIndicator_Cancel;
            }
        }
        
        public static string Web_Viewer_BusyIndicator_Hide
        {
            get
            {
                return StringResources.Web_Viewer_BusyIndicator_Hide;
            }
        }

        /// <summary>
        /// The bookmark dialog's four CouldNot...Bookmark messages, for rename, save, delete and
        /// add, read four members. BookmarkDialog_Unshare is separate from ShareDialog_Unshare.
        /// </summary>
        public static string Web_Viewer_BookmarkDialog
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog;
            }
        }

        public static string Web_Viewer_BookmarkDialog_AddCurrent
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_AddCurrent;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Edit
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Edit;
            }
        }
        
        public static string Web_Viewer_BookmarkDialog_AddBookmarkToBrowser
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_AddBookmarkToBrowser;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Send
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Send;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Share
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Share;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Unshare
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Unshare;
            }
        }

        public static string Web_Viewer_BookmarkDialog_BookmarkName
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_BookmarkName;
            }
        }

        public static string Web_Viewer_BookmarkDialog_CouldNotRenameBookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_CouldNotRenameBookmark;
            }
        }

        public static string Web_Viewer_BookmarkDialog_CouldNotSaveBookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_CouldNotSaveBookmark;
            }
        }

        public static string Web_Viewer_BookmarkDialog_CouldNotDeleteBookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_CouldNotDeleteBookmark;
            }
        }

        public static string Web_Viewer_BookmarkDialog_CouldNotAddBookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_CouldNotAddBookmark;
            }
        }

        public static string Web_Viewer_BookmarkDialog_OpenBookmarkInNewWindow
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_OpenBookmarkInNewWindow;
            }
        }

        public static string Web_Viewer_BookmarkDialog_OpenBookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_OpenBookmark;
            }
        }
        
        /// <summary>
        /// The Author column captions of the bookmark grid, the marker grid and the marker panel
        /// grid each read their own member.
        /// </summary>
        public static string Web_Viewer_BookmarkDialog_Grid_Bookmark
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Grid_Bookmark;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Grid_Author
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Grid_Author;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Grid_Date
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Grid_Date;
            }
        }

        public static string Web_Viewer_BookmarkDialog_Grid_Preview
        {
            get
            {
                return StringResources.Web_Viewer_BookmarkDialog_Grid_Preview;
            }
        }

        /// <summary>
        /// The MarkerGrid_ column texts Type, Visibility and Scope are separate from the marker
        /// dialog entries of the same words above.
        /// </summary>
        public static string Web_Viewer_MarkerGrid_Date
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Date;
            }
        }

        public static string Web_Viewer_MarkerGrid_Type
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Type;
            }
        }

        public static string Web_Viewer_MarkerGrid_Importance
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Importance;
            }
        }

        public static string Web_Viewer_MarkerGrid_Text
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Text;
            }
        }

        public static string Web_Viewer_MarkerGrid_Author
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Author;
            }
        }

        public static string Web_Viewer_MarkerGrid_Visibility
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Visibility;
            }
        }

        public static string Web_Viewer_MarkerGrid_Scope
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_Scope;
            }
        }

        public static string Web_Viewer_MarkerGrid_ErrorGettingDimensionFilter
        {
            get
            {
                return StringResources.Web_Viewer_MarkerGrid_ErrorGettingDimensionFilter;
            }
        }

        /// <summary>
        /// MarkerFilter_ is its own group. Its MarkerTypes_All and Visibility_All are two distinct
        /// members, not one shared All text.
        /// </summary>
        public static string Web_Viewer_MarkerFilter
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter;
            }
        }

        public static string Web_Viewer_MarkerFilter_ImportanceFrom
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_ImportanceFrom;
            }
        }

        public static string Web_Viewer_MarkerFilter_RollUpMarkers
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_RollUpMarkers;
            }
        }

        public static string Web_Viewer_MarkerFilter_MarkerTypes
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_MarkerTypes;
            }
        }

        public static string Web_Viewer_MarkerFilter_MarkerTypes_All
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_MarkerTypes_All;
            }
        }

        public static string Web_Viewer_MarkerFilter_Visibility
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_Visibility;
            }
        }

        public static string Web_Viewer_MarkerFilter_Visibility_All
        {
            get
            {
                return StringResources.Web_Viewer_MarkerFilter_Visibility_All;
            }
        }

        /// <summary>
        /// TimeWindowSettings_Control and TimeWindowSettings_Dialog are two separate members, and
        /// both are separate from ComponentType_TimeWindow.
        /// </summary>
        public static string Web_Viewer_TimeWindowSettings_Control
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Control;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_From
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_From;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_To
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_To;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_SelectedInterval
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_SelectedInterval;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_Set
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_Set;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_NoSelection
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_NoSelection;
            }
        }

        public static string Web_Viewer_TimeWindowSettings_Dialog_Cancel
        {
            get
            {
                return StringResources.Web_Viewer_TimeWindowSettings_Dialog_Cancel;
            }
        }

        /// <summary>
        /// MarkerPanel_Close is independent of Common_CloseButton; each reads its own member.
        /// </summary>
        public static string Web_Viewer_MarkerPanel_ThisIsMarker
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_ThisIsMarker;
            }
        }

        public static string Web_Viewer_MarkerPanel_SeeMoreDetails
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_SeeMoreDetails;
            }
        }

        public static string Web_Viewer_MarkerPanel_Delete
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Delete;
            }
        }

        public static string Web_Viewer_MarkerPanel_Edit
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Edit;
            }
        }

        public static string Web_Viewer_MarkerPanel_Close
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Close;
            }
        }

        public static string Web_Viewer_MarkerPanel_Grid_Type
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Grid_Type;
            }
        }

        public static string Web_Viewer_MarkerPanel_Grid_Text
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Grid_Text;
            }
        }

        public static string Web_Viewer_MarkerPanel_Grid_Author
        {
            get
            {
                return StringResources.Web_Viewer_MarkerPanel_Grid_Author;
            }
        }

        /// <summary>
        /// ANovaControl_FStatistic is separate from ShowFStatistic above. Resource returns each of
        /// the five ANovaControl_ texts on its own and joins none of them.
        /// </summary>
        public static string Web_Viewer_ANovaControl_FStatistic
        {
            get
            {
                return StringResources.Web_Viewer_ANovaControl_FStatistic;
            }
        }

        public static string Web_Viewer_ANovaControl_Is
        {
            get
            {
                return StringResources.Web_Viewer_ANovaControl_Is;
            }
        }

        public static string Web_Viewer_ANovaControl_Accepted
        {
            get
            {
                return StringResources.Web_Viewer_ANovaControl_Accepted;
            }
        }

        public static string Web_Viewer_ANovaControl_Rejected
        {
            get
            {
                return StringResources.Web_Viewer_ANovaControl_Rejected;
            }
        }

        public static string Web_Viewer_ANovaControl_AtThe
        {
            get
            {
                return StringResources.Web_Viewer_ANovaControl_AtThe;
            }
        }

        /// <summary>
        /// Web_Viewer_NoData and Web_Viewer_Grid_NoDataSeries, above, are separate entries.
        /// </summary>
        public static string Web_Viewer_NoData
        {
            get
            {
                return StringResources.Web_Viewer_NoData;
            }
        }

        /// <summary>
        /// The EAlertType_ texts Metric, Record and Process read their own members, apart from
        /// Common_Record and Common_Process and from the AlertView_New...Alert titles further down.
        /// </summary>
        public static string Web_Viewer_EAlertType_Metric
        {
            get
            {
                return StringResources.Web_Viewer_EAlertType_Metric;
            }
        }

        public static string Web_Viewer_EAlertType_Record
        {
            get
            {
                return StringResources.Web_Viewer_EAlertType_Record;
            }
        }

        public static string Web_Viewer_EAlertType_Process
        {
            get
            {
                return StringResources.Web_Viewer_EAlertType_Process;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_Title
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_Title;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_Severity
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_Severity;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_Description
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_Description;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_CheckForAlertEvery
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_CheckForAlertEvery;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_CheckBackward
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_CheckBackward;
            }
        }

        public static string Web_Viewer_AlertView_AlertProperties_StartingFrom
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_AlertProperties_StartingFrom;
            }
        }

        /// <summary>
        /// AlertView_Condition is separate from Common_Conditions and InformationDialog_Conditions.
        /// The Mertic_ names are used as they stand in both property and member.
        /// </summary>
        public static string Web_Viewer_AlertView_Condition
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_Metric
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_Metric;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_Interval
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_Interval;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_UsePreviousInterval
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_UsePreviousInterval;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_BrokenBy
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_BrokenBy;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_Operator
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_Operator;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_Margin
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_Margin;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_CompareTo
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_CompareTo;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_FixedValue
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_FixedValue;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_AnotherMetric
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_AnotherMetric;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Mertic_SameMetric
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Mertic_SameMetric;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_Process
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_Process;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_TimeCondition
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_TimeCondition;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_AnyProcess
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_AnyProcess;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_NotFinished
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_NotFinished;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_IsSittingOnTheStep
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_IsSittingOnTheStep;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_HasNotReachTheStep
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_HasNotReachTheStep;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_NoProgress
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_NoProgress;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_ForMoreThan
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_ForMoreThan;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_ProcessPropertyCondition
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_ProcessPropertyCondition;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_Parameter
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_Parameter;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Process_Condition
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Process_Condition;
            }
        }

        /// <summary>
        /// The record condition has its own Parameter and Condition members, separate from the
        /// process condition's Process_Parameter and Process_Condition above, so the two forms can
        /// be worded differently.
        /// </summary>
        public static string Web_Viewer_AlertView_Condition_Record_Record
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Record_Record;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Record_Parameter
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Record_Parameter;
            }
        }

        public static string Web_Viewer_AlertView_Condition_Record_Condition
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Condition_Record_Condition;
            }
        }

        /// <summary>
        /// DoNotSend_Message1, Message2 and Message3 are three separate members. Resource neither
        /// orders nor joins them.
        /// </summary>
        public static string Web_Viewer_AlertView_DoNotSend
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_TimeForTheSame
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_TimeForTheSame;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_UntilTheSame
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_UntilTheSame;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_SameAlert
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_SameAlert;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_Parameter
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_Parameter;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_Message1
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_Message1;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_Message2
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_Message2;
            }
        }

        public static string Web_Viewer_AlertView_DoNotSend_Message3
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_DoNotSend_Message3;
            }
        }

        public static string Web_Viewer_AlertView_Delivery
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_DeliverTo
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_DeliverTo;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_WhenGeneratedDeliverTo
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_WhenGeneratedDeliverTo;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_Addresses
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_Addresses;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_ByService
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_ByService;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_Escalation
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_Escalation;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_IfMessageIsNotResolved
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_IfMessageIsNotResolved;
            }
        }

        public static string Web_Viewer_AlertView_Delivery_AlertOwnerService
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Delivery_AlertOwnerService;
            }
        }

        /// <summary>
        /// AlertView_Text is one of several Text entries, alongside Common_Text, MarkerGrid_Text,
        /// MarkerPanel_Grid_Text and MarkerDialog_Details_Text, and each reads its own member.
        /// </summary>
        public static string Web_Viewer_AlertView_Text
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_Text;
            }
        }

        public static string Web_Viewer_AlertView_NewRecordAlert
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_NewRecordAlert;
            }
        }

        public static string Web_Viewer_AlertView_NewMetricAlert
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_NewMetricAlert;
            }
        }

        public static string Web_Viewer_AlertView_NewProcessAlert
        {
            get
            {
                return StringResources.Web_Viewer_AlertView_NewProcessAlert;
            }
        }

        public static string Web_Viewer_EAlertSeverityType_Critical
        {
            get
            {
                return StringResources.Web_Viewer_EAlertSeverityType_Critical;
            }
        }

        public static string Web_Viewer_EAlertSeverityType_Important
        {
            get
            {
                return StringResources.Web_Viewer_EAlertSeverityType_Important;
            }
        }

        public static string Web_Viewer_EAlertSeverityType_Informational
        {
            get
            {
                return StringResources.Web_Viewer_EAlertSeverityType_Informational;
            }
        }

        public static string Web_Viewer_AlertMessageView_AlertMessage
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_AlertMessage;
            }
        }

        public static string Web_Viewer_AlertMessageView_Created
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Created;
            }
        }

        public static string Web_Viewer_AlertMessageView_Status
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Status;
            }
        }

        public static string Web_Viewer_AlertMessageView_TimeToDeadline
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_TimeToDeadline;
            }
        }

        public static string Web_Viewer_AlertMessageView_Description
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Description;
            }
        }

        public static string Web_Viewer_AlertMessageView_Details
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Details;
            }
        }

        public static string Web_Viewer_AlertMessageView_Name
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Name;
            }
        }

        public static string Web_Viewer_AlertMessageView_Value
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Value;
            }
        }

        public static string Web_Viewer_AlertMessageView_H
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_H;
            }
        }

        public static string Web_Viewer_AlertMessageView_Min
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Min;
            }
        }

        public static string Web_Viewer_AlertMessageView_Type
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Type;
            }
        }

        public static string Web_Viewer_AlertMessageView_Subject
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Subject;
            }
        }

        public static string Web_Viewer_AlertMessageView_Severity
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Severity;
            }
        }

        public static string Web_Viewer_AlertMessageView_Date
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_Date;
            }
        }

        public static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_HistoryAndComment
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_HistoryAndConmmentsView_HistoryAndComment;
            }
        }

        public static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_NewComments
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_HistoryAndConmmentsView_NewComments;
            }
        }

        public static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_AddComment
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_HistoryAndConmmentsView_AddComment;
            }
        }

        public static string Web_Viewer_AlertMessageView_ReassignView_ReassignAlertMessage
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_ReassignView_ReassignAlertMessage;
            }
        }

        public static string Web_Viewer_AlertMessageView_ReassignView_ToRole
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_ReassignView_ToRole;
            }
        }

        public static string Web_Viewer_AlertMessageView_ReassignView_ToAddress
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_ReassignView_ToAddress;
            }
        }

        public static string Web_Viewer_AlertMessageView_ReassignView_Reassign
        {
            get
            {
                return StringResources.Web_Viewer_AlertMessageView_ReassignView_Reassign;
            }
        }

        /// <summary>
        /// The EAlertStatus_Created text is separate from AlertMessageView_Created, so the status
        /// value and the view caption can differ.
        /// </summary>
        public static string Web_Viewer_EAlertStatus_Created
        {
            get
            {
                return StringResources.Web_Viewer_EAlertStatus_Created;
            }
        }

        public static string Web_Viewer_EAlertStatus_Correlated
        {
            get
            {
                return StringResources.Web_Viewer_EAlertStatus_Correlated;
            }
        }

        public static string Web_Viewer_EAlertStatus_Resolved
        {
            get
            {
                return StringResources.Web_Viewer_EAlertStatus_Resolved;
            }
        }

        public static string Web_Viewer_ShareDialog
        {
            get
            {
                return StringResources.Web_Viewer_ShareDialog;
            }
        }

        public static string Web_Viewer_ShareDialog_AccessRight
        {
            get
            {
                return StringResources.Web_Viewer_ShareDialog_AccessRight;
            }
        }

        public static string Web_Viewer_ShareDialog_Read
        {
            get
            {
                return StringResources.Web_Viewer_ShareDialog_Read;
            }
        }

        public static string Web_Viewer_ShareDialog_Write
        {
            get
            {
                return StringResources.Web_Viewer_ShareDialog_Write;
            }
        }

        public static string Web_Viewer_ShareDialog_Unshare
        {
            get
            {
                return StringResources.Web_Viewer_ShareDialog_Unshare;
            }
        }

        public static string Web_Viewer_Roles
        {
            get
            {
                return StringResources.Web_Viewer_Roles;
            }
        }

        public static string Web_Viewer_Regression_AnalyzeMetric
        {
            get
            {
                return StringResources.Web_Viewer_Regression_AnalyzeMetric;
            }
        }

        public static string Web_Viewer_Regression_MaximumTimeLag
        {
            get
            {
                return StringResources.Web_Viewer_Regression_MaximumTimeLag;
            }
        }

        public static string Web_Viewer_Regression_RegressionParameters
        {
            get
            {
                return StringResources.Web_Viewer_Regression_RegressionParameters;
            }
        }

        public static string Web_Viewer_Regression_TimeBreakdown
        {
            get
            {
                return StringResources.Web_Viewer_Regression_TimeBreakdown;
            }
        }

        public static string Web_Viewer_Regression_TimeInterval
        {
            get
            {
                return StringResources.Web_Viewer_Regression_TimeInterval;
            }
        }

        public static string Web_Viewer_Regression_UseDimension
        {
            get
            {
                return StringResources.Web_Viewer_Regression_UseDimension;
            }
        }

        public static string Web_Viewer_Regression_NoTimeInterval
        {
            get
            {
                return StringResources.Web_Viewer_Regression_NoTimeInterval;
            }
        }

        public static string Web_Viewer_Regression_RunAnalysis
        {
            get
            {
                return StringResources.Web_Viewer_Regression_RunAnalysis;
            }
        }

        /// <summary>
        /// The names differ here: SortEvents reads Web_Viewer_InformationWindow_SortEvents, a
        /// member whose path the property name does not show.
        /// </summary>
        public static string SortEvents
        {
            get
            {
                return StringResources.Web_Viewer_InformationWindow_SortEvents;
            }
        }

        /// <summary>
        /// The KPIReader properties end in Exception but return plain strings from
        /// Common_KPIReader_ members. Resource throws nothing with them.
        /// </summary>
        public static string CouldntReadExternalKPIResultsException
        {
            get
            {
                return StringResources.Common_KPIReader_CouldntReadExternalKPIResultsException;
            }
        }

        public static string CouldntReadExternalDataForSettingsException
        {
            get
            {
                return StringResources.Common_KPIReader_CouldntReadExternalDataForSettingsException;
            }
        }

        public static string CouldntApplyFilters
        {
            get
            {
                return StringResources.Common_KPIReader_CouldntApplyFilters;
            }
        }

        public static string NoTablesInMappingException
        {
            get
            {
                return StringResources.Common_KPIReader_NoTablesInMappingException;
            }
        }

        public static string CouldntFindDateTimeElementException
        {
            get
            {
                return StringResources.Common_KPIReader_CouldntFindDateTimeElementException;
            }
        }

        public static string CouldntFindKPIReaderException
        {
            get
            {
                return StringResources.Common_KPIReader_CouldntFindKPIReaderException;
            }
        }

        /// <summary>
        /// Allows to get the current culture.
        /// </summary>
        public static CultureInfo GetCurrentCulture()
        {
            // After the static constructor has run, StringResources.Culture holds a non-null
            // value, because ReadCurrentCulture returns either InvariantCulture or a new instance.
            // This branch is therefore reached only when other code later sets it to null. It then
            // gives the thread's CurrentUICulture, the same culture ResourceManager uses when
            // passed a null culture.
            if (StringResources.Culture == null)
                return CultureInfo.CurrentUICulture;
            // The stored object is returned itself, not a copy. With no culture configured it is
            // CultureInfo.InvariantCulture, which is read-only, so setting a format property on it
            // throws InvalidOperationException. A configured culture comes from new
            // CultureInfo(name) and is writable, so a change made by one caller is seen by all.
            // ExtendedCulture provides an altered copy instead.
            return StringResources.Culture;
        }

        /// <summary>
        /// Allows to get the current culture.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            // Gives the same value as GetCurrentCulture and evaluates it on every read, so it
            // follows later TryToInitialize calls, which ExtendedCulture does not.
            get { return GetCurrentCulture(); }
        }

        /// <summary>
        /// Null until the first read of ExtendedCulture, then that read's copy. Nothing in Resource
        /// clears it, so it stays based on whichever culture was current at that first read.
        /// </summary>
        private static CultureInfo _extendedCulture;

        /// <summary>
        /// Gives a culture that formats like CurrentCulture except for its short time pattern. With
        /// "de-DE" configured, a time of 9:03:07 in the morning formatted with "t" gives "09:03:07"
        /// instead of de-DE's own short time form, while the date patterns stay as de-DE has them.
        /// </summary>
        public static CultureInfo ExtendedCulture
        {
            get
            {
                // The check and the assignment are not locked. Two threads reading this for the
                // first time at once can each build an instance with the same settings, and the
                // later assignment is the one kept.
                if (_extendedCulture == null)
                {
                    // Building a new instance from the name, instead of changing the object
                    // CurrentCulture returns, leaves the shared culture untouched and gives a
                    // writable object. With no culture configured, the name is the invariant
                    // culture's empty name, and new CultureInfo("") yields the invariant culture
                    // again, this time writable.
                    _extendedCulture = new CultureInfo(CurrentCulture.Name);
                    // "HH" is the 24-hour hour. For example, 14:05:09 is shown as "14:05:09".
                    // The pattern adds seconds to short-time output.
                    _extendedCulture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
                }

                // Every caller gets this one instance, so a change any of them makes to its format
                // settings is seen by all later readers of ExtendedCulture.
                return _extendedCulture;
            }
        }

        /// <summary>
        /// Allows to get the string from the current resource assembly. 
        /// </summary>
        /// <param name="resourceName">Resource name.</param>
        /// <returns>Resource string.</returns>
        public static string GetString(string resourceName)
        {
            // Unlike the properties, the name is checked only at run time. An unknown name makes
            // ResourceManager.GetString return null, and a null name makes it throw
            // ArgumentNullException. A name differing only in case is not found unless IgnoreCase
            // is set on that manager. When a culture is stored, lookup falls back from a specific
            // culture to its parent and then to the neutral entry, for example "de-AT" to "de" to
            // neutral. When StringResources.Culture is null, CurrentUICulture is used, matching
            // GetCurrentCulture.
            return StringResources.ResourceManager.GetString(resourceName, StringResources.Culture);
        }
    }
}
