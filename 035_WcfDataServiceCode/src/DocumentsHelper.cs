/*
 * Extension methods on IDocumentStorage that fetch project documents: one returns every stored
 * RegressionDocument as an array, the other loads the single ConfigurationSettings document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code
{
	public static partial class DocumentsHelper
	{


		public static RegressionDocument[] Regressions(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<RegressionDocument>();
		}


		/// <summary>
		/// Unlike Regressions, this goes through LoadOrCreateDocument, so callers get one settings
		/// document that is created when none exists yet.
		/// </summary>
		public static ConfigurationSettings ConfigurationSettings(this IDocumentStorage projectStorage)
		{
			return projectStorage.LoadOrCreateDocument<ConfigurationSettings>();
		}

        
    }
}
