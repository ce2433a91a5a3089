/*
 * Builds the subject line and the HTML body of a report e-mail for a test run session. CreateBody
 * pairs each current test run with the expected run of the same test case and sorts the pairs by
 * status and path. It then fills a bracket-tag template in three steps: the repeat block is cut
 * out and filled once per row, that row text and the session values are put into the main
 * template, and whitespace-only lines are stripped. Optional regions whose value is empty are
 * dropped during filling. The nested Tags class both writes the markers into the template and
 * parses them back, so tag names must match the keys of the value dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;


namespace IxbeDor.Insight.DataProcessing.TestProject {
  static partial class EMailGenerating {

    #region Tags

    /// <summary>
    /// Each tag name is used inside a template marker such as [ProjectName] and as a key of the
    /// value dictionaries, so a rename here changes both sides; names must not contain ?, # or /,
    /// which Tags.GetTagName strips out.
    /// </summary>
    private const string ProjectNameTag = "ProjectName";

    private const string SessionNameTag = "SessionName";

    private const string SessionDateTag = "SessionDate";

    private const string SessionRunTimeTag = "SessionRunTime";

    private const string TestRunsTimeTag = "TestRunsRunTime";

    private const string ExpectedTestRunsTimeTag = "ExpectedTestRunsTime";

    private const string TestRunsTimeDifferenceTag = "TestRunsTimeDifference";

    private const string InsightVersionTag = "InsightVersion";

    private const string AnalyticProjectVersionTag = "AnalyticProjectVersion";

    private const string CasesCountTag = "CasesCount";

    private const string PassedCasesCountTag = "PassedCasesCount";

    private const string FailedCasesCountTag = "FailedCasesCount";

    private const string SkippedCasesCountTag = "SkippedCasesCount";

    private const string IdenticalCasesCountTag = "IdenticalCasesCount";

    private const string DifferentCasesCountTag = "DifferentCasesCount";

    private const string ErrorOccurredCasesCountTag = "ErrorOccurredCasesCount";

    private const string MissingCasesCountTag = "MissingCasesCount";

    private const string ExpectedChangedCasesCountTag = "ExpectedChangedCasesCount";

    private const string SkippedCasesColorTag = "SkippedCasesColor";

    private const string IdenticalCasesColorTag = "IdenticalCasesColor";

    private const string DifferentCasesColorTag = "DifferentCasesColor";

    private const string ErrorOccurredCasesColorTag = "ErrorOccurredCasesColor";

    private const string MissingCasesColorTag = "MissingCasesColor";

    private const string ExpectedChangedCasesColorTag = "ExpectedChangedColor";

    private const string TestRunViewWithComponentTag = "TestRunViewWithComponent";

    private const string TestRunComponentPathTag = "TestRunComponentPath";

    private const string TestRunComponentTitleTag = "TestRunComponentTitle";

    private const string TestRunTypeTag = "TestRunType";

    private const string TestRunRequestTimeTag = "TestRunRequestTime";

    private const string TestRunExpectedRequestTimeTag = "TestRunExpectedRequestTime";

    private const string TestRunRequestTimeDifferenceTag = "TestRunRequestTimeDifference";

    private const string TestRunStatusTag = "TestRunStatus";

    private const string TestRunStatusColorTag = "TestRunStatusColor";

    private const string TestRunCommentTag = "TestRunComment";

    private const string TestRunsTag = "TestRuns";

    private const string RowParityTag = "RowParity";

    #endregion

    #region Static fields

    /// <summary>
    /// Status words placed at the end of the subject line by FormatSessionStatus.
    /// </summary>
    private const string SessionSuccessStatus = "Succeed";

    private const string SessionFailedStatus = "Failed";

    /// <summary>
    /// Colors for the status cells of run rows and for the session count cells; they are inserted
    /// as CSS values, either hex codes or color names.
    /// </summary>
    private const string IdenticalTestRunColor = "#77A22E";

    private const string DifferentTestRunColor = "#ED1E24";

    private const string ErrorOccurredTestRunColor = "#B42222";

    private const string MissingTestRunColor = "#FF7FE3";

    private const string SkippedTestRunColor = "Gray";

    private const string ExpectedChangedTestRunColor = "#FB8700";

    /// <summary>
    /// Used for a zero percentage difference and for a comparison that FormatTestRunStatusColor
    /// does not list.
    /// </summary>
    private const string DefaultTextColor = "Black";

    /// <summary>
    /// A positive duration difference (slower) is shown in SlowerTestRunColor, a negative one in
    /// FasterTestRunColor.
    /// </summary>
    private const string FasterTestRunColor = "Green";

    private const string SlowerTestRunColor = "Red";

    /// <summary>
    /// Match the tr.odd and tr.even CSS classes of the body template; FormatParity gives the
    /// zero-based first row the odd class.
    /// </summary>
    private const string OddRowClass = "odd";

    private const string EvenRowClass = "even";

    #endregion

    #region Subject creation

    /// <summary>
    /// The subject uses the same project name rule as the body, and it reports failure from the
    /// session's stored statistics rather than from any run list.
    /// </summary>
    public static string CreateSubject(Project project, TestRunSession session) {
      if (project == null)
        throw new ArgumentNullException(nameof(project));
      if (session == null)
        throw new ArgumentNullException(nameof(session));
      string projectName = GetProjectName(project, session);
      bool isSuccess = IsSessionSuccess(session);
      return FormatSubject(projectName, isSuccess);
    }

    #endregion

    #region Template

    /// <summary>
    /// Multiline pattern that removes a line made only of whitespace together with the line breaks
    /// after it. Because \s also matches line breaks, one match can cover several blank lines in a
    /// row, such as those left where tags expanded to nothing.
    /// </summary>
    private static readonly Regex RemoveEmptyRowsRegex = new Regex(@"^\s+$[\r\n]*", RegexOptions.Multiline | RegexOptions.Compiled);

    #endregion

    #region Body

    /// <summary>
    /// Sort rank for rows: differences and errors come first, missing and skipped runs next, and
    /// identical runs last; ties are broken by component path in CompareTo.
    /// </summary>
    static readonly ReadOnlyDictionary<TestRunComparison, int> ComparisonOrder = new Dictionary<TestRunComparison, int> {

      { TestRunComparison.Different, 1 },

      { TestRunComparison.ErrorOccurred, 2 },

      { TestRunComparison.OriginalMissing, 3 },

      { TestRunComparison.ExpectedMissing, 4 },

      { TestRunComparison.BothMissing, 5 },

      { TestRunComparison.Skipped, 6 },

      { TestRunComparison.ExpectedChanged, 7 },

      { TestRunComparison.Identical, 8 },

    }.ToReadOnlyDictionary();

    /// <summary>
    /// Rank for rows with no comparison or one not in ComparisonOrder; it is above every listed
    /// rank, so such rows sort after identical ones.
    /// </summary>
    private static readonly int UnknownComparisonOrder = 10;

    private readonly partial struct TestRunRow : IComparable<TestRunRow> {

      public TestCaseView TestCase { get; }

      public TestRun TestRun { get; }

      public TestRun ExpectedTestRun { get; }

      public string ComponentPath { get; }

      /// <summary>
      /// Rows made by Create always have a test case, because Create rejects a view without one.
      /// </summary>
      public TestCaseKind TestCaseKind => TestCase.Kind;

      public TestRunComparison? Comparison { get; }

      public double? DurationDifference { get; }

      /// <summary>
      /// The comparison is the one stored with the test run. The duration difference is the
      /// change against the expected run as a share of the expected duration (0.25 is 25% slower)
      /// and is null without an expected run of some duration.
      /// </summary>
      private TestRunRow(TestCaseView testCase, TestRun testRun, TestRun expectedTestRun, string componentPath) {
        TestCase = testCase;
        TestRun = testRun;
        ExpectedTestRun = expectedTestRun;
        ComponentPath = componentPath;
        Comparison = testRun?.Comparison;
        // Example: a run of 0.9 s against an expected 1.2 s gives (900 − 1200) / 1200 = −0.25,
        // which is 25% faster; an expected duration of zero yields null instead of a division by
        // zero.
        DurationDifference = testRun != null && expectedTestRun != null && expectedTestRun.TotalDuration > TimeSpan.Zero
          ? (testRun.TotalDuration - expectedTestRun.TotalDuration).TotalMilliseconds / expectedTestRun.TotalDuration.TotalMilliseconds
          : (double?)null;
      }

      /// <summary>
      /// The expected view may be null, which leaves ExpectedTestRun and DurationDifference null. A
      /// missing test case throws, because TestCaseKind and the row values read it.
      /// </summary>
      public static TestRunRow Create(Project project, TestRunView testRunView, TestRunView expectedTestRunView) {
        if (testRunView == null)
          throw new ArgumentNullException(nameof(testRunView));
        if (testRunView.TestCase == null)
          throw new ArgumentException($"{nameof(testRunView)}.{nameof(testRunView.TestCase)} == null", nameof(testRunView));
        var testCase = testRunView.TestCase;
        string componentPath = GetComponentPath(project, testCase);
        return new TestRunRow(testCase, testRunView.TestRun, expectedTestRunView?.TestRun, componentPath);
      }

      /// <summary>
      /// Orders by rank in ComparisonOrder and, for equal ranks, by ordinal comparison of
      /// ComponentPath. Example: a Different row (rank 1) precedes an Identical row (rank 8), and
      /// two Identical rows are ordered by their paths.
      /// </summary>
      public int CompareTo(TestRunRow other) {
        int GetOrder(TestRunComparison? comparison) {
          return comparison == null ? UnknownComparisonOrder : ComparisonOrder.GetValueOrDefault(comparison.Value, UnknownComparisonOrder);
        }
        int my = GetOrder(Comparison);
        int other_ = GetOrder(other.Comparison);
        int c = my.CompareTo(other_);
        return c == 0 ? string.CompareOrdinal(ComponentPath, other.ComponentPath) : c;
      }

      /// <summary>
      /// Returns an empty string when the test case has no view id or storage has no path for that
      /// view. Otherwise it joins the view's document path and the component name with ::, so
      /// Reports/Main and Chart1 give Reports/Main::Chart1. A null project throws even when the
      /// result would be empty.
      /// </summary>
      private static string GetComponentPath(Project project, TestCaseView testCase) {
        if (project == null)
          throw new ArgumentNullException(nameof(project));
        if (testCase?.ViewId == null)
          return string.Empty;
        string viewPath = project.Storage.GetDocumentPath(testCase.ViewId.Value);
        return string.IsNullOrEmpty(viewPath) ? string.Empty : $"{viewPath}::{testCase.ComponentName}";
      }

    }

    /// <summary>
    /// Mutable totals for the summary table. CalculateStatistics fills it from the rows, and
    /// GetSessionValues may overwrite Total, Passed and Failed with the session's stored counts.
    /// </summary>
    private struct SessionStatistics {

      public int Total { get; set; }

      public int Passed { get; set; }

      public int Failed { get; set; }

      public int Skipped { get; set; }

      public int Identical { get; set; }

      public int ExpectedChanged { get; set; }

      public int Different { get; set; }

      public int ErrorOccurred { get; set; }

      public int Missing { get; set; }

      public TimeSpan CurrentDuration { get; set; }

      public TimeSpan ExpectedDuration { get; set; }

      /// <summary>
      /// Relative change of the summed run time against the summed expected time, or null when the
      /// expected sum is zero. Example: 10 s current and 8 s expected give 2000 / 8000 = 0.25,
      /// shown as +25%.
      /// </summary>
      public double? DurationDifference => ExpectedDuration != TimeSpan.Zero ? (CurrentDuration - ExpectedDuration).TotalMilliseconds / ExpectedDuration.TotalMilliseconds : (double?) null;

    }

    /// <summary>
    /// Rows come only from testRuns: an expected run with no current run of the same test case id
    /// is dropped, and when several expected runs share an id only the first is used. The rows
    /// always feed the summary statistics. Unless testCasesOptions is None, they also fill the run
    /// table. With None the test-runs text is empty, which removes both optional TestRuns regions.
    /// </summary>
    public static string CreateBody(Project project, TestRunSession session, IEnumerable<TestRunView> testRuns, IEnumerable<TestRunView> expectedTestRuns,
                                    TestCasesEMailOptions testCasesOptions, IFormatProvider formatProvider = null) {
      if (project == null)
        throw new ArgumentNullException(nameof(project));
      if (session == null)
        throw new ArgumentNullException(nameof(session));
      if (testRuns == null)
        throw new ArgumentNullException(nameof(testRuns));
      if (expectedTestRuns == null)
        throw new ArgumentNullException(nameof(expectedTestRuns));
      // Align test runs and expected test runs into rows
      var rows = testRuns
        .GroupJoin(
          expectedTestRuns,
          v => v.TestRun.TestCaseId,
          v => v.TestRun.TestCaseId,
          (v, e) => TestRunRow.Create(project, v, e.FirstOrDefault())
        )
        .OrderBy(r => r)
        .ToList();
      // Buld body
      var template = GetBodyTemplate();
      // Cuts the [TestRuns#]…[/TestRuns#] block out of template and leaves a [TestRuns] value
      // marker in its place; the cut block is returned keyed by tag name.
      var repeatedTemplates = ExctractRepeatedTemplates(ref template);
      // Null when the template has no such block, in which case BuildTestRunsText returns an empty
      // string.
      string testRunsTemplate = repeatedTemplates.GetValueOrDefault(TestRunsTag);
      string testCasesText = testCasesOptions != TestCasesEMailOptions.None ? BuildTestRunsText(project, testRunsTemplate, rows, formatProvider) : string.Empty;
      string projectName = GetProjectName(project, session);
      // The project name is encoded here because FillTemplate inserts values exactly as given.
      var tokens = new Dictionary<string, string> {
        { ProjectNameTag, FormatString(projectName) }
      };
      // Session and statistics values join the same dictionary. The TestRuns key then serves both
      // the [TestRuns] marker in the table body and the optional TestRuns regions, which are
      // dropped when that value is empty.
      tokens.Add(GetSessionValues(session, rows, testCasesOptions, formatProvider));
      tokens.Add(TestRunsTag, testCasesText);
      var tokensReadonly = tokens.AsReadOnly();
      // The row text built above is inserted as a value and is not scanned again for markers, so
      // brackets in the data are not read as tags.
      string content = FillTemplate(template, tokensReadonly);
      // Removes blank lines left behind by empty values, dropped regions and the line break at the
      // start of the template.
      content = RemoveEmptyRows(content);
      return content;
    }

    /// <summary>
    /// Scans only repeat markers. For an open marker it copies the text since the previous close
    /// into the result and remembers where the block starts. For a close marker it stores the text
    /// since the most recent open under the tag name and writes a [Name] marker instead. Example:
    /// a[X#]b[/X#]c yields X = b and template a[X]c. A template without repeat markers comes back
    /// unchanged with an empty dictionary.
    /// </summary>
    private static ReadOnlyDictionary<string, string> ExctractRepeatedTemplates(ref string template) {
      if (string.IsNullOrEmpty(template))
        return Sequence.EmptyReadOnlyDictionary<string, string>();
      var repeatedTemplates = new Dictionary<string, string>();
      var builder = new StringBuilder();
      int repeatStart = 0;
      int repeatEnd = 0;
      foreach (var tagData in Tags.GetTemplateTags(template)) {
        string tag = tagData.Tag;
        int index = tagData.Index;
        if (Tags.IsCloseTag(tag)) {
          string tagName = Tags.GetTagName(tag);
          repeatedTemplates[tagName] = template.Substring(repeatStart, index - repeatStart);
          builder.Append(Tags.Value(tagName));
          repeatEnd = index + tag.Length;
        }
        else {
          repeatStart = index + tag.Length;
          builder.Append(template.Substring(repeatEnd, index - repeatEnd));
        }
      }
      // Adds the text after the last close marker, or the whole template when there was no marker.
      builder.Append(template.Substring(repeatEnd));
      template = builder.ToString();
      return repeatedTemplates.AsReadOnly();
    }

    /// <summary>
    /// Returns an empty string for a missing template or for no rows, which removes the optional
    /// test-runs regions. Each row fills its own copy of the template, using its zero-based index
    /// for the parity class, and ends with a line break.
    /// </summary>
    private static string BuildTestRunsText(Project project, string template, IEnumerable<TestRunRow> testRunRows, IFormatProvider formatProvider = null) {
      if (testRunRows == null)
        throw new ArgumentNullException(nameof(testRunRows));
      var rowCollection = testRunRows.AsCollection();
      if (string.IsNullOrEmpty(template) || !rowCollection.Any())
        return string.Empty;
      var builder = new StringBuilder();
      foreach (var (row, index) in rowCollection.Select((row, index) => (row, index))) {
        var values = GetTestRunValues(project, row, index, formatProvider);
        string rowText = FillTemplate(template, values);
        builder.AppendLine(rowText);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Walks the markers in order and copies the literal text between them. A value marker becomes
    /// its dictionary value, or nothing when the key is absent. An optional open marker whose value
    /// is empty or absent starts a skipped region: text and values are dropped until the close
    /// marker of that name. Example: with A empty, x[A?]y[B]z[/A?]w gives xw; with A set it gives
    /// xy, then B's value, then zw. Markers never reach the output.
    /// </summary>
    private static string FillTemplate(string template, ReadOnlyDictionary<string, string> values) {
      var builder = new StringBuilder(); 
      int start = 0;
      var emptyTagNames = new HashSet<string>();
      foreach (var tagData in Tags.GetTags(template)) {
        string tag = tagData.Tag;
        int index = tagData.Index;
        // Literal text is kept only while no skipped region is open; the set tracks nested skipped
        // regions by name.
        if (!emptyTagNames.Any())
          builder.Append(template.Substring(start, index - start));
        string name = Tags.GetTagName(tag);
        if (Tags.IsOptionalTag(tag)) {
          string value = values.GetValueOrDefault(name, string.Empty);
          if (Tags.IsCloseTag(tag))
            emptyTagNames.Remove(name);
          else if (string.IsNullOrEmpty(value))
            emptyTagNames.Add(name);
        }
        else if (!emptyTagNames.Any()) {
          string value = values.GetValueOrDefault(name, string.Empty);
          builder.Append(value);
        }
        start = index + tag.Length;
      }
      builder.Append(template.Substring(start));
      return builder.ToString();
    }

    private static string RemoveEmptyRows(string value) {
      return RemoveEmptyRowsRegex.Replace(value, string.Empty);
    }

    /// <summary>
    /// Durations and per-comparison counts always come from the rows. Total, Passed and Failed come
    /// from the rows only when testCasesOptions is Selected; otherwise they come from the session's
    /// stored statistics, with null counts read as zero.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, string>> GetSessionValues(TestRunSession session, IEnumerable<TestRunRow> testRuns, TestCasesEMailOptions testCasesOptions,
                                                                              IFormatProvider formatProvider = null) {
      if (session == null)
        throw new ArgumentNullException(nameof(session));
      if (testRuns == null)
        throw new ArgumentNullException(nameof(testRuns));
      var statistics = CalculateStatistics(testRuns.AsCollection());
      if (testCasesOptions != TestCasesEMailOptions.Selected) {
        statistics.Total = session.Statistics.Total ?? 0;
        statistics.Passed = session.Statistics.Passed ?? 0;
        statistics.Failed = session.Statistics.Failed ?? 0;
      }
      // An empty count color leaves the cell's background-color declaration without a value, so
      // cells with a zero count get no highlight.
      return new Dictionary<string, string>(27) {
        { SessionNameTag, FormatString(session.Name) },
        { SessionDateTag, FormatDate(session.Created, formatProvider) },
        { SessionRunTimeTag, FormatDuration(session.Duration, formatProvider) },
        { TestRunsTimeTag, FormatDuration(statistics.CurrentDuration, formatProvider) },
        { ExpectedTestRunsTimeTag, FormatDuration(statistics.ExpectedDuration, formatProvider) },
        { TestRunsTimeDifferenceTag, FormatDifference(statistics.DurationDifference, formatProvider) },
        { InsightVersionTag, FormatString(session.InsightVersion) },
        { AnalyticProjectVersionTag, FormatString(session.AnalyticsVersion) },
        { CasesCountTag, FormatCount(statistics.Total, formatProvider) },
        { PassedCasesCountTag, FormatCount(statistics.Passed, formatProvider) },
        { FailedCasesCountTag, FormatCount(statistics.Failed, formatProvider) },
        { SkippedCasesCountTag, FormatCount(statistics.Skipped, formatProvider) },
        { IdenticalCasesCountTag, FormatCount(statistics.Identical, formatProvider) },
        { ExpectedChangedCasesCountTag, FormatCount(statistics.ExpectedChanged, formatProvider) },
        { DifferentCasesCountTag, FormatCount(statistics.Different, formatProvider) },
        { ErrorOccurredCasesCountTag, FormatCount(statistics.ErrorOccurred, formatProvider) },
        { MissingCasesCountTag, FormatCount(statistics.Missing, formatProvider) },
        { SkippedCasesColorTag, FormatCasesColor(statistics.Skipped, SkippedTestRunColor) },
        { IdenticalCasesColorTag, FormatCasesColor(statistics.Identical, IdenticalTestRunColor) },
        { ExpectedChangedCasesColorTag, FormatCasesColor(statistics.ExpectedChanged, ExpectedChangedTestRunColor) },
        { DifferentCasesColorTag, FormatCasesColor(statistics.Different, DifferentTestRunColor) },
        { ErrorOccurredCasesColorTag, FormatCasesColor(statistics.ErrorOccurred, ErrorOccurredTestRunColor) },
        { MissingCasesColorTag, FormatCasesColor(statistics.Missing, MissingTestRunColor) },
      };
    }

    /// <summary>
    /// Sums the run times and the expected times, with rows that have no expected run adding zero.
    /// Each row adds one to Total and one to either Passed or Failed: a run without a comparison
    /// counts as failed, and any comparison value, including Different, counts as passed. The three
    /// missing kinds share Missing, and an unlisted comparison adds to none of the per-comparison
    /// counts. Every row must carry a TestRun.
    /// </summary>
    private static SessionStatistics CalculateStatistics(IEnumerable<TestRunRow> testRuns) {
      SessionStatistics statistics = default;
      foreach (var testRun in testRuns) {
        statistics.CurrentDuration += testRun.TestRun.TotalDuration;
        statistics.ExpectedDuration += testRun.ExpectedTestRun?.TotalDuration ?? TimeSpan.Zero;
        statistics.Total++;
        switch (testRun.TestRun.Comparison) {
          case null: statistics.Failed++; break;
          default: statistics.Passed++; break;
        }
        switch (testRun.Comparison) {
          case TestRunComparison.Identical:
            statistics.Identical++;
            break;
          case TestRunComparison.Different:
            statistics.Different++;
            break;
          case TestRunComparison.ErrorOccurred:
            statistics.ErrorOccurred++;
            break;
          case TestRunComparison.OriginalMissing:
          case TestRunComparison.ExpectedMissing:
          case TestRunComparison.BothMissing:
            statistics.Missing++;
            break;
          case TestRunComparison.Skipped:
            statistics.Skipped++;
            break;
          case TestRunComparison.ExpectedChanged:
            statistics.ExpectedChanged++;
            break;
        }
      }
      return statistics;
    }

    /// <summary>
    /// Builds the values for one table row. The view and component column reads View::Component
    /// when either part is set, so a view Main with an empty component gives Main::. Strings are
    /// HTML-encoded, and the difference is markup from FormatDifference. A null index leaves the
    /// parity class empty.
    /// </summary>
    private static ReadOnlyDictionary<string, string> GetTestRunValues(Project project, TestRunRow row, int? index = default, IFormatProvider formatProvider = null) {
      if (project == null)
        throw new ArgumentNullException(nameof(project));
      var testCase = row.TestCase;
      string testRunViewWithComponent = !string.IsNullOrEmpty(testCase.ViewName) || !string.IsNullOrEmpty(testCase.ComponentName) ? $"{testCase.ViewName}::{testCase.ComponentName}" : string.Empty;
      return new Dictionary<string, string>(12) {
        { TestRunViewWithComponentTag, FormatString(testRunViewWithComponent) },
        { TestRunComponentPathTag, FormatString(row.ComponentPath) },
        { TestRunComponentTitleTag, FormatString(testCase.ComponentTitle) },
        { TestRunTypeTag, FormatTestCaseKind(row.TestCaseKind) },
        { TestRunRequestTimeTag, FormatDuration(row.TestRun.TotalDuration, formatProvider) },
        { TestRunExpectedRequestTimeTag, FormatDuration(row.ExpectedTestRun?.TotalDuration, formatProvider) },
        { TestRunRequestTimeDifferenceTag, FormatDifference(row.DurationDifference, formatProvider) },
        { TestRunStatusTag, FormatTestRunStatus(row.Comparison) },
        { TestRunStatusColorTag, FormatTestRunStatusColor(row.Comparison) },
        { TestRunCommentTag, FormatString(testCase.Comment) },
        { RowParityTag, FormatParity(index) },
      }.AsReadOnly();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Success means both the Failed and Different counts equal zero; a null Failed count does not
    /// equal zero and so marks the session as failed.
    /// </summary>
    static bool IsSessionSuccess(TestRunSession session) {
      if (session == null)
        throw new ArgumentNullException(nameof(session));
      return session.Statistics.Failed == 0 && session.Statistics.Different == 0;
    }

    /// <summary>
    /// Formats tag markers into fixed HTML; doubled braces are string.Format escapes for the CSS
    /// blocks, and placeholder numbers must stay in step with the argument list. The test-runs time
    /// row and the whole run table sit in optional TestRuns regions, and the table body holds the
    /// repeat block. The status span takes the status color as both text and background, so it
    /// shows as a solid block. The final Replace drops eight spaces of source indentation after
    /// each line break.
    /// </summary>
    private static string GetBodyTemplate() {
      return string.Format(@"
        <html>
          <head>
            <style>
              table {{
                border-collapse: collapse;
              }}
              table, td, th {{
                border: 1px solid black;
              }}
              td, th {{
                padding-top: 5px;
                padding-bottom: 5px;
                padding-left: 10px;
                padding-right: 10px;
                font-size: 16px;
                text-align: left;
              }}
              th {{
                white-space: nowrap;
              }}
              table caption {{
                font-size: 16px;
                font-weight: bold;
                text-align: left;
                padding-bottom: 5px;
              }}
              thead {{
                background-color: #E5E8EB;
              }}
              .parameter-name {{
                background-color: #EDEDED;
              }}
              tr.odd {{
                background-color: #FFFFFF;
              }}
              tr.even {{
                background-color: #F0F0F0;
              }}
            </style>
          </head>
          <body>
            <p>New tests session for the project “{0}” has been generated.</p>
            <table>
              <caption>Test session</caption>
              <thead>
                <tr>
                  <th>Parameter</th>
                  <th>Current session</th>
                </tr>
              </thead>
              <tbody>
                <tr>
                  <td class=""parameter-name"">Session name</td>
                  <td>{1}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Creation time</td>
                  <td>{2}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Test run session time</td>
                  <td>{3}</td>
                </tr>
                {4}
                <tr>
                  <td class=""parameter-name"">Test runs time (sum)</td>
                  <td nowrap>
                    <span>{5}</span>
                    {6}
                    <span>
                      ({7})
                    </span>
                    <br><div style=""font-size: 10px; color: Grey;"">{8}</div>
                    {9}
                  </td>
                </tr>
                {10}
                <tr>
                  <td class=""parameter-name"">Insight version</td>
                  <td>{11}</td>
                </tr>
                {12}
                <tr>
                  <td class=""parameter-name"">Analytic Project version</td>
                  <td>{13}</td>
                </tr>
                {14}
                <tr>
                  <td class=""parameter-name"">Total test cases</td>
                  <td>{15}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Passed test cases</td>
                  <td>{16}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Failed test cases</td>
                  <td>{17}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Skipped test cases</td>
                  <td style=""background-color: {18};"">{19}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Identical test cases</td>
                  <td style=""background-color: {20};"">{21}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Different test cases</td>
                  <td style=""background-color: {22};"">{23}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Error occurred test cases</td>
                  <td style=""background-color: {24};"">{25}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Missing test cases</td>
                  <td style=""background-color: {26};"">{27}</td>
                </tr>
                <tr>
                  <td class=""parameter-name"">Expected changed test cases</td>
                  <td style=""background-color: {28};"">{29}</td>
                </tr>
              </tbody>
            </table>
            {30}
            <br>
            <table>
              <caption>Test case runs</caption>
              <thead>
                <tr>
                  <th>View::Component</th>
                  <th>Component title</th>
                  <th>Test case type</th>
                  <th>Request time</th>
                  <th>Status</th>
                  <th>Comment</th>
                  <th>Component path</th>
                </tr>
              </thead>
              <tbody>
                {31}
                <tr class=""{32}"">
                  <td>{33}</td>
                  <td>{34}</td>
                  <td>{35}</td>
                  <td nowrap>
                    <span>{36}</span>
                    {37}
                    <span>
                      ({38})
                    </span>
                    <br><div style=""font-size: 10px; color: Grey;"">{39}</div>
                    {40}
                  </td>
                  <td nowrap>
                    {41}
                    <span style=""width:60px; color: {42}; background-color: {43};"">...</span>
                    <span style=""color: {44};"">{45}</span>
                    {46}
                  </td>
                  <td>{47}</td>
                  <td>{48}</td>
                </tr>
                {49}
              </tbody>
            </table>
            <br><br><br>
            {50}
          </body>
        </html>",
        Tags.Value(ProjectNameTag),
        Tags.Value(SessionNameTag),
        Tags.Value(SessionDateTag),
        Tags.Value(SessionRunTimeTag),
        Tags.OptionalOpen(TestRunsTag), Tags.Value(TestRunsTimeTag), Tags.OptionalOpen(TestRunsTimeDifferenceTag),
        Tags.Value(TestRunsTimeDifferenceTag), Tags.Value(ExpectedTestRunsTimeTag), Tags.OptionalClose(TestRunsTimeDifferenceTag), Tags.OptionalClose(TestRunsTag),
        Tags.Value(InsightVersionTag), Tags.OptionalOpen(AnalyticProjectVersionTag), Tags.Value(AnalyticProjectVersionTag), Tags.OptionalClose(AnalyticProjectVersionTag),
        Tags.Value(CasesCountTag), Tags.Value(PassedCasesCountTag), Tags.Value(FailedCasesCountTag), Tags.Value(SkippedCasesColorTag), Tags.Value(SkippedCasesCountTag),
        Tags.Value(IdenticalCasesColorTag), Tags.Value(IdenticalCasesCountTag), Tags.Value(DifferentCasesColorTag), Tags.Value(DifferentCasesCountTag), Tags.Value(ErrorOccurredCasesColorTag),
        Tags.Value(ErrorOccurredCasesCountTag), Tags.Value(MissingCasesColorTag), Tags.Value(MissingCasesCountTag), Tags.Value(ExpectedChangedCasesColorTag), Tags.Value(ExpectedChangedCasesCountTag),
        Tags.OptionalOpen(TestRunsTag),
        Tags.RepeatOpen(TestRunsTag), Tags.Value(RowParityTag), Tags.Value(TestRunViewWithComponentTag), Tags.Value(TestRunComponentTitleTag), Tags.Value(TestRunTypeTag), Tags.Value(TestRunRequestTimeTag),
        Tags.OptionalOpen(TestRunRequestTimeDifferenceTag), Tags.Value(TestRunRequestTimeDifferenceTag), Tags.Value(TestRunExpectedRequestTimeTag), Tags.OptionalClose(TestRunRequestTimeDifferenceTag),
        Tags.OptionalOpen(TestRunStatusTag), Tags.Value(TestRunStatusColorTag), Tags.Value(TestRunStatusColorTag), Tags.Value(TestRunStatusColorTag), Tags.Value(TestRunStatusTag), Tags.OptionalClose(TestRunStatusTag),
        Tags.Value(TestRunCommentTag), Tags.Value(TestRunComponentPathTag), Tags.RepeatClose(TestRunsTag),
        Tags.OptionalClose(TestRunsTag)
      ).Replace($"{Environment.NewLine}        ", $"{Environment.NewLine}");
    }

    /// <summary>
    /// When the session has an analytics version, the name comes from the ProjectSettings document
    /// read through project storage, with project.Name passed to Or as the alternative; otherwise
    /// project.Name is used.
    /// </summary>
    private static string GetProjectName(Project project, TestRunSession session) {
      return !string.IsNullOrEmpty(session.AnalyticsVersion) ? project.Storage.LoadOrCreateDocument<ProjectSettings>()?.AnalyticProjectName.Or(project.Name) : project.Name;
    }

    /// <summary>
    /// Example: a project named Sales with a successful session gives "Test Run session for ‘Sales’
    /// project has Succeed"; the name is used without HTML encoding, unlike in the body.
    /// </summary>
    private static string FormatSubject(string projectName, bool isSuccess) {
      return $"Test Run session for ‘{projectName}’ project has {FormatSessionStatus(isSuccess)}";
    }

    private static string FormatSessionStatus(bool isSuccess) {
      return isSuccess ? SessionSuccessStatus : SessionFailedStatus;
    }

    private static string FormatTestCaseKind(TestCaseKind value) {
      return value.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Null or unlisted comparisons give an empty string. As the value of the optional
    /// TestRunStatus region, that removes the whole status cell content, color block included.
    /// </summary>
    private static string FormatTestRunStatus(TestRunComparison? comparison) {
      if (comparison == null)
        return string.Empty;
      return comparison.Value switch {
        TestRunComparison.Identical => "Identical",
        TestRunComparison.Different => "Different",
        TestRunComparison.ErrorOccurred => "Error occurred",
        TestRunComparison.OriginalMissing => "Original missing",
        TestRunComparison.ExpectedMissing => "Expected missing",
        TestRunComparison.BothMissing => "Both missing",
        TestRunComparison.Skipped => "Skipped",
        TestRunComparison.ExpectedChanged => "Expected changed",
        _ => string.Empty
      };
    }

    /// <summary>
    /// Maps the three missing kinds to one color, matching how CalculateStatistics groups them
    /// under Missing.
    /// </summary>
    private static string FormatTestRunStatusColor(TestRunComparison? status) {
      if (status == null)
        return string.Empty;
      switch (status) {
        case TestRunComparison.Identical:
          return IdenticalTestRunColor;
        case TestRunComparison.Different:
          return DifferentTestRunColor;
        case TestRunComparison.ErrorOccurred:
          return ErrorOccurredTestRunColor;
        case TestRunComparison.ExpectedMissing:
        case TestRunComparison.OriginalMissing:
        case TestRunComparison.BothMissing:
          return MissingTestRunColor;
        case TestRunComparison.Skipped:
          return SkippedTestRunColor;
        case TestRunComparison.ExpectedChanged:
          return ExpectedChangedTestRunColor;
        default:
          return DefaultTextColor;
      }
    }

    /// <summary>
    /// The hh specifier is the hours component of the span, so 25 h 3 min renders as 01:03:00.000;
    /// null gives an empty string.
    /// </summary>
    private static string FormatDuration(TimeSpan? value, IFormatProvider formatProvider = null) {
      return value?.ToString("hh\\:mm\\:ss\\.fff", formatProvider) ?? string.Empty;
    }

    /// <summary>
    /// Turns a fraction into a whole percent inside a colored span. Math.Round rounds halves to
    /// even, so 0.125 gives 12. Positive values get a plus sign and the slower color, negative ones
    /// the faster color, and zero the default color. Example: 0.25 gives +25% in red, while −0.004
    /// rounds to 0% in black. Null returns an empty string, which also drops the optional
    /// difference region around it.
    /// </summary>
    private static string FormatDifference(double? difference, IFormatProvider formatProvider = null) {
      if (difference == null)
        return string.Empty;
      int value = (int) Math.Round(difference.Value * 100);
      string color;
      string percentText;
      if (value > 0) {
        color = SlowerTestRunColor;
        percentText = $"+{value.ToString(formatProvider)}";
      }
      else if (value < 0) {
        color = FasterTestRunColor;
        percentText = $"{value.ToString(formatProvider)}";
      }
      else {
        color = DefaultTextColor;
        percentText = $"{value.ToString(formatProvider)}";
      }
      return $"<span style=\"color: {color}; \">{percentText}%</span>";
    }

    /// <summary>
    /// Uses DateTime's general format of the given provider, or of the current culture when it is
    /// null.
    /// </summary>
    private static string FormatDate(DateTime? value, IFormatProvider formatProvider = null) {
      return value?.ToString(formatProvider) ?? string.Empty;
    }

    private static string FormatCount(int? value, IFormatProvider formatProvider = null) {
      return value?.ToString(formatProvider) ?? string.Empty;
    }

    /// <summary>
    /// HTML-encodes, so characters such as &lt; and &amp; in names, comments and versions appear as
    /// text in the body; null becomes empty.
    /// </summary>
    private static string FormatString(string value) {
      return WebUtility.HtmlEncode(value ?? string.Empty);
    }

    /// <summary>
    /// Index 0, the first row shown, maps to odd and index 1 to even, which matches counting rows
    /// from one.
    /// </summary>
    private static string FormatParity(int? index) {
      if (index == null)
        return string.Empty;
      return index % 2 == 0 ? OddRowClass : EvenRowClass;
    }

    /// <summary>
    /// A null or zero count compares false, so only counts above zero get a background color.
    /// </summary>
    private static string FormatCasesColor(int? count, string color) {
      return count > 0 ? color : string.Empty;
    }

    /// <summary>
    /// Marker syntax shared by template building and parsing: [Name] for a value, [Name?] and
    /// [/Name?] around an optional region, and [Name#] and [/Name#] around a repeat region.
    /// </summary>
    private static class Tags {

      private const string OpenTagSymbol = "[";

      private const string CloseTagSymbol = "]";

      private const string OptionalRegionSymbol = "?";

      private const string RepeatRegionSymbol = "#";

      private const string CloseRegionSymbol = "/";

      /// <summary>
      /// Lazy match of one bracketed run within a single line; any literal [ … ] in template text
      /// would also be read as a marker.
      /// </summary>
      private static readonly Regex TagRegex = new Regex(@"\[.*?\]", RegexOptions.Compiled);

      /// <summary>
      /// Matches only runs ending in #], which are the repeat markers; in the body template each
      /// repeat marker stands alone on its line, so a match is exactly that marker.
      /// </summary>
      private static readonly Regex TemplateTagRegex = new Regex(@"\[.*?\#\]", RegexOptions.Compiled);

      public static IEnumerable<(string Tag, int Index)> GetTags(string template) {
        return GetMatches(TagRegex, template);
      }

      public static IEnumerable<(string Tag, int Index)> GetTemplateTags(string template) {
        return GetMatches(TemplateTagRegex, template);
      }

      /// <summary>
      /// As an iterator, it runs the null check and the matching only when the result is
      /// enumerated; matches come in template order with their start index.
      /// </summary>
      private static IEnumerable<(string Tag, int Index)> GetMatches(Regex regex, string template) {
        if (regex == null)
          throw new ArgumentNullException(nameof(regex));
        for (var match = regex.Match(template); match.Success; match = match.NextMatch())
          yield return (match.Value, match.Index);
      }

      /// <summary>
      /// Drops the outer brackets, then removes every ?, # and / in what remains, so [/TestRuns#]
      /// and [TestRuns?] both give TestRuns.
      /// </summary>
      public static string GetTagName(string tag) {
        return tag.Substring(1, tag.Length - 2).Replace(OptionalRegionSymbol, string.Empty).Replace(RepeatRegionSymbol, string.Empty).Replace(CloseRegionSymbol, string.Empty);
      }

      /// <summary>
      /// This and the other marker builders throw ArgumentNullException for a null or empty name.
      /// </summary>
      public static string Value(string tagName) {
        if (string.IsNullOrEmpty(tagName))
          throw new ArgumentNullException(nameof(tagName));
        return $"{OpenTagSymbol}{tagName}{CloseTagSymbol}";
      }

      public static string OptionalOpen(string tagName) {
        if (string.IsNullOrEmpty(tagName))
          throw new ArgumentNullException(nameof(tagName));
        return $"{OpenTagSymbol}{tagName}{OptionalRegionSymbol}{CloseTagSymbol}";
      }

      public static string OptionalClose(string tagName) {
        if (string.IsNullOrEmpty(tagName))
          throw new ArgumentNullException(nameof(tagName));
        return $"{OpenTagSymbol}{CloseRegionSymbol}{tagName}{OptionalRegionSymbol}{CloseTagSymbol}";
      }

      public static string RepeatOpen(string tagName) {
        if (string.IsNullOrEmpty(tagName))
          throw new ArgumentNullException(nameof(tagName));
        return $"{OpenTagSymbol}{tagName}{RepeatRegionSymbol}{CloseTagSymbol}";
      }

      public static string RepeatClose(string tagName) {
        if (string.IsNullOrEmpty(tagName))
          throw new ArgumentNullException(nameof(tagName));
        return $"{OpenTagSymbol}{CloseRegionSymbol}{tagName}{RepeatRegionSymbol}{CloseTagSymbol}";
      }

      /// <summary>
      /// Detection searches the whole marker for the symbol, which is another reason names must not
      /// contain / or ?.
      /// </summary>
      public static bool IsCloseTag(string tag) {
        return !string.IsNullOrEmpty(tag) && tag.Contains(CloseRegionSymbol);
      }

      public static bool IsOptionalTag(string tag) {
        return !string.IsNullOrEmpty(tag) && tag.Contains(OptionalRegionSymbol);
      }

    }

    #endregion

  }

}
