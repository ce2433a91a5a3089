/*
 * Collects links to other documents found inside a KPI statement by visiting it. It records one
 * entry for each referenced metric, stored constant or custom query parameter. Each of these three
 * overrides records its entry and then calls the base method, which does nothing for these
 * operands. Every entry shares one document part. The comment is fixed for a single statement, or
 * changes per statement in AcceptStatements.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors
{
    /// <summary>
    /// Allows to create references for statement 
    /// </summary>
    public sealed class DocumentReferenceStatementVisitor : StatementVisitorBase
    {
        /// <summary>
        /// Duplicates are kept, so a metric used twice in a statement yields two entries.
        /// </summary>
        private List<DocumentReferenceInfo> _references = new List<DocumentReferenceInfo>();

        string _documentPart = "";
        string _comment = "";

        /// <summary>
        /// The constructor is private, so visitors exist only inside the static entry points, which
        /// return this list.
        /// </summary>
        private DocumentReferenceStatementVisitor(string documentPart, string comment)
        {
            _documentPart = documentPart; 
            _comment = comment;
        }

        public override void Visit(AnotherKPIOperand anotherMetricOperand)
        {
            CreateRefenceInfo(anotherMetricOperand.Metric);
            base.Visit(anotherMetricOperand);
        }

        public override void Visit(StoredConstant constant)
        {
            CreateRefenceInfo(new DocumentReference<ConstantDocument>(constant.ConstantId, constant.Name));
            base.Visit(constant);
        }
        public override void Visit(CustomQueryParameterOperand parameter)
        {
            // A parameter with no reference, or with an empty id, adds nothing.
            if (parameter.Parameter.Parameter != null && parameter.Parameter.Parameter.Id != Guid.Empty)
            {
                CreateRefenceInfo(parameter.Parameter.Parameter);
            }
            
            base.Visit(parameter);
        }

        private void CreateRefenceInfo(DocumentReferenceBase documentReference)
        {
            var docRefInfo = new DocumentReferenceInfo(documentReference);
            docRefInfo.DocumentPart = _documentPart;
            docRefInfo.Comment = _comment;
            _references.Add(docRefInfo);
        }

        /// <summary>
        /// Accepts given statement and finds nested references
        /// </summary>
        /// <param name="statement">Given statement</param>
        /// <returns>Meta data for nested references</returns>
        public static IEnumerable<DocumentReferenceInfo> AcceptStatement(BaseStatement statement, string documentPart, string comment = null)
        {
            if (statement == null)
                return new DocumentReferenceInfo[0];

            // Without a comment, the document part is used as the comment; for example, part
            // "Filter" gives comment "Filter".
            var visitor = new DocumentReferenceStatementVisitor(documentPart, comment ?? documentPart);
            statement.Accept(visitor);
            return visitor._references;
        }

        public static IEnumerable<DocumentReferenceInfo> AcceptStatements(IEnumerable<Tuple<BaseStatement, string>> statements, string documentPart)
        {
            var visitor = new DocumentReferenceStatementVisitor(documentPart, "");

            foreach (var pair in statements)
            {
                // The comment is reset before each statement, so entries carry their own
                // statement's label while all go into one list. Unlike AcceptStatement, this
                // method has no null check for statements.
                visitor._comment = pair.Item2;
                pair.Item1.Accept(visitor);
            }

            return visitor._references;
        }
    }
}
