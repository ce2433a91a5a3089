/*
 * Models an immutable process item: a GUID identity plus three read-only string-keyed dictionaries
 * of properties, attributes and translations. Initialize reads five typed values (violator,
 * finished, created, changed, step) out of Properties, and it runs both in the constructor and
 * after deserialization. Updates never change an instance. Update writes the typed optionals into
 * a fresh dictionary, merges each dictionary with the current one and passes the results to the
 * abstract UpdateCore, which a subclass uses to build the new item. A shared static comparer
 * defines equality by identity and dictionary contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("InstanceId={InstanceId}")]
    public abstract class ProcessItem
    {
        /// <summary>
        /// Compares InstanceId, then the contents of Properties, Attributes and Translations with
        /// dictionary comparers. The typed values are not compared on their own, since they are
        /// read from Properties.
        /// </summary>
        protected static EqualityComparer<ProcessItem> EqualityComparer { get; private set; }

        static ProcessItem()
        {
            var d = Comparers.Dictionary<string, object>();
            EqualityComparer = new ComparerBuilder<ProcessItem>(true)
                              .AddEquality(item => item.InstanceId)
                              .AddEquality(item => item.Properties, d)
                              .AddEquality(item => item.Attributes, d)
                              .AddEquality(item => item.Translations,
                                           Comparers.Dictionary<string, object>())
                              .ToEqualityComparer();
        }

        /// <summary>
        /// Delegate shape with the same parameters as the constructor, including null defaults for
        /// the three dictionaries.
        /// </summary>
        public delegate T Factory<T>(Guid instanceId, IEnumerable<KeyValuePair<string, object>> properties = null,
                                     IEnumerable<KeyValuePair<string, object>> attributes     = null,
                                     IEnumerable<KeyValuePair<string, object>> translations   = null);

        internal ProcessItem(Guid instanceId,
                             IEnumerable<KeyValuePair<string, object>> properties = null,
                             IEnumerable<KeyValuePair<string, object>> attributes = null,
                             IEnumerable<KeyValuePair<string, object>> translations = null)
        {
            InstanceId   = instanceId;
            // The dictionaries must be assigned before Initialize runs, because Initialize reads
            // Properties.
            Properties   = properties.ToReadOnlyDictionary();
            Attributes   = attributes.ToReadOnlyDictionary();
            Translations = translations.ToReadOnlyDictionary();

            Initialize();
        }

        [DataMember]
        public Guid InstanceId { get; private set; }

        /// <summary>
        /// This and the four properties below are not data members: Initialize derives them from
        /// Properties and rebuilds them after deserialization.
        /// </summary>
        public Optional<bool> IsViolator { get; private set; }

        public Optional<bool> IsFinished { get; private set; }

        public Optional<DateTime> Created { get; private set; }

        public Optional<DateTime> Changed { get; private set; }

        public Optional<int> Step { get; private set; }

        [DataMember]
        public ReadOnlyDictionary<string, object> Properties { get; private set; }

        [DataMember]
        public ReadOnlyDictionary<string, object> Attributes { get; private set; }

        [DataMember]
        public ReadOnlyDictionary<string, object> Translations { get; private set; }

        /// <summary>
        /// Derives each typed value from Properties through ProcessMetadata.GetOptional, one
        /// metadata key per value.
        /// </summary>
        private void Initialize()
        {
            IsViolator = ProcessMetadata.GetOptional<bool>(ProcessMetadata.IsViolator, Properties);
            IsFinished = ProcessMetadata.GetOptional<bool>(ProcessMetadata.IsFinished, Properties);
            Created    = ProcessMetadata.GetOptional<DateTime>(ProcessMetadata.Created, Properties);
            Changed    = ProcessMetadata.GetOptional<DateTime>(ProcessMetadata.Changed, Properties);
            Step       = ProcessMetadata.GetOptional<int>(ProcessMetadata.Step, Properties);
        }

        /// <summary>
        /// Update calls this with dictionaries that have already gone through Merge against this
        /// item's own, and the implementation builds the new item from them.
        /// </summary>
        protected abstract ProcessItem UpdateCore(IEnumerable<KeyValuePair<string, object>> properties = null,
                                                  IEnumerable<KeyValuePair<string, object>> attributes = null,
                                                  IEnumerable<KeyValuePair<string, object>> translations = null);

        /// <exception cref="ArgumentNullException">The <paramref name="dictionary"/> is undefined.</exception>
        protected static void UpdateItem<TKey, TValue>(IDictionary<TKey, object> dictionary, TKey key,
                                                       Optional<TValue>          value)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // An Optional without a value leaves the key untouched, so a default argument means no
            // change rather than removal or null.
            if (value.HasValue)
                dictionary[key] = value.Value;
        }

        /// <exception cref="ArgumentNullException">The <paramref name="dictionary"/> is undefined.</exception>
        protected static void UpdateItems<TKey>(IDictionary<TKey, object>           dictionary,
                                                IEnumerable<KeyValuePair<TKey, object>> items)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // A null items sequence does nothing. If pairs repeat a key, the later pair overwrites
            // the earlier one.
            if (items != null)
                foreach (var item in items)
                {
                    dictionary[item.Key] = item.Value;
                }
        }

        /// <exception cref="ArgumentNullException">The <paramref name="dictionary"/> is undefined.</exception>
        protected static void UpdateProperties(
            IDictionary<string, object> dictionary,
            Optional<bool>     violator   = default,
            Optional<bool>     finished   = default,
            Optional<DateTime> created    = default,
            Optional<DateTime> changed    = default,
            Optional<int>      step   = default,
            IEnumerable<KeyValuePair<string, object>>            properties = null)
        {
            // The raw pairs are written first and the typed values after, so a typed value wins on
            // a shared key. For example, properties holding IsViolator=false together with
            // violator=true ends with true.
            UpdateItems(dictionary, properties);
            UpdateItem(dictionary, ProcessMetadata.IsViolator.Key, violator);
            UpdateItem(dictionary, ProcessMetadata.IsFinished.Key, finished);
            UpdateItem(dictionary, ProcessMetadata.Created.Key, created);
            UpdateItem(dictionary, ProcessMetadata.Changed.Key, changed);
            UpdateItem(dictionary, ProcessMetadata.Step.Key, step);
        }

        public ProcessItem Update(
            Optional<bool>                           violator   = default,
            Optional<bool>                           finished   = default,
            Optional<DateTime>                       created    = default,
            Optional<DateTime>                       changed    = default,
            Optional<int>                            step   = default,
            IEnumerable<KeyValuePair<string, object>> properties = null,
            IEnumerable<KeyValuePair<string, object>> attributes = null,
            IEnumerable<KeyValuePair<string, object>> translations = null)
        {
            // A capacity of 5 fits the five typed keys; the dictionary grows if extra properties
            // are supplied.
            var props = new Dictionary<string, object>(5);
            UpdateProperties(props, violator, finished, created, changed, step, properties);

            return Update(props, attributes, translations);
        }

        public ProcessItem Update(IEnumerable<KeyValuePair<string, object>> properties = null,
                                  IEnumerable<KeyValuePair<string, object>> attributes = null,
                                  IEnumerable<KeyValuePair<string, object>> translations = null)
        {
            // Each supplied set is combined with the current dictionary by Merge before UpdateCore
            // sees it. This instance's own dictionaries are read-only and stay as they are.
            properties   = Properties.Merge(properties);
            attributes   = Attributes.Merge(attributes);
            translations = Translations.Merge(translations);

            return UpdateCore(properties, attributes, translations);
        }

        /// <summary>
        /// Data contract deserialization fills only the data members and does not run the
        /// constructor, so Initialize is called here to rebuild the five typed values.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Initialize();
        }
    }
}
