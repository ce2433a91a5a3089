/*
 * Decides whether incoming rows belong to the event currently being built, and copies mapped
 * columns into the EventStructureBuilder's event data. A row's key is the text of its key columns;
 * the first key seen is stored, and a different key tells the builder to start a new event.
 * BeginNewEvent clears the stored key. Builders form a tree: a part's overwrite choice depends on
 * its children's ownership, and AfterExtractData travels down through every child.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class DataPartBuilder
    {
        /// <summary>
        /// Must be assigned through TableIndex before IsMyData, GetKey or ExtractData runs, because
        /// all of them read it.
        /// </summary>
        protected TableIndexForRowMapper Index;

        protected List<DataPartBuilder> _childBuilders = new List<DataPartBuilder>();
        public List<DataPartBuilder> ChildBuilders { get { return _childBuilders; } }
        protected EventStructureBuilder Builder;

        public DataPartBuilder(EventStructureBuilder builder)
        {
            Builder = builder;
        }
         protected EDataOwner DataOwner;
         /// <summary>
         /// Keys seen for the current event; cleared by BeginNewEvent.
         /// </summary>
         protected HashSet<String> Keys = new HashSet<string>();
         public List<Int32> KeyFieldIndex { get { return Index.KeyIndex; } }

        public List<ElementMapper> DataIndex { get { return Index.Fields; } }

        public TableIndexForRowMapper TableIndex
        {
            get { return Index; }
            set { Index = value; }
        }

        /// <summary>
        /// With no key columns, every row sets BreakEventsFlow. Otherwise only the first key is
        /// stored, and any later row with a different key sets the flag. For example, "A;1;" then
        /// "A;2;" breaks on the second row. This base class always answers My.
        /// </summary>
        public virtual EDataOwner IsMyData(ExternalDataRow dataRow)
        {
            if (Index.KeyIndex.Count == 0)
            {
                Builder.BreakEventsFlow = true;
                DataOwner = EDataOwner.My;
                return DataOwner;
            }
            string key = GetKey(dataRow);
            if (Keys.Count == 0)
                Keys.Add(key);
            else if (!Keys.Contains(key))
            {
                Builder.BreakEventsFlow = true;
            }
            DataOwner = EDataOwner.My;
            return DataOwner;
        }

        /// <summary>
        /// Each key value is appended followed by ";": values 5 and "x" give "5;x;".
        /// </summary>
        protected String GetKey(ExternalDataRow dataRow)
        {
            var key = new System.Text.StringBuilder();
            foreach (Int32 index in new List<int>(Index.KeyIndex))
            {
                key.Append(dataRow[index]);
                key.Append(";");
            }

            return key.ToString();
        }

        public virtual void BeginNewEvent()
        {
            Keys.Clear();
        }

        public virtual void ExtractData(ExternalDataRow dataRow)
        {
            ExtractData(DataIndex, dataRow, Builder.EventData, Builder.Record);
            AfterExtractData();
        }

        /// <summary>
        /// When this part owns the data, it overwrites if any child is NotMy. When this part is
        /// NotMy, it overwrites if any child is a LastDataPartBuilder.
        /// </summary>
        protected void ExtractData(List<ElementMapper> index, ExternalDataRow dataRow, List<EventValueContainer> data, DimensionItemCollection structure)
        {
            bool overwrite = false;
            if (DataOwner != EDataOwner.NotMy)
            {
                foreach (var childBuilder in ChildBuilders)
                {
                    if (childBuilder.DataOwner == EDataOwner.NotMy)
                        overwrite = true;
                }
            }
            else
            {
                foreach (var childBuilder in ChildBuilders)
                {
                    if (childBuilder is LastDataPartBuilder)
                        overwrite = true;
                }
            }
            ExtractData(index, dataRow, data, structure, overwrite);
        }
        protected void ExtractData(List<ElementMapper> index, ExternalDataRow dataRow, List<EventValueContainer> data, DimensionItemCollection structure, bool overwrite)
        {
            foreach (ElementMapper elementMapper in index)
            {
                if (!elementMapper.HasMapping)
                    continue;
                object value = dataRow[elementMapper.IndexInRecord];

                // Only non-null, non-DBNull DateTime values are converted to event time. With
                // ConvertOnlyEventTime set, only the builder's time dimension is converted.
                if (elementMapper.IndexInRecord != -1 && elementMapper.Element.Type == ETypeKind.DateTime && value != null && !(value.Equals(DBNull.Value)))
                {
                    DateTime dataTime = (DateTime) TypeConversion.CastObjectToAdapterType(value, ETypeKind.DateTime);
                    if (!elementMapper.ConvertOnlyEventTime || elementMapper.Element.Id == Builder.TimeDimensionId)
                        value = Builder.ConstructEventTime(dataTime, elementMapper.TimeZone);
                }

                Builder.AddValueToEvent(value, elementMapper, data, structure, overwrite);
            }
        }

        /// <summary>
        /// Recurses depth-first through every child builder.
        /// </summary>
        public virtual void AfterExtractData()
        {
            foreach (DataPartBuilder childBuilder in _childBuilders)
            {
                childBuilder.AfterExtractData();
            }
        }

        /// <summary>
        /// An empty hook for subclasses.
        /// </summary>
        public virtual void RowExtracted()
        {
        }

        public void AddChildBuilder(DataPartBuilder builder)
        {
            _childBuilders.Add(builder);
        }
    }
}
