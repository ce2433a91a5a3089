/*
 * Holds the settings of a regression analysis as a data-contract document that the XML
 * serialization engine stores under the Regression category and that an empty document builder
 * creates. Every property is a plain get/set over a private field with a default value, so a new
 * document is usable without further setup. It also exposes its visibility to meet the
 * visibility-document contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Regression {
	[DataContract]
	[DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Regression", DocumentBuilder = typeof(EmptyDocumentBuilder))]
	public class RegressionDocument : DocumentBase, IVisibilityDocument {
		#region Properties
		/// <summary>
		/// Defaults to the year ending at the moment the object is created, in local time.
		/// </summary>
		private DateTimeInterval _timeInterval = new DateTimeInterval(DateTime.Now.AddYears(-1), DateTime.Now);
		[DataMember]
		public DateTimeInterval TimeInterval {
			get {
				return _timeInterval;
			}
			set {
				_timeInterval = value;
			}
		}

		private ETimeInterval _timeBreakdown = ETimeInterval.Month1;
		[DataMember]
		public ETimeInterval TimeBreakdown {
			get {
				return _timeBreakdown;
			}
			set {
				_timeBreakdown = value;
			}
		}

		private ETimeInterval _maxTimeLag = ETimeInterval.Default;
		[DataMember]
		public ETimeInterval MaxTimeLag
		{
			get
			{
				return _maxTimeLag;
			}
			set
			{
				_maxTimeLag = value;
			}
		}

		/// <summary>
		/// The getter returns the held list itself, so adding or removing entries edits the
		/// document directly, and the setter replaces the list without any checks.
		/// </summary>
		private List<RegressionParameter> _parameters = new List<RegressionParameter>();
        [DataMember]
		public List<RegressionParameter> Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}
		
		private List<string> _selectedDimensions = new List<string>();
		[DataMember]
		public List<string> SelectedDimensions {
			get {
				return _selectedDimensions;
			}
			set {
				_selectedDimensions = value;
			}
		}

		/// <summary>
		/// Stays Guid.Empty until a metric is assigned.
		/// </summary>
		private Guid _analyzeMetricId;
		[DataMember]
		public Guid AnalyzeMetricId {
			get {
				return _analyzeMetricId;
			}
			set {
				_analyzeMetricId = value;
			}
		}
		
		private DocumentVisibility _visibility = new DocumentVisibility();
		[DataMember]
		public DocumentVisibility Visibility {
			get {
				return _visibility;
			}
			set {
				_visibility = value;
			}
		}
		#endregion
	}
}
