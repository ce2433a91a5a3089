/*
 * Holds document category names as compile-time constants, so they can serve as case labels and as
 * the values of other constants, as UpdateTypes does. Each value comes from nameof and is exactly
 * the member's identifier, so renaming a member also changes the string that is compared with the
 * documents' Category.
 */
namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Document categories (Descriptor.Category) the XML update steps select documents by; each
    /// value is the category's name.
    /// </summary>
    public static class CategoryDocument
    {
        public const string Calendar = nameof(Calendar);
        public const string Company = nameof(Company);
        public const string Component = nameof(Component);
        public const string Constant = nameof(Constant);
        public const string DataCachingAccelerator = nameof(DataCachingAccelerator);
        public const string DataSource = nameof(DataSource);
        public const string ExecutionPlan = nameof(ExecutionPlan);
        /// <summary>
        /// The FileProvider names are separate categories that only share a prefix; matching on one
        /// does not select the others.
        /// </summary>
        public const string FileProviderBatch = nameof(FileProviderBatch);
        public const string FileProviderDownloaderCompany = nameof(FileProviderDownloaderCompany);
        public const string FileProviderDownloaderServer = nameof(FileProviderDownloaderServer);
        public const string FileProviderDownloaderTask = nameof(FileProviderDownloaderTask);
        public const string FileProviderItem = nameof(FileProviderItem);
        public const string FileProviderTemplate = nameof(FileProviderTemplate);
        public const string FilterPeerGroup = nameof(FilterPeerGroup);
        /// <summary>
        /// Each Metric name is its own category, so a step that handles metrics must list every
        /// kind it needs.
        /// </summary>
        public const string Metric = nameof(Metric);
        public const string MetricAlert = nameof(MetricAlert);
        public const string MetricDerived = nameof(MetricDerived);
        public const string MetricGroup = nameof(MetricGroup);
        public const string MetricOlap = nameof(MetricOlap);
        public const string MetricOnDemand = nameof(MetricOnDemand);
        public const string MetricPool = nameof(MetricPool);
        public const string MetricPreProcessed = nameof(MetricPreProcessed);
        public const string MetricProcess = nameof(MetricProcess);
        public const string MetricStandard = nameof(MetricStandard);
        /// <summary>
        /// OlapMetricDocument and MetricOlap are two different category strings.
        /// </summary>
        public const string OlapMetricDocument = nameof(OlapMetricDocument);
        public const string Parameter = nameof(Parameter);
        public const string Process = nameof(Process);
        public const string ProcessAlert = nameof(ProcessAlert);
        public const string ProcessFilterDefinition = nameof(ProcessFilterDefinition);
        public const string Record = nameof(Record);
        public const string RecordAlert = nameof(RecordAlert);
        public const string Regression = nameof(Regression);
        public const string Report = nameof(Report);
        public const string SolutionConfigDocument = nameof(SolutionConfigDocument);
        public const string TitleColors = nameof(TitleColors);
        public const string TranslationTable = nameof(TranslationTable);
        public const string View = nameof(View);
    }
}
