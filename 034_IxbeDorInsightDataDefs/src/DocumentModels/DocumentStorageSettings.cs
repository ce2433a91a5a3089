/*
 * Holds a document's storage options: the saving mode, the granulation schedule and whether a
 * clustered index is used. Its setters reject values the settings cannot hold.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.DataDefs.DocumentModels {
	[Serializable]
	[DataContract]
	public class DocumentStorageSettings {
		[DataMember, XmlAttribute]
		public EEventSavingMode SaveToMetricsMart {
			get { return _saveToMetricsMart; }
			set {
				// Only Save and Overwrite pass this check. Any other EEventSavingMode value throws
				// and leaves the previous mode in place.
				if (value != EEventSavingMode.Save && value != EEventSavingMode.Overwrite) {
					throw new ArgumentOutOfRangeException("Can be Append or Overwrite only.");
				}

				_saveToMetricsMart = value;
			}
		}

		private EEventSavingMode _saveToMetricsMart = EEventSavingMode.Save;

		[DataMember, NotNull]
		public DocumentInStorageGranulation Granulation {
			get { return _granulation; }
			set {
				// Rejecting null here, together with the field initializer below, keeps
				// Granulation non-null for code that reads it without checking.
				if (value == null) {
					throw new ArgumentNullException("value");
				}

				_granulation = value;
			}
		}

		private DocumentInStorageGranulation _granulation = new DocumentInStorageGranulation();

		/// <summary>
		/// DefaultValue is only metadata matching the initializer. XmlSerializer uses it to leave
		/// the property out when the value is true.
		/// </summary>
		[DefaultValue(true), DataMember]
		public bool UseClusteredIndex { get; set; } = true;
	}
}
