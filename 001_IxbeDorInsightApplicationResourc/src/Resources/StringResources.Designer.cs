namespace IxbeDor.Insight.ApplicationResources.Resources {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан генератором StronglyTypedResourceBuilder
    // с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxbeDor.Insight.ApplicationResources.Resources.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Skipped .
        /// </summary>
        internal static string Adapter_AutomaticExtractEventIsDisabled {
            get {
                return ResourceManager.GetString("Adapter.AutomaticExtractEventIsDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Automatic task was started.
        /// </summary>
        internal static string Adapter_AutomaticTaskStart {
            get {
                return ResourceManager.GetString("Adapter.AutomaticTaskStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Started execution at {0}.
        /// </summary>
        internal static string Adapter_BeginExecuteExecutionPlan {
            get {
                return ResourceManager.GetString("Adapter.BeginExecuteExecutionPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t find connection {0}..
        /// </summary>
        internal static string Adapter_CannotFindConnection {
            get {
                return ResourceManager.GetString("Adapter.CannotFindConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t initialize cache, you should specify Temp folder..
        /// </summary>
        internal static string Adapter_CannotInitializeCach {
            get {
                return ResourceManager.GetString("Adapter.CannotInitializeCach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t load configuration, pelase check it or use studio to configure.
        /// </summary>
        internal static string Adapter_CannotLoadConfiguration {
            get {
                return ResourceManager.GetString("Adapter.CannotLoadConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ({1}) is out of range ({2}..{3}) for metric &lt;A href=&quot;{4}&quot;&gt;{5}&lt;/A&gt; on Dimensions &lt;table bordercolor=&quot;#DEDEDE&quot;&gt;{6}&lt;/table&gt;.
        /// </summary>
        internal static string Adapter_EMailSingleMetricFormattingString {
            get {
                return ResourceManager.GetString("Adapter.EMailSingleMetricFormattingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Event &lt;A href=&quot;{0}&quot;&gt;{1}&lt;/A&gt; with Parameters &lt;table bordercolor=&quot;#DEDEDE&quot;&gt;{2}&lt;/table&gt; fired at server {3} .
        /// </summary>
        internal static string Adapter_EMailSingleRecordFormattingString {
            get {
                return ResourceManager.GetString("Adapter.EMailSingleRecordFormattingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Executed for {0} (execution time is {1}).
        /// </summary>
        internal static string Adapter_EndExecuteExecutionPlan {
            get {
                return ResourceManager.GetString("Adapter.EndExecuteExecutionPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Executing sleep query.
        /// </summary>
        internal static string Adapter_ExecuteSleepQuery {
            get {
                return ResourceManager.GetString("Adapter.ExecuteSleepQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Executing step query.
        /// </summary>
        internal static string Adapter_ExecuteStepQuery {
            get {
                return ResourceManager.GetString("Adapter.ExecuteStepQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t execute step query, use default {0} instead. See details in log file..
        /// </summary>
        internal static string Adapter_ExecuteStepQueryError {
            get {
                return ResourceManager.GetString("Adapter.ExecuteStepQueryError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Manual task was started.
        /// </summary>
        internal static string Adapter_ManualTaskStart {
            get {
                return ResourceManager.GetString("Adapter.ManualTaskStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Task &lt;A href=&quot;{0}&quot;&gt;{1}&lt;/A&gt; with Parameters &lt;table bordercolor=&quot;#DEDEDE&quot;&gt;{2}&lt;/table&gt; failed at server {3} (elapsed time is {4}).
        /// </summary>
        internal static string Adapter_TaskFailed {
            get {
                return ResourceManager.GetString("Adapter.TaskFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Task &lt;A href=&quot;{0}&quot;&gt;{1}&lt;/A&gt; with Parameters &lt;table bordercolor=&quot;#DEDEDE&quot;&gt;{2}&lt;/table&gt; finished at server {3} (elapsed time is {4}).
        /// </summary>
        internal static string Adapter_TaskFinish {
            get {
                return ResourceManager.GetString("Adapter.TaskFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Add.
        /// </summary>
        internal static string Common_AddButton {
            get {
                return ResourceManager.GetString("Common.AddButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attribute.
        /// </summary>
        internal static string Common_Attribute {
            get {
                return ResourceManager.GetString("Common.Attribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel.
        /// </summary>
        internal static string Common_CancelButton {
            get {
                return ResourceManager.GetString("Common.CancelButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Clear.
        /// </summary>
        internal static string Common_ClearButton {
            get {
                return ResourceManager.GetString("Common.ClearButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close.
        /// </summary>
        internal static string Common_CloseButton {
            get {
                return ResourceManager.GetString("Common.CloseButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component.
        /// </summary>
        internal static string Common_Component {
            get {
                return ResourceManager.GetString("Common.Component", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Conditions.
        /// </summary>
        internal static string Common_Conditions {
            get {
                return ResourceManager.GetString("Common.Conditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Connection String.
        /// </summary>
        internal static string Common_ConnectionString {
            get {
                return ResourceManager.GetString("Common.ConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Data.
        /// </summary>
        internal static string Common_Data {
            get {
                return ResourceManager.GetString("Common.Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Database Name.
        /// </summary>
        internal static string Common_DatabaseName {
            get {
                return ResourceManager.GetString("Common.DatabaseName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        internal static string Common_Date {
            get {
                return ResourceManager.GetString("Common.Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete.
        /// </summary>
        internal static string Common_DeleteButton {
            get {
                return ResourceManager.GetString("Common.DeleteButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dimension.
        /// </summary>
        internal static string Common_Dimension {
            get {
                return ResourceManager.GetString("Common.Dimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dimensions.
        /// </summary>
        internal static string Common_Dimensions {
            get {
                return ResourceManager.GetString("Common.Dimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit.
        /// </summary>
        internal static string Common_EditButton {
            get {
                return ResourceManager.GetString("Common.EditButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Event.
        /// </summary>
        internal static string Common_Event {
            get {
                return ResourceManager.GetString("Common.Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Exception.
        /// </summary>
        internal static string Common_Exception {
            get {
                return ResourceManager.GetString("Common.Exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Go up.
        /// </summary>
        internal static string Common_GoUpButton {
            get {
                return ResourceManager.GetString("Common.GoUpButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Help.
        /// </summary>
        internal static string Common_Help {
            get {
                return ResourceManager.GetString("Common.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ideal Event.
        /// </summary>
        internal static string Common_IdealEvent {
            get {
                return ResourceManager.GetString("Common.IdealEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на KPI.
        /// </summary>
        internal static string Common_KPI {
            get {
                return ResourceManager.GetString("Common.KPI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t apply filters because of error: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntApplyFilters {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntApplyFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t create {0}. See details in log file..
        /// </summary>
        internal static string Common_KPIReader_CouldntCreateKPIReaderException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntCreateKPIReaderException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t fill absent fields because of error: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntFillAbsentValuesException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntFillAbsentValuesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Could not find DateTime element in KPI {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntFindDateTimeElementException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntFindDateTimeElementException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t find KPIGenerated class in KPI {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntFindKPIGeneratedClass {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntFindKPIGeneratedClass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t find {0}. See details in log file..
        /// </summary>
        internal static string Common_KPIReader_CouldntFindKPIReaderException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntFindKPIReaderException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t find Scope in {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntFindScopeInKPIException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntFindScopeInKPIException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t read external data for settings: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntReadExternalDataForSettingsException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntReadExternalDataForSettingsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t read external KPI results: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntReadExternalKPIResultsException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntReadExternalKPIResultsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t read KPI results: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntReadKPIResultsException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntReadKPIResultsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t read scope values: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntReadScopeValuesException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntReadScopeValuesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t register KPIResult query: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntRegisterKPIResultQueryException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntRegisterKPIResultQueryException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t set result time intervals: {0}.
        /// </summary>
        internal static string Common_KPIReader_CouldntSetREsultTimeIntervalsException {
            get {
                return ResourceManager.GetString("Common.KPIReader.CouldntSetREsultTimeIntervalsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на External query not found.
        /// </summary>
        internal static string Common_KPIReader_ExternalQueryNotFoundException {
            get {
                return ResourceManager.GetString("Common.KPIReader.ExternalQueryNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Must be at least one table in tables mapping..
        /// </summary>
        internal static string Common_KPIReader_NoTablesInMappingException {
            get {
                return ResourceManager.GetString("Common.KPIReader.NoTablesInMappingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t apply parameters to KPI ({0}). See detailed information in log file..
        /// </summary>
        internal static string Common_KPIReader_QueryThreadParameterException {
            get {
                return ResourceManager.GetString("Common.KPIReader.QueryThreadParameterException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Long Quarter .
        /// </summary>
        internal static string Common_LongQuarter {
            get {
                return ResourceManager.GetString("Common.LongQuarter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t deploy event &lt;A href=&quot;{0}&quot;&gt;{1}&lt;/A&gt;, it is used in alert or liveview or application mapping..
        /// </summary>
        internal static string Common_Messages_EventIsNotAllowed {
            get {
                return ResourceManager.GetString("Common.Messages.EventIsNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Name.
        /// </summary>
        internal static string Common_Name {
            get {
                return ResourceManager.GetString("Common.Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No.
        /// </summary>
        internal static string Common_No {
            get {
                return ResourceManager.GetString("Common.No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OK.
        /// </summary>
        internal static string Common_OkButton {
            get {
                return ResourceManager.GetString("Common.OkButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Open.
        /// </summary>
        internal static string Common_OpenButton {
            get {
                return ResourceManager.GetString("Common.OpenButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Parameters.
        /// </summary>
        internal static string Common_Parameters {
            get {
                return ResourceManager.GetString("Common.Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Process.
        /// </summary>
        internal static string Common_Process {
            get {
                return ResourceManager.GetString("Common.Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Provider Name.
        /// </summary>
        internal static string Common_ProviderName {
            get {
                return ResourceManager.GetString("Common.ProviderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Query.
        /// </summary>
        internal static string Common_Query {
            get {
                return ResourceManager.GetString("Common.Query", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Real Event.
        /// </summary>
        internal static string Common_RealEvent {
            get {
                return ResourceManager.GetString("Common.RealEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Real Events.
        /// </summary>
        internal static string Common_RealEvents {
            get {
                return ResourceManager.GetString("Common.RealEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record.
        /// </summary>
        internal static string Common_Record {
            get {
                return ResourceManager.GetString("Common.Record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reset.
        /// </summary>
        internal static string Common_ResetButton {
            get {
                return ResourceManager.GetString("Common.ResetButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Result.
        /// </summary>
        internal static string Common_Result {
            get {
                return ResourceManager.GetString("Common.Result", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Roles.
        /// </summary>
        internal static string Common_Roles {
            get {
                return ResourceManager.GetString("Common.Roles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Saving....
        /// </summary>
        internal static string Common_Saving {
            get {
                return ResourceManager.GetString("Common.Saving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scope.
        /// </summary>
        internal static string Common_Scope {
            get {
                return ResourceManager.GetString("Common.Scope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (Simple).
        /// </summary>
        internal static string Common_Scope_Simple {
            get {
                return ResourceManager.GetString("Common.Scope.Simple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Set.
        /// </summary>
        internal static string Common_SetButton {
            get {
                return ResourceManager.GetString("Common.SetButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Severity.
        /// </summary>
        internal static string Common_Severity {
            get {
                return ResourceManager.GetString("Common.Severity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Short Quarter.
        /// </summary>
        internal static string Common_ShortQuarter {
            get {
                return ResourceManager.GetString("Common.ShortQuarter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Call stack.
        /// </summary>
        internal static string Common_StackTrace {
            get {
                return ResourceManager.GetString("Common.StackTrace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text.
        /// </summary>
        internal static string Common_Text {
            get {
                return ResourceManager.GetString("Common.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Days.
        /// </summary>
        internal static string Common_TimeType_Days {
            get {
                return ResourceManager.GetString("Common.TimeType_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hours.
        /// </summary>
        internal static string Common_TimeType_Hours {
            get {
                return ResourceManager.GetString("Common.TimeType_Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Minutes.
        /// </summary>
        internal static string Common_TimeType_Minutes {
            get {
                return ResourceManager.GetString("Common.TimeType_Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Months.
        /// </summary>
        internal static string Common_TimeType_Month {
            get {
                return ResourceManager.GetString("Common.TimeType_Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Quarters.
        /// </summary>
        internal static string Common_TimeType_Quarter {
            get {
                return ResourceManager.GetString("Common.TimeType_Quarter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Seconds.
        /// </summary>
        internal static string Common_TimeType_Seconds {
            get {
                return ResourceManager.GetString("Common.TimeType_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ticks.
        /// </summary>
        internal static string Common_TimeType_Ticks {
            get {
                return ResourceManager.GetString("Common.TimeType_Ticks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Weeks.
        /// </summary>
        internal static string Common_TimeType_Week {
            get {
                return ResourceManager.GetString("Common.TimeType_Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Years.
        /// </summary>
        internal static string Common_TimeType_Year {
            get {
                return ResourceManager.GetString("Common.TimeType_Year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Total.
        /// </summary>
        internal static string Common_Total {
            get {
                return ResourceManager.GetString("Common.Total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Turn Off.
        /// </summary>
        internal static string Common_TurnOff {
            get {
                return ResourceManager.GetString("Common.TurnOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Common_Type {
            get {
                return ResourceManager.GetString("Common.Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на User.
        /// </summary>
        internal static string Common_User {
            get {
                return ResourceManager.GetString("Common.User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Users.
        /// </summary>
        internal static string Common_Users {
            get {
                return ResourceManager.GetString("Common.Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value.
        /// </summary>
        internal static string Common_Value {
            get {
                return ResourceManager.GetString("Common.Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Warning.
        /// </summary>
        internal static string Common_Warning {
            get {
                return ResourceManager.GetString("Common.Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Yes.
        /// </summary>
        internal static string Common_Yes {
            get {
                return ResourceManager.GetString("Common.Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cluster analysys must be deployed in your database before its usage..
        /// </summary>
        internal static string Studio_ClusterAnalysys_NoDeploy {
            get {
                return ResourceManager.GetString("Studio.ClusterAnalysys.NoDeploy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Create Derived Field.
        /// </summary>
        internal static string Studio_Common_CreateDerivedField {
            get {
                return ResourceManager.GetString("Studio.Common.CreateDerivedField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DB Name cannot be empty..
        /// </summary>
        internal static string Studio_Common_DBNameCantBeEmpty {
            get {
                return ResourceManager.GetString("Studio.Common.DBNameCantBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DB Name cannot be the predefined column, please change it and &quot;Apply Mapping&quot; again..
        /// </summary>
        internal static string Studio_Common_DBNameCantUsePredefinedColumn {
            get {
                return ResourceManager.GetString("Studio.Common.DBNameCantUsePredefinedColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DB Name cannot be the predefined table, please change it and &quot;Apply Mapping&quot; again..
        /// </summary>
        internal static string Studio_Common_DBNameCantUsePredefinedTable {
            get {
                return ResourceManager.GetString("Studio.Common.DBNameCantUsePredefinedTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на All enabled mapping fields must be specified..
        /// </summary>
        internal static string Studio_Common_DBNameMustBeNotEmpty {
            get {
                return ResourceManager.GetString("Studio.Common.DBNameMustBeNotEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DB Name must be unique..
        /// </summary>
        internal static string Studio_Common_DBNameMustBeUnique {
            get {
                return ResourceManager.GetString("Studio.Common.DBNameMustBeUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Are you sure you want to delete &apos;{{0}}&apos;?.
        /// </summary>
        internal static string Studio_Common_DeletingConfirmTemplate {
            get {
                return ResourceManager.GetString("Studio.Common.DeletingConfirmTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Document Is Absent.
        /// </summary>
        internal static string Studio_Common_DocumentIsAbsent {
            get {
                return ResourceManager.GetString("Studio.Common.DocumentIsAbsent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Document <FONT COLOR=&quot;#CC0000&quot;><B>{0}</B></FONT> is absent..
        /// </summary>
        internal static string Studio_Common_DocumentIsAbsentMessage {
            get {
                return ResourceManager.GetString("Studio.Common.DocumentIsAbsentMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Document Name.
        /// </summary>
        internal static string Studio_Common_DocumentName {
            get {
                return ResourceManager.GetString("Studio.Common.DocumentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t receive license.
        ///Please, contact support with the attached file &quot;{0}&quot; to obtain trial license..
        /// </summary>
        internal static string Studio_Common_FailedToGetTrialLicense {
            get {
                return ResourceManager.GetString("Studio.Common.FailedToGetTrialLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на See the details in {0}.
        /// </summary>
        internal static string Studio_Common_FailedToSendLicenseRequest {
            get {
                return ResourceManager.GetString("Studio.Common.FailedToSendLicenseRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Field Name.
        /// </summary>
        internal static string Studio_Common_FieldName {
            get {
                return ResourceManager.GetString("Studio.Common.FieldName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t find license key file &quot;{0}&quot;.
        ///Please, contact support with the attached file &quot;{1}&quot; to obtain trial license..
        /// </summary>
        internal static string Studio_Common_LicenseFileNotFound {
            get {
                return ResourceManager.GetString("Studio.Common.LicenseFileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на License request &quot;{0}&quot; is sent..
        /// </summary>
        internal static string Studio_Common_LicenseRequestSended {
            get {
                return ResourceManager.GetString("Studio.Common.LicenseRequestSended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Insight Studio.
        /// </summary>
        internal static string Studio_Common_MessageBoxTitle {
            get {
                return ResourceManager.GetString("Studio.Common.MessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New Document.
        /// </summary>
        internal static string Studio_Common_NewDocument {
            get {
                return ResourceManager.GetString("Studio.Common.NewDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Remove assigned functions from attribute mapping?.
        /// </summary>
        internal static string Studio_Common_Transformation_ConfirmDeleteExprFunctions {
            get {
                return ResourceManager.GetString("Studio.Common.Transformation.ConfirmDeleteExprFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Remove assigned functions from record mapping?.
        /// </summary>
        internal static string Studio_Common_Transformation_ConfirmDeleteSqlFunctions {
            get {
                return ResourceManager.GetString("Studio.Common.Transformation.ConfirmDeleteSqlFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Accelerators.
        /// </summary>
        internal static string Studio_Company_Accelerators {
            get {
                return ResourceManager.GetString("Studio.Company.Accelerators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Are you sure you want to remove strung &quot;{0}&quot; from list?.
        /// </summary>
        internal static string Studio_Company_DeleteConnectionString {
            get {
                return ResourceManager.GetString("Studio.Company.DeleteConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New Connection String.
        /// </summary>
        internal static string Studio_Company_NewConnectionString {
            get {
                return ResourceManager.GetString("Studio.Company.NewConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Open Connection String.
        /// </summary>
        internal static string Studio_Company_OpenConnectionString {
            get {
                return ResourceManager.GetString("Studio.Company.OpenConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Connection String is not correct.
        ///Connection should have no loop to itself and any other connections. Unable to determine producer..
        /// </summary>
        internal static string Studio_Connection_ConnectionStringIsNotCorrect {
            get {
                return ResourceManager.GetString("Studio.Connection.ConnectionStringIsNotCorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You should perform deploy before calculation of KPI..
        /// </summary>
        internal static string Studio_Deploy_DeployHasNotBeenPerformed {
            get {
                return ResourceManager.GetString("Studio.Deploy.DeployHasNotBeenPerformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Deploy Options.
        /// </summary>
        internal static string Studio_Deploy_DisableKpiSettingsTitle {
            get {
                return ResourceManager.GetString("Studio.Deploy.DisableKpiSettingsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Custom query could be invalid..
        /// </summary>
        internal static string Studio_Events_CustomQueryCouldBeInvalid {
            get {
                return ResourceManager.GetString("Studio.Events.CustomQueryCouldBeInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dimension Level.
        /// </summary>
        internal static string Studio_Events_DimensionLevel_Description {
            get {
                return ResourceManager.GetString("Studio_Events_DimensionLevel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Lvl.
        /// </summary>
        internal static string Studio_Events_DimensionLevel_Name {
            get {
                return ResourceManager.GetString("Studio_Events_DimensionLevel_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на All events.
        /// </summary>
        internal static string Studio_Events_EventMapperFilter_AllEvents {
            get {
                return ResourceManager.GetString("Studio.Events.EventMapperFilter.AllEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на All mapped events.
        /// </summary>
        internal static string Studio_Events_EventMapperFilter_AllMappedEvents {
            get {
                return ResourceManager.GetString("Studio.Events.EventMapperFilter.AllMappedEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unmapped events.
        /// </summary>
        internal static string Studio_Events_EventMapperFilter_UnmappedEvents {
            get {
                return ResourceManager.GetString("Studio.Events.EventMapperFilter.UnmappedEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Event Mapping.
        /// </summary>
        internal static string Studio_Events_EventMapping {
            get {
                return ResourceManager.GetString("Studio.Events.EventMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Execution Plan.
        /// </summary>
        internal static string Studio_Events_ExecutionPlan {
            get {
                return ResourceManager.GetString("Studio.Events.ExecutionPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {{0}} doesn&apos;t exist in database. Continue execution?.
        /// </summary>
        internal static string Studio_Events_TableDoesNotContainsInDatabase {
            get {
                return ResourceManager.GetString("Studio.Events.TableDoesNotContainsInDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The Scope of metric {0} differs from Scope of connected metrics. Do you want to update connected metrics and their children Scope?.
        /// </summary>
        internal static string Studio_KPI_ConfirmToChangeCommonScopes {
            get {
                return ResourceManager.GetString("Studio.KPI.ConfirmToChangeCommonScopes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric definition is not complete, please fill all tabs. Check for required fields..
        /// </summary>
        internal static string Studio_KPI_DefineKpiBeforeTestingMessage {
            get {
                return ResourceManager.GetString("Studio.KPI.DefineKpiBeforeTestingMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} &quot;{1}&quot; validation failed:{2}{3}.
        /// </summary>
        internal static string Studio_KPI_ExpressionValidationFailed {
            get {
                return ResourceManager.GetString("Studio.KPI.ExpressionValidationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Errors while Saving.
        /// </summary>
        internal static string Studio_KPI_SavingErrorsTitle {
            get {
                return ResourceManager.GetString("Studio.KPI.SavingErrorsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You have excluded common settings while &quot;Based On&quot; is configured. You have to fill in all settings on the left: Time, Scope and KPI Event to use metric in LiveView..
        /// </summary>
        internal static string Studio_KPI_UnfilledKpiSettingsInBasedKpi {
            get {
                return ResourceManager.GetString("Studio.KPI.UnfilledKpiSettingsInBasedKpi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Add new Property....
        /// </summary>
        internal static string Studio_Process_NewProcessPropertyNameMessage {
            get {
                return ResourceManager.GetString("Studio.Process.NewProcessPropertyNameMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New Process Property.
        /// </summary>
        internal static string Studio_Process_NewProcessPropertyTitle {
            get {
                return ResourceManager.GetString("Studio.Process.NewProcessPropertyTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Studio_Process_NewProcessPropertyType {
            get {
                return ResourceManager.GetString("Studio.Process.NewProcessPropertyType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Studio_Process_ProcessPropertyMappingEventsTree {
            get {
                return ResourceManager.GetString("Studio.Process.ProcessPropertyMappingEventsTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Property.
        /// </summary>
        internal static string Studio_Process_ProcessPropertyMappingPropertiesTree {
            get {
                return ResourceManager.GetString("Studio.Process.ProcessPropertyMappingPropertiesTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Property name must be unique..
        /// </summary>
        internal static string Studio_Process_PropertyNameMustBeUnique {
            get {
                return ResourceManager.GetString("Studio.Process.PropertyNameMustBeUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на State Event.
        /// </summary>
        internal static string Studio_Process_StateDefinitionStateEvent {
            get {
                return ResourceManager.GetString("Studio.Process.StateDefinitionStateEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на State Definition.
        /// </summary>
        internal static string Studio_Process_StateDefinitionTitle {
            get {
                return ResourceManager.GetString("Studio.Process.StateDefinitionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Advanced Test.
        /// </summary>
        internal static string Studio_Testing_AdvancedTest {
            get {
                return ResourceManager.GetString("Studio.Testing.AdvancedTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Calculating KPI....
        /// </summary>
        internal static string Studio_Testing_CalculatingKPI {
            get {
                return ResourceManager.GetString("Studio.Testing.CalculatingKPI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t initialize test for KPI &quot;{0}&quot; mapped on event &quot;{1}&quot;.
        ///Exception catched {2}: Event mapping cannot be empty..
        /// </summary>
        internal static string Studio_Testing_CantInitializeTest {
            get {
                return ResourceManager.GetString("Studio.Testing.CantInitializeTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Compiling event mapping....
        /// </summary>
        internal static string Studio_Testing_CompilingEventMapping {
            get {
                return ResourceManager.GetString("Studio.Testing.CompilingEventMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Connecting to database....
        /// </summary>
        internal static string Studio_Testing_ConnectToDatabase {
            get {
                return ResourceManager.GetString("Studio.Testing.ConnectToDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Composing event....
        /// </summary>
        internal static string Studio_Testing_ConstructEvent {
            get {
                return ResourceManager.GetString("Studio.Testing.ConstructEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Count.
        /// </summary>
        internal static string Studio_Testing_Count {
            get {
                return ResourceManager.GetString("Studio.Testing.Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t save test result!.
        /// </summary>
        internal static string Studio_Testing_ErrorWhileSavingResult {
            get {
                return ResourceManager.GetString("Studio.Testing.ErrorWhileSavingResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Executing child query (child query index is {0})....
        /// </summary>
        internal static string Studio_Testing_ExecuteChildQuery {
            get {
                return ResourceManager.GetString("Studio.Testing.ExecuteChildQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Executing main query....
        /// </summary>
        internal static string Studio_Testing_ExecuteMainQuery {
            get {
                return ResourceManager.GetString("Studio.Testing.ExecuteMainQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Execution time.
        /// </summary>
        internal static string Studio_Testing_ExecutionTime {
            get {
                return ResourceManager.GetString("Studio.Testing.ExecutionTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Export.
        /// </summary>
        internal static string Studio_Testing_Export {
            get {
                return ResourceManager.GetString("Studio.Testing.Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Generating Mapper....
        /// </summary>
        internal static string Studio_Testing_GenerateMapper {
            get {
                return ResourceManager.GetString("Studio.Testing.GenerateMapper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Generating KPI formula....
        /// </summary>
        internal static string Studio_Testing_GeneratingKPIFormula {
            get {
                return ResourceManager.GetString("Studio.Testing.GeneratingKPIFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Receiving real events....
        /// </summary>
        internal static string Studio_Testing_ReceivingRealEvents {
            get {
                return ResourceManager.GetString("Studio.Testing.ReceivingRealEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Row Transformation.
        /// </summary>
        internal static string Studio_Testing_RowTransformation {
            get {
                return ResourceManager.GetString("Studio.Testing.RowTransformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Step.
        /// </summary>
        internal static string Studio_Testing_Step {
            get {
                return ResourceManager.GetString("Studio.Testing.Step", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Step(s).
        /// </summary>
        internal static string Studio_Testing_Steps {
            get {
                return ResourceManager.GetString("Studio.Testing.Steps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stop.
        /// </summary>
        internal static string Studio_Testing_Stop {
            get {
                return ResourceManager.GetString("Studio.Testing.Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Test.
        /// </summary>
        internal static string Studio_Testing_Test {
            get {
                return ResourceManager.GetString("Studio.Testing.Test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Test aborted by user!.
        /// </summary>
        internal static string Studio_Testing_TestAbortedByUser {
            get {
                return ResourceManager.GetString("Studio.Testing.TestAbortedByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Test successfully finished!.
        /// </summary>
        internal static string Studio_Testing_TestExecutedSuccessfully {
            get {
                return ResourceManager.GetString("Studio.Testing.TestExecutedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The test result was saved succesfully as the file &quot;{0}&quot;.
        /// </summary>
        internal static string Studio_Testing_TestExecutionResultSaved {
            get {
                return ResourceManager.GetString("Studio.Testing.TestExecutionResultSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Test failed!.
        /// </summary>
        internal static string Studio_Testing_TestFailed {
            get {
                return ResourceManager.GetString("Studio.Testing.TestFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time.
        /// </summary>
        internal static string Studio_Testing_Time {
            get {
                return ResourceManager.GetString("Studio.Testing.Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Transforming real event to ideal one....
        /// </summary>
        internal static string Studio_Testing_TransformingRealEventToIdeal {
            get {
                return ResourceManager.GetString("Studio.Testing.TransformingRealEventToIdeal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Transform To.
        /// </summary>
        internal static string Studio_Testing_TransformTo {
            get {
                return ResourceManager.GetString("Studio.Testing.TransformTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Translation Table.
        /// </summary>
        internal static string Studio_TranslationTable {
            get {
                return ResourceManager.GetString("Studio_TranslationTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Are you sure you want to change message status to &quot;{0}&quot;?.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_AlertMessage {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.AlertMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Created.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Created {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Date {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Description.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Description {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Details.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Details {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на h.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_H {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.H", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Add Comment.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_AddComment {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.HistoryAndConmmentsView.AddComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на History And Comments.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_HistoryAndComment {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.HistoryAndConmmentsView.HistoryAndComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New Comments.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_HistoryAndConmmentsView_NewComments {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.HistoryAndConmmentsView.NewComments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на m.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Min {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Name.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Name {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reassign.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_ReassignView_Reassign {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.ReassignView.Reassign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на To who message need to reassign?.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_ReassignView_ReassignAlertMessage {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.ReassignView.ReassignAlertMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на To Address.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_ReassignView_ToAddress {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.ReassignView.ToAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на To Role.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_ReassignView_ToRole {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.ReassignView.ToRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Severity.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Severity {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Severity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Status.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Status {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Subject.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Subject {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Subject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time To Deadline for this Alert.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_TimeToDeadline {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.TimeToDeadline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Type {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value.
        /// </summary>
        internal static string Web_Viewer_AlertMessageView_Value {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertMessageView.Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Alert Properties.
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Check backward from now (minutes).
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_CheckBackward {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.CheckBackward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Please, specify interval to check value for Alert. Examples:
        ///30 minutes
        ///1 hours 10 minutes
        ///1 hours 3 minutes 10 seconds
        ///7 days
        ///90 seconds 10 ticks.
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_CheckForAlertEvery {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.CheckForAlertEvery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Description.
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_Description {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Severity.
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_Severity {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.Severity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Start checking from (minutes).
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_StartingFrom {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.StartingFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Title.
        /// </summary>
        internal static string Web_Viewer_AlertView_AlertProperties_Title {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.AlertProperties.Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Condition.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Another metric.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_AnotherMetric {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.AnotherMetric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на is broken by.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_BrokenBy {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.BrokenBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Compare to.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_CompareTo {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.CompareTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на fixed value.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_FixedValue {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.FixedValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Interval.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_Interval {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.Interval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Margin %.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_Margin {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.Margin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_Metric {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.Metric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Operator.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_Operator {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.Operator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на the same metric.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_SameMetric {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.SameMetric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на use previous interval.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Mertic_UsePreviousInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Mertic.UsePreviousInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Any process.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_AnyProcess {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.AnyProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Condition.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_Condition {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на for more than.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_ForMoreThan {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.ForMoreThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на has not reach the step.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_HasNotReachTheStep {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.HasNotReachTheStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на is sitting on the step.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_IsSittingOnTheStep {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.IsSittingOnTheStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на no progress.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_NoProgress {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.NoProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на not finished.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_NotFinished {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.NotFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Parameter.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_Parameter {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.Parameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Process.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_Process {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Process property condition.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_ProcessPropertyCondition {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.ProcessPropertyCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time condition.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Process_TimeCondition {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Process.TimeCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Condition.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Record_Condition {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Record.Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Parameters.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Record_Parameter {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Record.Parameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record.
        /// </summary>
        internal static string Web_Viewer_AlertView_Condition_Record_Record {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Condition.Record.Record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Delivery.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Addresses.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_Addresses {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.Addresses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на user or "AlertOwner".
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_AlertOwnerService {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.AlertOwnerService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на by service.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_ByService {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.ByService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Deliver to.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_DeliverTo {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.DeliverTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Escalation.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_Escalation {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.Escalation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на if message is not resolved.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_IfMessageIsNotResolved {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.IfMessageIsNotResolved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на When Generated deliver to.
        /// </summary>
        internal static string Web_Viewer_AlertView_Delivery_WhenGeneratedDeliverTo {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Delivery.WhenGeneratedDeliverTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Do not send.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на This Alert will be resent every.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_Message1 {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.Message1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Please specify not empty interval for resending Alert..
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_Message2 {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.Message2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на It notes if alert is resent (700 000 alerts = approx. 2.5Mb) ....
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_Message3 {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.Message3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Parameters.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_Parameter {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.Parameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на the same alert.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_SameAlert {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.SameAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на for the same alert for.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_TimeForTheSame {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.TimeForTheSame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на until the same alert.
        /// </summary>
        internal static string Web_Viewer_AlertView_DoNotSend_UntilTheSame {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.DoNotSend.UntilTheSame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New alert on metric.
        /// </summary>
        internal static string Web_Viewer_AlertView_NewMetricAlert {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.NewMetricAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New alert on process step.
        /// </summary>
        internal static string Web_Viewer_AlertView_NewProcessAlert {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.NewProcessAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на New alert on event.
        /// </summary>
        internal static string Web_Viewer_AlertView_NewRecordAlert {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.NewRecordAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text.
        /// </summary>
        internal static string Web_Viewer_AlertView_Text {
            get {
                return ResourceManager.GetString("Web.Viewer.AlertView.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Animate.
        /// </summary>
        internal static string Web_Viewer_AnimateCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.AnimateCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Animation.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Current Position.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_CurrentPosition {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.CurrentPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Frequency (seconds):.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_Frequency {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.Frequency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Play options.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_PlayOptions {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.PlayOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Play Time (seconds):.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_PlayTime {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.PlayTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Seconds.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_Seconds {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Interval.
        /// </summary>
        internal static string Web_Viewer_AnnimationDialog_TimeInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.AnnimationDialog.TimeInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Accepted.
        /// </summary>
        internal static string Web_Viewer_ANovaControl_Accepted {
            get {
                return ResourceManager.GetString("Web.Viewer.ANovaControl.Accepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на at the.
        /// </summary>
        internal static string Web_Viewer_ANovaControl_AtThe {
            get {
                return ResourceManager.GetString("Web.Viewer.ANovaControl.AtThe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на F-Statistic.
        /// </summary>
        internal static string Web_Viewer_ANovaControl_FStatistic {
            get {
                return ResourceManager.GetString("Web.Viewer.ANovaControl.FStatistic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Is.
        /// </summary>
        internal static string Web_Viewer_ANovaControl_Is {
            get {
                return ResourceManager.GetString("Web.Viewer.ANovaControl.Is", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rejected.
        /// </summary>
        internal static string Web_Viewer_ANovaControl_Rejected {
            get {
                return ResourceManager.GetString("Web.Viewer.ANovaControl.Rejected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bookmarks for Workspace.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Add to Browser.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_AddBookmarkToBrowser {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.AddBookmarkToBrowser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Add current.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_AddCurrent {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.AddCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bookmark Name.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_BookmarkName {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.BookmarkName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed to add a bookmark..
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_CouldNotAddBookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.CouldNotAddBookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed to delete a bookmark..
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_CouldNotDeleteBookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.CouldNotDeleteBookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed to rename a bookmark..
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_CouldNotRenameBookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.CouldNotRenameBookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed to save a bookmark..
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_CouldNotSaveBookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.CouldNotSaveBookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Edit {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Author.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Grid_Author {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Grid.Author", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bookmark.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Grid_Bookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Grid.Bookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Grid_Date {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Grid.Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Preview.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Grid_Preview {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Grid.Preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Open.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_OpenBookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.OpenBookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Open in New Window.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_OpenBookmarkInNewWindow {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.OpenBookmarkInNewWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Send.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Send {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Share.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Share {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Share", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unshare.
        /// </summary>
        internal static string Web_Viewer_BookmarkDialog_Unshare {
            get {
                return ResourceManager.GetString("Web.Viewer.BookmarkDialog.Unshare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel.
        /// </summary>
        internal static string Web_Viewer_BusyIndicator_Cancel {
            get {
                return ResourceManager.GetString("Web.Viewer.BusyIndicator.Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Please, wait....
        /// </summary>
        internal static string Web_Viewer_BusyIndicator_Hide {
            get {
                return ResourceManager.GetString("Web.Viewer.BusyIndicator.Hide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Refresh Component.
        /// </summary>
        internal static string Web_Viewer_BusyIndicator_Wait {
            get {
                return ResourceManager.GetString("Web.Viewer.BusyIndicator.Wait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Clear Cache.
        /// </summary>
        internal static string Web_Viewer_ClearCacheCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ClearCacheCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component.
        /// </summary>
        internal static string Web_Viewer_ComponentMenu {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Components Validation Result.
        /// </summary>
        internal static string Web_Viewer_ComponentsValidationResult {
            get {
                return ResourceManager.GetString("Web_Viewer_ComponentsValidationResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Records and messages.
        /// </summary>
        internal static string Web_Viewer_ComponentType_AlertMessagesGrid {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.AlertMessagesGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metrics and alerts.
        /// </summary>
        internal static string Web_Viewer_ComponentType_AlertsGrid {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.AlertsGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Area.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Area {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Bar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Bar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bubble.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Bubble {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Bubble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Button.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Button {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Candle Stick Chart.
        /// </summary>
        internal static string Web_Viewer_ComponentType_CandleStick {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.CandleStick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Chart.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Chart {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Chart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Chart with Range.
        /// </summary>
        internal static string Web_Viewer_ComponentType_ChartWithRange {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.ChartWithRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No description (CombineChart).
        /// </summary>
        internal static string Web_Viewer_ComponentType_CombineChart {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.CombineChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dial Gauge.
        /// </summary>
        internal static string Web_Viewer_ComponentType_DialGauge {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.DialGauge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Doughnut.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Doughnut {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Doughnut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Driver.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Driver {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Driver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Driver.
        /// </summary>
        internal static string Web_Viewer_ComponentType_EntityDriver {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.EntityDriver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Folder.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Folder {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Global Filters.
        /// </summary>
        internal static string Web_Viewer_ComponentType_GlobalFilters {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.GlobalFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Group Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_GroupBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.GroupBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_HorizontalBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.HorizontalBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Group Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_HorizontalGroupBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.HorizontalGroupBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Bar with Range.
        /// </summary>
        internal static string Web_Viewer_ComponentType_HorizontalRangeBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.HorizontalRangeBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Stacked Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_HorizontalStackedBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.HorizontalStackedBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Stacked Bar 100%.
        /// </summary>
        internal static string Web_Viewer_ComponentType_HorizontalStackedBar100 {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.HorizontalStackedBar100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Static Image.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Image {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Label.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Label {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Language Selection.
        /// </summary>
        internal static string Web_Viewer_ComponentType_LanguageSelection {
            get {
                return ResourceManager.GetString("Web_Viewer_ComponentType_LanguageSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Line Chart.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Line {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Linear Gauge.
        /// </summary>
        internal static string Web_Viewer_ComponentType_LinearGauge {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.LinearGauge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Log Viewer.
        /// </summary>
        internal static string Web_Viewer_ComponentType_LogViewer {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.LogViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Map With Bubbles.
        /// </summary>
        internal static string Web_Viewer_ComponentType_MapBubble {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.MapBubble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Map With Gradient Bubbles.
        /// </summary>
        internal static string Web_Viewer_ComponentType_MapGradientBubble {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.MapGradientBubble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Map with Pins.
        /// </summary>
        internal static string Web_Viewer_ComponentType_MapPin {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.MapPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record Marker Grid.
        /// </summary>
        internal static string Web_Viewer_ComponentType_MarkerGrid {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.MarkerGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Menu.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Menu {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Menu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric Grid.
        /// </summary>
        internal static string Web_Viewer_ComponentType_MetricGrid {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.MetricGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Pareto.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Pareto {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Pareto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Pie.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Pie {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Pie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Range.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Range {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Range Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_RangeBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.RangeBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record Form.
        /// </summary>
        internal static string Web_Viewer_ComponentType_RecordForm {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.RecordForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record Grid.
        /// </summary>
        internal static string Web_Viewer_ComponentType_RecordGrid {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.RecordGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record Time.
        /// </summary>
        internal static string Web_Viewer_ComponentType_RecordTime {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.RecordTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Regression.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Regression {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Regression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Report.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Report {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reports.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Reports {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Report Self Subscription.
        /// </summary>
        internal static string Web_Viewer_ComponentType_ReportSelfSubscription {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.ReportSelfSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scatter.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Scatter {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Scatter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scatter Chart.
        /// </summary>
        internal static string Web_Viewer_ComponentType_ScatterChart {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.ScatterChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Search Panel.
        /// </summary>
        internal static string Web_Viewer_ComponentType_SearchPanel {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.SearchPanel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sparkline.
        /// </summary>
        internal static string Web_Viewer_ComponentType_SparkLine {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.SparkLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Splines.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Spline {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Spline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Spline Area.
        /// </summary>
        internal static string Web_Viewer_ComponentType_SplineArea {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.SplineArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Spline Range.
        /// </summary>
        internal static string Web_Viewer_ComponentType_SplineRange {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.SplineRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Area.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedArea {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked area 100%.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedArea100 {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedArea100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Bar.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedBar {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Bar 100%.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedBar100 {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedBar100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Line.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedLine {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Spline.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedSpline {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedSpline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Spline Area.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedSplineArea {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedSplineArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked spline area 100%.
        /// </summary>
        internal static string Web_Viewer_ComponentType_StackedSplineArea100 {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.StackedSplineArea100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stick.
        /// </summary>
        internal static string Web_Viewer_ComponentType_Stick {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.Stick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Driver.
        /// </summary>
        internal static string Web_Viewer_ComponentType_TimeDriver {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.TimeDriver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Window.
        /// </summary>
        internal static string Web_Viewer_ComponentType_TimeWindow {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.TimeWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Traffic Light Gauge.
        /// </summary>
        internal static string Web_Viewer_ComponentType_TrafficLight {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.TrafficLight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Tree Map.
        /// </summary>
        internal static string Web_Viewer_ComponentType_TreeMap {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.TreeMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Common View.
        /// </summary>
        internal static string Web_Viewer_ComponentType_View {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на View holder.
        /// </summary>
        internal static string Web_Viewer_ComponentType_ViewHolder {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentType.ViewHolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на New Component.
        /// </summary>
        internal static string Web_Viewer_ComponentTypeCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ComponentTypeCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Copy Data.
        /// </summary>
        internal static string Web_Viewer_CopyComponentDataCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.CopyComponentDataCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Selected Cell.
        /// </summary>
        internal static string Web_Viewer_CopyComponentType_SelectedCell {
            get {
                return ResourceManager.GetString("Web.Viewer.CopyComponentType.SelectedCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Selected Row.
        /// </summary>
        internal static string Web_Viewer_CopyComponentType_SelectedRow {
            get {
                return ResourceManager.GetString("Web.Viewer.CopyComponentType.SelectedRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t load view {0}..
        /// </summary>
        internal static string Web_Viewer_CouldNotFindView {
            get {
                return ResourceManager.GetString("Web.Viewer.CouldNotFindView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Create Marker.
        /// </summary>
        internal static string Web_Viewer_CreateMarkerCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.CreateMarkerCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel.
        /// </summary>
        internal static string Web_Viewer_Dialog_Cancel {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Data for view {0} is ready.
        ///Would you like to load it?.
        /// </summary>
        internal static string Web_Viewer_Dialog_ConfimDataLoad {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.ConfimDataLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Details.
        /// </summary>
        internal static string Web_Viewer_Dialog_Details {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hide details.
        /// </summary>
        internal static string Web_Viewer_Dialog_Groups {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Next.
        /// </summary>
        internal static string Web_Viewer_Dialog_Next {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ok.
        /// </summary>
        internal static string Web_Viewer_Dialog_Ok {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Previous.
        /// </summary>
        internal static string Web_Viewer_Dialog_Prev {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Prev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reason.
        /// </summary>
        internal static string Web_Viewer_Dialog_Reason {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Reason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Remove.
        /// </summary>
        internal static string Web_Viewer_Dialog_Remove {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.Remove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unhandled Client Side Exception.
        /// </summary>
        internal static string Web_Viewer_Dialog_UnhandledException {
            get {
                return ResourceManager.GetString("Web.Viewer.Dialog.UnhandledException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sort.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_Sort {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.Sort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sort By.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortBy {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ascending.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortDirection_Ascending {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortDirection.Ascending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Descending.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortDirection_Descending {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortDirection.Descending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на None.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortDirection_None {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortDirection.None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sort Order.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortOrder {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на By dimension Id.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortOrder_ByDimensionId {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortOrder.ByDimensionId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на By dimension name.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortOrder_ByDimensionName {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortOrder.ByDimensionName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на By series Id.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortOrder_BySeriesId {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortOrder.BySeriesId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на None.
        /// </summary>
        internal static string Web_Viewer_DimensionSort_SortOrder_None {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionSort.SortOrder.None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Areas.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Areas {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Areas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bars.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Bars {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Bars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Breakdown.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Breakdown {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Breakdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bubbles.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Bubbles {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Bubbles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Columns.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Columns {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Columns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dials.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Dials {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Dials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Geo Code.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_GeoCode {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.GeoCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Groups.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Groups {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Bars.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_HorizontalBars {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.HorizontalBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Stacked Bars.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_HorizontalStackedBars {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.HorizontalStackedBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Horizontal Stacked Bars 100%.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_HorizontalStackedBars100 {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.HorizontalStackedBars100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Items.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Items {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Lines.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Lines {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Lines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &amp;lt;Not defined&amp;gt;.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_None {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Pins.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Pins {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Pins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Records.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Records {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Records", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rows.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Rows {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Rows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sparkline.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_SparkLine {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.SparkLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Spline Areas.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_SplineAreas {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.SplineAreas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Splines.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Splines {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Splines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Areas.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedAreas {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedAreas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Areas 100%.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedAreas100 {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedAreas100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Bars.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedBars {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Bars 100%.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedBars100 {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedBars100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Lines.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedLines {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Spline Area 100%.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedSplineArea100 {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedSplineArea100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Spline Areas.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedSplineAreas {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedSplineAreas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Stacked Splines.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_StackedSplines {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.StackedSplines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на X-Axis.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Xaxis {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Xaxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Y-Axis.
        /// </summary>
        internal static string Web_Viewer_DimensionTitle_Yaxis {
            get {
                return ResourceManager.GetString("Web.Viewer.DimensionTitle.Yaxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Advanced.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Advanced {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Advanced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на All.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_All {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Basic.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Basic {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Basic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Break Down By.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_BreakDownBy {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.BreakDownBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Drill Down.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_DialogHeader {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.DialogHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Display As.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_DisplayAs {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.DisplayAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Display Options.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_DisplayOptions {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.DisplayOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Filter options.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_FilterOptions {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.FilterOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Limit To.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_LimitTo {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.LimitTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reset.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Reset {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Selected.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Selected {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Series.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Series {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Series", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time.
        /// </summary>
        internal static string Web_Viewer_DrillDownDialog_Time {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownDialog.Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bottom.
        /// </summary>
        internal static string Web_Viewer_DrillDownFilter_Bottom {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownFilter.Bottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Use filter for Dimensions.
        /// </summary>
        internal static string Web_Viewer_DrillDownFilter_BySeries {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownFilter.BySeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Top.
        /// </summary>
        internal static string Web_Viewer_DrillDownFilter_Top {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownFilter.Top", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Use filter for.
        /// </summary>
        internal static string Web_Viewer_DrillDownFilter_UseFilterFor {
            get {
                return ResourceManager.GetString("Web.Viewer.DrillDownFilter.UseFilterFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ends with.
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedFilter_EndsWith {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedFilter.EndsWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Includes.
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedFilter_Includes {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedFilter.Includes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Match case.
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedFilter_MatchCase {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedFilter.MatchCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attribute values beginning with:.
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedFilter_Search {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedFilter.Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Starts from.
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedFilter_StartsFrom {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedFilter.StartsFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (All).
        /// </summary>
        internal static string Web_Viewer_Driver_AdvancedList_All {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.AdvancedList.All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Custom filter.
        /// </summary>
        internal static string Web_Viewer_Driver_DropDown_CustomFilter {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.DropDown.CustomFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attribute Values:.
        /// </summary>
        internal static string Web_Viewer_Driver_DropDown_CustomFilter_ValuesText {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.DropDown.CustomFilter.ValuesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Set.
        /// </summary>
        internal static string Web_Viewer_Driver_DropDown_Set {
            get {
                return ResourceManager.GetString("Web.Viewer.Driver.DropDown.Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Critical.
        /// </summary>
        internal static string Web_Viewer_EAlertSeverityType_Critical {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertSeverityType.Critical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Important.
        /// </summary>
        internal static string Web_Viewer_EAlertSeverityType_Important {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertSeverityType.Important", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Informational.
        /// </summary>
        internal static string Web_Viewer_EAlertSeverityType_Informational {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertSeverityType.Informational", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Correlated.
        /// </summary>
        internal static string Web_Viewer_EAlertStatus_Correlated {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertStatus.Correlated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Created.
        /// </summary>
        internal static string Web_Viewer_EAlertStatus_Created {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertStatus.Created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Resolved.
        /// </summary>
        internal static string Web_Viewer_EAlertStatus_Resolved {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertStatus.Resolved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric.
        /// </summary>
        internal static string Web_Viewer_EAlertType_Metric {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertType.Metric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Process.
        /// </summary>
        internal static string Web_Viewer_EAlertType_Process {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertType.Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record.
        /// </summary>
        internal static string Web_Viewer_EAlertType_Record {
            get {
                return ResourceManager.GetString("Web.Viewer.EAlertType.Record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на AND.
        /// </summary>
        internal static string Web_Viewer_EFilterType_And {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.And", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Between.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Between {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Between", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ends.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Ends {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Ends", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Equal.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Equal {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Equal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Equals ignore case.
        /// </summary>
        internal static string Web_Viewer_EFilterType_EqualsIgnoreCase {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.EqualsIgnoreCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Greater.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Greater {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Greater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Greater or Equal.
        /// </summary>
        internal static string Web_Viewer_EFilterType_GreaterOrEqual {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.GreaterOrEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Includes.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Includes {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Includes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not Null.
        /// </summary>
        internal static string Web_Viewer_EFilterType_IsNotNull {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.IsNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Null.
        /// </summary>
        internal static string Web_Viewer_EFilterType_IsNull {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.IsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Less.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Less {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Less", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Less or Equal.
        /// </summary>
        internal static string Web_Viewer_EFilterType_LessOrEqual {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.LessOrEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Like.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Like {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Like", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not Equal.
        /// </summary>
        internal static string Web_Viewer_EFilterType_NotEqual {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.NotEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OR.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Or {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Or", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Starts.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Starts {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Starts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown.
        /// </summary>
        internal static string Web_Viewer_EFilterType_Unknown {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Where In.
        /// </summary>
        internal static string Web_Viewer_EFilterType_WhereIn {
            get {
                return ResourceManager.GetString("Web.Viewer.EFilterType.WhereIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 day.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Day1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Day1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Default.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Default {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Default", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 hour.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Hour1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Hour1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 12 hours.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Hour12 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Hour12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 3 hour.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Hour3 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Hour3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 6 hours.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Hour6 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Hour6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 minute.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Minute1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Minute1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 15 minutes.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Minute15 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Minute15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 30 minutes.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Minute30 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Minute30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 5 minutes.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Minute5 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Minute5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 month.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Month1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Month1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 quarter.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Quarter1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Quarter1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 second.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Second1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Second1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 30 seconds.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Second30 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Second30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 week.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Week1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Week1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 year.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Year1 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Year1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 10 years.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Years10 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Years10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 3 years.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Years3 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Years3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 5 years.
        /// </summary>
        internal static string Web_Viewer_ETimeInterval_Years5 {
            get {
                return ResourceManager.GetString("Web.Viewer.ETimeInterval.Years5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Save To Image.
        /// </summary>
        internal static string Web_Viewer_ExportToImageCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ExportToImageCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dimension.
        /// </summary>
        internal static string Web_Viewer_GlobalFilters_Dimension {
            get {
                return ResourceManager.GetString("Web.Viewer.GlobalFilters.Dimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Group.
        /// </summary>
        internal static string Web_Viewer_GlobalFilters_Group {
            get {
                return ResourceManager.GetString("Web.Viewer.GlobalFilters.Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value.
        /// </summary>
        internal static string Web_Viewer_GlobalFilters_Value {
            get {
                return ResourceManager.GetString("Web.Viewer.GlobalFilters.Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Active.
        /// </summary>
        internal static string Web_Viewer_Grid_Active {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Apply.
        /// </summary>
        internal static string Web_Viewer_Grid_Apply {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Export to excel.
        /// </summary>
        internal static string Web_Viewer_Grid_ExportToExcel {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.ExportToExcel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Filter.
        /// </summary>
        internal static string Web_Viewer_Grid_Filter {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Filter Conditions.
        /// </summary>
        internal static string Web_Viewer_Grid_FilterConditions {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.FilterConditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Grid column.
        /// </summary>
        internal static string Web_Viewer_Grid_FilterConditions_ColumnMetric {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.FilterConditions.ColumnMetric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Condition.
        /// </summary>
        internal static string Web_Viewer_Grid_FilterConditions_Condition {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.FilterConditions.Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value.
        /// </summary>
        internal static string Web_Viewer_Grid_FilterConditions_Value {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.FilterConditions.Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No Data!.
        /// </summary>
        internal static string Web_Viewer_Grid_NoDataSeries {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.NoDataSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not Implemented.
        /// </summary>
        internal static string Web_Viewer_Grid_NotImplemented {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.NotImplemented", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No Wrap.
        /// </summary>
        internal static string Web_Viewer_Grid_NoWrap {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.NoWrap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reset.
        /// </summary>
        internal static string Web_Viewer_Grid_Reset {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Records.
        /// </summary>
        internal static string Web_Viewer_Grid_TotalAmount {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.TotalAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Wrap.
        /// </summary>
        internal static string Web_Viewer_Grid_Wrap {
            get {
                return ResourceManager.GetString("Web.Viewer.Grid.Wrap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hide Data.
        /// </summary>
        internal static string Web_Viewer_HideDataCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.HideDataCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hide Data Point.
        /// </summary>
        internal static string Web_Viewer_HideDataPointCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.HideDataPointCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hide Series.
        /// </summary>
        internal static string Web_Viewer_HideSeriesCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.HideSeriesCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Information.
        /// </summary>
        internal static string Web_Viewer_InfoCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.InfoCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на View Information.
        /// </summary>
        internal static string Web_Viewer_InformationDialog {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Conditions.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Conditions {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Conditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Data Series.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_DataSeries {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.DataSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dim..
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Dimension {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Dimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dim2..
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Dimension2 {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Dimension2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Display.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Display {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Filters.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Filters {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Filters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Group.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Group {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Metric {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Metric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Record.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Record {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Series.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Series {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Series", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Interval.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_TimeInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.TimeInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на TT.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_TT {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.TT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Web_Viewer_InformationDialog_Type {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationDialog.Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sort Events.
        /// </summary>
        internal static string Web_Viewer_InformationWindow_SortEvents {
            get {
                return ResourceManager.GetString("Web.Viewer.InformationWindow.SortEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Details.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Details {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bookmark:.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Details_Bookmark {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Details.Bookmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Create.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Details_Create {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Details.Create", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text..
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Details_Text {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Details.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на URL:.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Details_URL {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Details.URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Marker.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Header {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Importance:.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerImportance {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerImportance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на High.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerImportance_High {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerImportance.High", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Low.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerImportance_Low {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerImportance.Low", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Medium.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerImportance_Medium {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerImportance.Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Marker Type:.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerType {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Alert.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerType_Alert {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerType.Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Info.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerType_Info {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerType.Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Issue.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_MarkerType_Issue {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.MarkerType.Issue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scope.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Scope {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Scope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dimensions.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Scope_Dimensions {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Scope.Dimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Metric.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Scope_Metric {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Scope.Metric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Scope_Time {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Scope.Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Visibility:.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Visibility {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Visibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Personal.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Visibility_Personal {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Visibility.Personal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Public.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Visibility_Public {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Visibility.Public", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Roles.
        /// </summary>
        internal static string Web_Viewer_MarkerDialog_Visibility_Roles {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerDialog.Visibility.Roles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Marker Filter.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can create marker.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_CanCreateMarker {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.CanCreateMarker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Importance from.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_ImportanceFrom {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.ImportanceFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Marker Types.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_MarkerTypes {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.MarkerTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (All).
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_MarkerTypes_All {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.MarkerTypes.All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Roll up markers.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_RollUpMarkers {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.RollUpMarkers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Visibility.
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_Visibility {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.Visibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (All).
        /// </summary>
        internal static string Web_Viewer_MarkerFilter_Visibility_All {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerFilter.Visibility.All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Author.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Author {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Author", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Date {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error getting Dimension filter. Metric and Time results wones&apos;t be valid..
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_ErrorGettingDimensionFilter {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.ErrorGettingDimensionFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Importance.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Importance {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Importance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scope.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Scope {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Scope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Text {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Type {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Visibility.
        /// </summary>
        internal static string Web_Viewer_MarkerGrid_Visibility {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerGrid.Visibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Close {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Delete {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Edit {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Author.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Grid_Author {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Grid.Author", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Grid_Text {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Grid.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Type.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_Grid_Type {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.Grid.Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на See more details for this marker.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_SeeMoreDetails {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.SeeMoreDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на This is marker on {0}.
        /// </summary>
        internal static string Web_Viewer_MarkerPanel_ThisIsMarker {
            get {
                return ResourceManager.GetString("Web.Viewer.MarkerPanel.ThisIsMarker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No Data.
        /// </summary>
        internal static string Web_Viewer_NoData {
            get {
                return ResourceManager.GetString("Web.Viewer.NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на View is not available or was removed.
        /// </summary>
        internal static string Web_Viewer_NoView {
            get {
                return ResourceManager.GetString("Web.Viewer.NoView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (All).
        /// </summary>
        internal static string Web_Viewer_PivotHeader_All {
            get {
                return ResourceManager.GetString("Web.Viewer.PivotHeader.All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Do Analysis of.
        /// </summary>
        internal static string Web_Viewer_Regression_AnalyzeMetric {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.AnalyzeMetric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Maximum time lag (minutes).
        /// </summary>
        internal static string Web_Viewer_Regression_MaximumTimeLag {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.MaximumTimeLag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Interval is not defined..
        /// </summary>
        internal static string Web_Viewer_Regression_NoTimeInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.NoTimeInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Regression Parameters.
        /// </summary>
        internal static string Web_Viewer_Regression_RegressionParameters {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.RegressionParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Run analysis.
        /// </summary>
        internal static string Web_Viewer_Regression_RunAnalysis {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.RunAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Breakdown.
        /// </summary>
        internal static string Web_Viewer_Regression_TimeBreakdown {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.TimeBreakdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Interval.
        /// </summary>
        internal static string Web_Viewer_Regression_TimeInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.TimeInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Use Dimension.
        /// </summary>
        internal static string Web_Viewer_Regression_UseDimension {
            get {
                return ResourceManager.GetString("Web.Viewer.Regression.UseDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reset Component.
        /// </summary>
        internal static string Web_Viewer_ResetCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ResetCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Roles.
        /// </summary>
        internal static string Web_Viewer_Roles {
            get {
                return ResourceManager.GetString("Web.Viewer.Roles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Clear.
        /// </summary>
        internal static string Web_Viewer_SearchPanel_Clear {
            get {
                return ResourceManager.GetString("Web.Viewer.SearchPanel.Clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No filter.
        /// </summary>
        internal static string Web_Viewer_SearchPanel_NoFilter {
            get {
                return ResourceManager.GetString("Web.Viewer.SearchPanel.NoFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Set.
        /// </summary>
        internal static string Web_Viewer_SearchPanel_Set {
            get {
                return ResourceManager.GetString("Web.Viewer.SearchPanel.Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Share Workspace.
        /// </summary>
        internal static string Web_Viewer_ShareDialog {
            get {
                return ResourceManager.GetString("Web.Viewer.ShareDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Access right.
        /// </summary>
        internal static string Web_Viewer_ShareDialog_AccessRight {
            get {
                return ResourceManager.GetString("Web.Viewer.ShareDialog.AccessRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Read.
        /// </summary>
        internal static string Web_Viewer_ShareDialog_Read {
            get {
                return ResourceManager.GetString("Web.Viewer.ShareDialog.Read", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unshare.
        /// </summary>
        internal static string Web_Viewer_ShareDialog_Unshare {
            get {
                return ResourceManager.GetString("Web.Viewer.ShareDialog.Unshare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Write.
        /// </summary>
        internal static string Web_Viewer_ShareDialog_Write {
            get {
                return ResourceManager.GetString("Web.Viewer.ShareDialog.Write", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Cluster Analysis.
        /// </summary>
        internal static string Web_Viewer_ShowClusterAnalysis {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowClusterAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Colored Cells.
        /// </summary>
        internal static string Web_Viewer_ShowColoredCells {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowColoredCells", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Counts.
        /// </summary>
        internal static string Web_Viewer_ShowCounts {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowCounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Data Labels.
        /// </summary>
        internal static string Web_Viewer_ShowDataLabelsCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowDataLabelsCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show F-Statistic.
        /// </summary>
        internal static string Web_Viewer_ShowFStatistic {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowFStatistic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Markers.
        /// </summary>
        internal static string Web_Viewer_ShowMarkersCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowMarkersCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Mean Line.
        /// </summary>
        internal static string Web_Viewer_ShowMeanLine {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowMeanLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Median Line.
        /// </summary>
        internal static string Web_Viewer_ShowMedianLine {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowMedianLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Pivot Table.
        /// </summary>
        internal static string Web_Viewer_ShowPivotTable {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowPivotTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Standard Deviations.
        /// </summary>
        internal static string Web_Viewer_ShowStandardDeviations {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowStandardDeviations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show Undefined.
        /// </summary>
        internal static string Web_Viewer_ShowUndefinedBreakdownCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ShowUndefinedBreakdownCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Statistics.
        /// </summary>
        internal static string Web_Viewer_Statistics {
            get {
                return ResourceManager.GetString("Web.Viewer.Statistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Tear Off.
        /// </summary>
        internal static string Web_Viewer_TearOffCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.TearOffCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Window.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Control {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Time Window.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_Cancel {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на From.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_From {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.From", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No selection..
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_NoSelection {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.NoSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Selected interval:.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_SelectedInterval {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.SelectedInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Set.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_Set {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на To.
        /// </summary>
        internal static string Web_Viewer_TimeWindowSettings_Dialog_To {
            get {
                return ResourceManager.GetString("Web.Viewer.TimeWindowSettings.Dialog.To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Validate Components.
        /// </summary>
        internal static string Web_Viewer_ValidateComponentsCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ValidateComponentsCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Zoom.
        /// </summary>
        internal static string Web_Viewer_ZoomCommand {
            get {
                return ResourceManager.GetString("Web.Viewer.ZoomCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Use by default.
        /// </summary>
        internal static string Web_WorkspaceBrowser_UseByDefaultLabel {
            get {
                return ResourceManager.GetString("Web.WorkspaceBrowser.UseByDefaultLabel", resourceCulture);
            }
        }
    }
}
