/*
 * Collects what a pre-save document check produced: table updaters arrive through either
 * constructor or SetTableUpdates, messages through Messages, and GetMessage turns both into a
 * plain-text report. Updates is left out of data-contract serialization, so across such a boundary
 * only Status and Messages are carried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// What checking a document before save found: the table updaters its save needs and the
    /// messages of corrections made.
    /// </summary>
    [DataContract]
    [Serializable]
    public class CheckResponse
    {
        /// <summary>
        /// Both lists start empty and their setters swap null for an empty list, so GetMessage can
        /// loop over them without null checks.
        /// </summary>
        private List<TableUpdater> _updates = new List<TableUpdater>();
        private List<MessageItem> _messages = new List<MessageItem>();

        public CheckResponse()
        {
        }

        /// <summary>
        /// Goes through SetTableUpdates, so a null updater or one with no changes leaves Updates
        /// empty.
        /// </summary>
        public CheckResponse(TableUpdater updater)
        {
            SetTableUpdates(updater);
        }

        [DataMember]
        public ECheckStatus Status { get; set; }

        [IgnoreDataMember]
        public List<TableUpdater> Updates
        {
            get { return _updates; }
            set { _updates = value ?? new List<TableUpdater>(); }
        }

        [DataMember]
        public List<MessageItem> Messages
        {
            get { return _messages; }
            set { _messages = value ?? new List<MessageItem>(); }
        }

        /// <summary>
        /// Adds the updater's changes; an updater with none is skipped.
        /// </summary>
        public void SetTableUpdates(TableUpdater updater)
        {
            // An updater already in the list, as Contains judges it, is not added again, so its
            // changes are not reported twice.
            if (updater != null && updater.Updates.Count > 0 && !_updates.Contains(updater))
            {
                _updates.Add(updater);
            }
        }

        /// <summary>
        /// A text listing every change, one line each, and the messages.
        /// </summary>
        public string GetMessage()
        {
            var builder = new StringBuilder();
            foreach (TableUpdater updater in _updates)
            {
                // Each updater gets a header line, e.g. Changes for 'Sales':, followed by its
                // items indented one tab.
                builder.AppendFormat("Changes for '{0}':", updater.DocumentName).AppendLine();
                foreach (UpdateItem item in updater.Updates)
                {
                    AppendItem(builder, item, 1);
                }
            }
            foreach (MessageItem message in _messages)
            {
                builder.AppendLine(message.Message);
            }
            return builder.ToString();
        }

        private static void AppendItem(StringBuilder builder, UpdateItem item, int level)
        {
            // The indent is one tab per level: top items get one tab, their children two, and so
            // on. Example: an item named Amount with old name Total and table Facts prints as a
            // tab, the operation, the item, then Amount (was Total) in Facts.
            builder.Append(new string('\t', level));
            builder.Append(item.Operation).Append(' ').Append(item.Item).Append(' ').Append(item.Name);
            if (!string.IsNullOrEmpty(item.OldName))
            {
                builder.Append(" (was ").Append(item.OldName).Append(')');
            }
            if (!string.IsNullOrEmpty(item.TableName))
            {
                builder.Append(" in ").Append(item.TableName);
            }
            builder.AppendLine();
            // Children are printed right under their parent by recursion, one level deeper, so the
            // text mirrors the item tree.
            foreach (UpdateItem child in item.ChildItems)
            {
                AppendItem(builder, child, level + 1);
            }
        }
    }
}
