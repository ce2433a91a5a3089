/*
 * Stores a saved filter for a process as an XML-serialized document and checks on save that its
 * references form no cycle. GetReference lazily yields every document the filter points at, and
 * CheckDocument passes their distinct Ids to the storage's cyclic-relation check, turning a hit
 * into one save error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[DocumentSerialization(DocumentSerializationEngine.Xml,
		Category = "ProcessFilterDefinition",
		DocumentBuilder = typeof(ProcessFilterDefinitionBuilder),
		RemovalRule = typeof(ProcessFilterDefinitionRemovalRule))]
	public class ProcessFilterDefinition : DocumentBase, ICheckDocument
	{
		public const string TrueString = "Yes";
		public const string FalseString = "No";

		[DataMember]
		public DocumentReference<DataDefs.Process.Process> Process { get; set; }

		[DataMember]
		public DataDefs.Process.ProcessFilterOptions ProcessFilterOptions { get; set; }

		/// <summary>
		/// Yields the process first, then references found in the advanced expression, then filters
		/// and swimlane groups whose Id is not Guid.Empty. ProcessFilterOptions must be set,
		/// because it is read without a null check.
		/// </summary>
		private IEnumerable<DocumentReferenceInfo> GetReference()
		{
			yield return new DocumentReferenceInfo(Process);
			
			foreach (DocumentReferenceInfo reference in DocumentReferenceStatementVisitor.AcceptStatement(ProcessFilterOptions.AdvancedExpression, "Filter expression", null))
			{
				yield return reference;
			}

			if (ProcessFilterOptions.ProcessFilters != null)
			{
				foreach (var filter in ProcessFilterOptions.ProcessFilters.Where(f => f.Id != Guid.Empty))
				{
					yield return new DocumentReferenceInfo(filter);
				}
			}

			if (ProcessFilterOptions.SwimlaneGroups != null)
			{
				// Skips Guid.Empty, the same value SwimlaneGroup.OtherGroupId uses.
				foreach (var group in ProcessFilterOptions.SwimlaneGroups.Where(f => f.Id != Guid.Empty))
				{
					yield return new DocumentReferenceInfo(group);
				}
			}
		}

		List<DocumentErrorArgs> ICheckDocument.CheckDocument(IDocumentStorage repository)
		{
			var errors = new List<DocumentErrorArgs>();

			var modelRefs = GetReference();
			// A non-empty result is the Id of the referenced document to report; Guid.Empty means
			// no cycle.
			var errRef = repository.CheckCyclicRelations(Id, modelRefs.Select(d => d.Reference.Id).Distinct().ToArray());
			if (errRef != Guid.Empty)
			{
				// modelRefs is a lazy sequence, so this runs GetReference a second time to find
				// the name for the message.
				var trialMeasurementsRefInfo = modelRefs.First(d => d.Reference.Id == errRef);
				var error = $"Cyclic documents relation error. Document '{trialMeasurementsRefInfo.Reference.Name}' can't be used";
				errors.Add(new DocumentErrorArgs(DocumentError.Save, error, EProblemLevel.Error));
			}

			// Empty when no cycle is found; at most one error is added.
			return errors;
		}
	}
}
