using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace Ixbedor.Insight.Node.Analyzer
{
	/// <summary>
	/// Checks on the mapping of a document that decide whether a node can answer its queries.
	/// </summary>
	internal static class MappingDocumentExtensions
	{
		/// <summary>
		/// True when one of the given dimensions is mapped to a derived field whose transformation
		/// holds a direct (database) expression, which only the database can evaluate.
		/// </summary>
		public static bool HasDirectExpression(this IDBMappingDocument document, IEnumerable<string> dimensionIds)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));
			if (dimensionIds == null)
				throw new ArgumentNullException(nameof(dimensionIds));

			var found = false;
			var visitor = new StatementVisitor
				{
					DirectExpressionAction = (DirectExpressionOperand direct) => found = true
				};

			foreach (var mapping in dimensionIds.Where(id => id != null).SelectMany(id => document.DBMapping.FindMapping(id)))
			{
				DerivedField field;
				if (mapping.derivedFieldId == null || !mapping.dbMapping.DerivedFields.TryGetItem(mapping.derivedFieldId, out field) || field.TransformationExpression == null)
					continue;

				visitor.Visit(field.TransformationExpression);
				if (found)
					return true;
			}

			return false;
		}
	}
}
