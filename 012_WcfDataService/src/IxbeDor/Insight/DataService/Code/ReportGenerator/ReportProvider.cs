/*
 * Builds the output file name for a scheduled report by replacing bracketed placeholders in the
 * schedule's file name template. The constructor works out the filter's display names once. They
 * come either from the filter's stored values or from a data request made through a throwaway
 * component. Those names fill the filter placeholder. The other placeholders take values from the
 * current clock and culture, and every substituted value has characters that are invalid in file
 * names replaced with underscores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code.ReportGenerator
{
	/// <summary>
	/// Responsible for getting report filter.
	/// </summary>
	internal class ReportProvider
	{
		#region Fields

		private readonly ReportSchedule _reportSchedule;
		/// <summary>
		/// Set only by SetFilterNames during construction and reused for every filter placeholder
		/// expansion.
		/// </summary>
		private ICollection<string> _filterNames;
		/// <summary>
		/// Caps how many filter names go into the file name, e.g. 15 names yield only the first 10
		/// joined by underscores.
		/// </summary>
		private const int MaxNamesInStringInfo = 10;
		private readonly ComponentToken _token;
		private readonly Session _session;

		#endregion

		#region Ctor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reportSchedule"></param>
		/// <param name="token"></param>
		/// <param name="session"></param>
		public ReportProvider(ReportSchedule reportSchedule, ComponentToken token, Session session)
		{
			_reportSchedule = reportSchedule;
			_token = token;
			_session = session;
			// Runs in the constructor, so a FromUserList filter triggers a data request as soon as
			// the provider is created, and an unhandled filtering mode throws here.
			SetFilterNames();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set fileter name accord to filter.
		/// </summary>
		private void SetFilterNames()
		{
			BasicReportFilter reportFilter = _reportSchedule.Report.ReportFilter;
			switch (reportFilter.DataFiltering)
			{
				case DataFiltering.NoFilter:
					_filterNames = new List<string> { "No filter" };
					break;
				case DataFiltering.SpecificValuesFilter:
					switch (reportFilter.FilterValueSource)
					{
						// If the request returns no rows the list stays empty, so the filter
						// placeholder expands to an empty string rather than "No filter".
						case FilterValueSource.FromUserList:
							// Need to load data
							List<DimensionFilterValue> values = GetDimensionValues(reportFilter);
							_filterNames = new List<string>();
							foreach (DimensionFilterValue dimensionFilterValue in values)
							{
								_filterNames.Add(dimensionFilterValue.GetRepresentation());
							}

							break;
						case FilterValueSource.FromSetupTime:
							_filterNames = reportFilter.FilterSpecificValues.Count == 0
								? new List<string> { "No filter" }
								: reportFilter.FilterSpecificValues.Select(el => el.GetRepresentation()).ToList();
							break;
						default:
							throw new ArgumentOutOfRangeException(string.Format("Unexpected data filtering type '{0}'.",
								reportFilter.DataFiltering));
					}
					break;
				default:
					throw new ArgumentOutOfRangeException(string.Format("Unexpected data filtering type '{0}'.",
						reportFilter.DataFiltering));
			}
		}

		/// <summary>
		/// Get report name.
		/// </summary>
		public string GetReportName()
		{
			return string.Format("{0}", RevealTemplatedFileName());
		}

		/// <summary>
		/// Reveal filename with substitution of templates.
		/// </summary>
		private string RevealTemplatedFileName()
		{
			string fileName = _reportSchedule.FileNameTemplate;
			foreach (FileNameTemplate fileNameTemplate in Enum.GetValues(typeof(FileNameTemplate)))
			{
				string valueInBrackets = string.Format("<{0}>", EnumHelper.GetEnumDescription(fileNameTemplate));
				// Placeholder text is the enum description wrapped in angle brackets, e.g. a
				// description "Year" is matched as "<Year>".
				int indexOfValueInBrackets = fileName.IndexOf(valueInBrackets);
				while (indexOfValueInBrackets != -1)
				{
					// Only computed when the placeholder is present; Replace swaps every
					// occurrence, and the repeated IndexOf ends the loop once none is left.
					string actualValue = RevealFileNameTemplate(fileNameTemplate, _filterNames);
					fileName = fileName.Replace(valueInBrackets, actualValue);
					indexOfValueInBrackets = fileName.IndexOf(valueInBrackets);
				}
			}

			return fileName;
		}

		/// <summary>
		/// Get file name template.
		/// </summary>
		private string RevealFileNameTemplate(FileNameTemplate fileNameTemplate, ICollection<string> filterNames)
		{
			// Template values not handled by the switch expand to an empty string.
			string timeTemplateValue = string.Empty;
			switch (fileNameTemplate)
			{
				case FileNameTemplate.FilterValue:
					timeTemplateValue = string.Join("_", filterNames.Take(MaxNamesInStringInfo));
					break;
				case FileNameTemplate.Date:
					// Short date format follows the current culture, so separators such as '/' are
					// turned into '_' by the loop below.
					timeTemplateValue = DateTime.Now.ToShortDateString();
					break;
				case FileNameTemplate.PreviousDate:
					timeTemplateValue = DateTime.Now.AddDays(-1).ToShortDateString();
					break;
				case FileNameTemplate.Month:
					timeTemplateValue = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month);
					break;
				case FileNameTemplate.PreviousMonth:
					// January wraps back to 12 so the previous month is December.
					int monthNumber = DateTime.Now.Month == 1 ? 12 : DateTime.Now.Month - 1;
					timeTemplateValue = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(monthNumber);
					break;
				case FileNameTemplate.Quarter:
					// Integer division groups months in threes, e.g. May: (5 - 1) / 3 + 1 = 2.
					int quarterNumber = (DateTime.Now.Month - 1) / 3 + 1;
					timeTemplateValue = quarterNumber.ToString();
					break;
				case FileNameTemplate.PreviousQuater:
					// Gives the current quarter minus one, e.g. August: 7 / 3 = 2; January to
					// March give 0, which is mapped to 4.
					int quarterNumberOfPreviousQuarter = (DateTime.Now.Month - 1) / 3;
					quarterNumberOfPreviousQuarter = quarterNumberOfPreviousQuarter == 0 ? 4 : quarterNumberOfPreviousQuarter;
					timeTemplateValue = quarterNumberOfPreviousQuarter.ToString();
					break;
				case FileNameTemplate.Year:
					timeTemplateValue = DateTime.Now.Year.ToString();
					break;
				case FileNameTemplate.PreviousYear:
					timeTemplateValue = (DateTime.Now.Year - 1).ToString();
					break;
			}

			// Applies to every template value, so filter names with invalid characters are
			// sanitized as well.
			foreach (char symbol in Path.GetInvalidFileNameChars())
			{
				//Replace invalid symbols.
				if (timeTemplateValue.Contains(symbol))
				{
					timeTemplateValue = timeTemplateValue.Replace(symbol, '_');
				}
			}

			return timeTemplateValue;
		}

		/// <summary>
		/// Get values of components.
		/// </summary>
		private List<DimensionFilterValue> GetDimensionValues(BasicReportFilter reportFilter)
		{
			List<DimensionFilterValue> values = new List<DimensionFilterValue>();
			Component component = CreateFakeComponent();
			// Asks for the "Name" attribute of the translation table named by the filter; new Guid
			// throws if TTableId is not a valid GUID string.
			TTSeries ttSeries = new TTSeries
			{
				TranslationTable = new DocumentReference<TranslationTable>(new Guid(reportFilter.TTableId)),
				TTAttributeName = "Name"
			};
			component.DataDefinition.Series.Add(ttSeries);
			DataRequestConfiguration dataRequestConfiguration = new DataRequestConfiguration { StartResultIndex = null };
			// Restricts the request to the single series just added.
			dataRequestConfiguration.SeriesFilters.Add(new SeriesFilter(ttSeries.SeriesId));

			ProjectStorageHolder projectStorageHolder = WebServiceProvider.Instance.GetProjectHolder(_token);
			ComponentData componentData = CommonDataProvider.GetData(_session, projectStorageHolder, dataRequestConfiguration, component, null);
			// A null result yields an empty list instead of failing.
			if (componentData != null)
			{
				foreach (RowData dataRow in componentData.DataRows)
				{
					// Only the first cell of each row is used as the filter value.
					values.Add(new DimensionFilterValue(dataRow.Cells[0]));
				}
			}

			return values;
		}

		/// <summary>
		/// Create fake component.
		/// </summary>
		private Component CreateFakeComponent()
		{
			// Gets a fresh Id and a one-slot appearances array whose slot is left null; it exists
			// only to carry the series definition into the data request.
			return new Component
			{
				Id = Guid.NewGuid(),
				Appearances = new BaseComponentAppearance[1],
				ComponentAppearance = new DriverAppearance()
			};
		}

		#endregion
	}
}
