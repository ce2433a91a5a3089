using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// The text parts of one group's query as it is built (select, from, where, group by,
    /// having, order by), its parameters and the field paths it reads.
    /// </summary>
    public class QueryParts
    {
        public QueryParts(TableGroup group)
        {
            Group = group;
            SelectPart = new StringBuilder();
            FromPart = new StringBuilder();
            WherePart = new StringBuilder();
            GroupPart = new StringBuilder();
            HavingPart = new StringBuilder();
            OrderPart = new StringBuilder();
            Parameters = new List<ParameterContainer>();
            AllFieldPaths = new List<FieldKey>();
            AggregativeFieldPaths = new List<FieldKey>();
            NonAggregativeStatementPaths = new List<FieldKey>();
            SelectedFields = new List<ElementMapper>();
        }

        public TableGroup Group { get; }

        /// <summary>
        /// Id of the data source the query runs on.
        /// </summary>
        public Guid ConnectionId { get; set; }

        public StringBuilder SelectPart { get; private set; }

        public StringBuilder FromPart { get; private set; }

        public StringBuilder WherePart { get; private set; }

        public StringBuilder GroupPart { get; private set; }

        public StringBuilder HavingPart { get; private set; }

        public StringBuilder OrderPart { get; private set; }

        public List<ParameterContainer> Parameters { get; private set; }

        public List<FieldKey> AllFieldPaths { get; private set; }

        public List<FieldKey> AggregativeFieldPaths { get; private set; }

        public List<FieldKey> NonAggregativeStatementPaths { get; private set; }

        public bool HasAggregateFunction { get; set; }

        /// <summary>
        /// Mappers of the selected columns, in select-list order.
        /// </summary>
        public List<ElementMapper> SelectedFields { get; private set; }

        /// <summary>
        /// Copy whose text parts and lists can be changed without touching this one; the group and
        /// the mappers are shared.
        /// </summary>
        public QueryParts Clone()
        {
            var clone = (QueryParts)MemberwiseClone();
            clone.SelectPart = new StringBuilder(SelectPart.ToString());
            clone.FromPart = new StringBuilder(FromPart.ToString());
            clone.WherePart = new StringBuilder(WherePart.ToString());
            clone.GroupPart = new StringBuilder(GroupPart.ToString());
            clone.HavingPart = new StringBuilder(HavingPart.ToString());
            clone.OrderPart = new StringBuilder(OrderPart.ToString());
            clone.Parameters = new List<ParameterContainer>(Parameters);
            clone.AllFieldPaths = new List<FieldKey>(AllFieldPaths);
            clone.AggregativeFieldPaths = new List<FieldKey>(AggregativeFieldPaths);
            clone.NonAggregativeStatementPaths = new List<FieldKey>(NonAggregativeStatementPaths);
            clone.SelectedFields = new List<ElementMapper>(SelectedFields);
            return clone;
        }
    }
}
