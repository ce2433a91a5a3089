/*
 * Holds a serializable list of query parts, each keyed by a GroupId and carrying SQL text, a table
 * list and row-limit options. Merge reconciles the stored list with a newly generated one. The
 * lookup methods find a part either by the root table path of a table group or by its first table
 * name. Equality and hashing look only at the first part, so two descriptions whose first parts
 * are equal count as the same key even when later parts differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

[Serializable]
[DataContract]
public class QueryDescription
{
    #region Properties

    [DataMember]
    [XmlArray]
    public List<PartDescription> PartDescriptions
    {
        get => _parts;
        // The setter rejects null so every other member can use _parts without a null check; a
        // null value throws ArgumentNullException and leaves the old list in place.
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }

            _parts = value;
        }
    }

    public PartDescription FindQuery(TableGroup tableGroup)
    {
        // Returns null when tableGroup is null, because the predicate is then false for every
        // part, and also when no part's GroupId equals the root table path; with duplicates the
        // first match wins.
        return _parts.FirstOrDefault(part => tableGroup != null && part.GroupId == tableGroup.RootTablePath);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Keeps only parts whose GroupId appears in descriptions and refreshes their SQL text, then
    /// appends incoming parts not yet present. Returns true when any text changed or any part was
    /// added. Example: stored A (custom) and B with incoming A and C leaves A with its own text,
    /// drops B, appends C and returns true. A call that only removes parts returns false.
    /// </summary>
    public bool Merge(List<PartDescription> descriptions)
    {
        //first, update parts available in new collection
        var i = 0;
        var modified = false;
        // i advances only when the part is kept, because RemoveAt shifts the next part into index
        // i.
        while (i < _parts.Count)
        {
            var part = _parts[i];
            var planned = false;
            foreach (var description in descriptions)
            {
                if (description.GroupId != part.GroupId)
                {
                    continue;
                }

                // Carriage returns are stripped from the incoming text before the case-insensitive
                // comparison, so line-ending or letter-case differences alone do not count as a
                // change; custom parts keep their own text.
                var queryStr = description.QueryStr.Replace("\r", "");
                if (!part.IsCustom && !part.QueryStr.Equals(queryStr, StringComparison.InvariantCultureIgnoreCase))
                {
                    part.QueryStr = queryStr;
                    modified = true;
                }

                planned = true;
                break;
            }


            if (!planned)
            {
                _parts.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        //next, insert parts got from new colletion, but missing in old list of parts
        foreach (var descr in descriptions)
        {
            var groupId = descr.GroupId;
            // Skips any description whose GroupId is already present, including one added earlier
            // in this loop, so among duplicate incoming GroupIds only the first is added. The
            // incoming object itself is stored, with its text as given.
            if (!_parts.All(part => part.GroupId != groupId))
            {
                continue;
            }

            _parts.Add(descr);
            modified = true;
        }

        return modified;
    }

    public PartDescription FindPartWithRootTable(string table)
    {
        if (table == null)
        {
            throw new ArgumentNullException("table");
        }

        // Matches on the first entry of Tables only and skips parts without a table list; returns
        // null when nothing matches.
        return _parts.FirstOrDefault(p => p.Tables != null && p.Tables[0] == table);
    }

    public override int GetHashCode()
    {
        //this is done to avoid recompiling of query expressions with parameters
        return _parts.Count > 0 ? _parts[0].GetHashCode() : 0;
    }

    /// <summary>
    /// Two descriptions are equal when both are empty or when their first parts are equal; if only
    /// one side is empty the result is false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj is not QueryDescription other)
        {
            return false;
        }

        if (_parts.Count > 0 && other._parts.Count > 0)
        {
            return _parts[0].Equals(other._parts[0]);
        }

        return _parts.Count == 0 && other._parts.Count == 0;
    }

    #endregion

    #region Fields

    private List<PartDescription> _parts = new();

    #endregion

    #region Constructors

    public QueryDescription()
    {
    }

    #endregion

    #region Nested type: PartDescription

    [Serializable]
    [DataContract]
    public class PartDescription
    {
        #region Constructors

        public PartDescription()
        {
        }

        public PartDescription(string groupId) => _groupId = groupId;

        #endregion

        #region Properties

        [DataMember]
        [XmlArray]
        public string[] Tables
        {
            get => _tables;
            set => _tables = value;
        }

        [DataMember]
        public string QueryStr
        {
            get => _queryStr;
            set => _queryStr = value;
        }

        /// <summary>
        /// Query is excluded from XML and, lacking DataMember, from the data contract, so it comes
        /// back null after deserialization.
        /// </summary>
        [XmlIgnore]
        public ISqlQuery Query
        {
            get => _query;
            set => _query = value;
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsCustom
        {
            get => _isCustom;
            set => _isCustom = value;
        }

        [DataMember]
        [XmlAttribute]
        public string GroupId
        {
            get => _groupId;
            set => _groupId = value;
        }

        [DataMember]
        [XmlElement]
        [DefaultValue(null)]
        public string Comments
        {
            get => _comments;
            set => _comments = value;
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsUseTop
        {
            get => _isUseTop;
            set => _isUseTop = value;
        }

        /// <summary>
        /// XmlSerializer omits Top when it equals 1, so the field initializer of _top must stay 1
        /// or an omitted value would read back differently.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        [DefaultValue(1)]
        public int Top
        {
            get => _top;
            set => _top = value;
        }

        #endregion

        #region Fields

        private string[] _tables;
        /// <summary>
        /// The empty-string defaults keep QueryStr and GroupId non-null for instances built through
        /// a constructor; Merge calls Equals on QueryStr and compares GroupId directly.
        /// </summary>
        private string _queryStr = string.Empty;
        private bool _isCustom;
        private string _groupId = string.Empty;
        private string _comments;
        private bool _isUseTop;
        private int _top = 1;
        private ISqlQuery _query;

        #endregion
    }

    #endregion
}
