/*
 * Identifies a table group by the ordered list of its tables' source document ids, so that groups
 * can be compared and used as hash keys. A key is built from a TableGroup (optionally with a full
 * name and the group's string form), from a raw id list, or by a serializer through the
 * parameterless constructor and the setters. Equality and IsKeyOf both compare the id lists
 * position by position. FullName and TableName are carried along but play no part in equality or
 * hashing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    [Serializable]
    [DataContract]
    public class TableGroupKey : IEquatable<TableGroupKey>
    {
        private List<Guid> _tableIds = new List<Guid>();
        private string _fullName = string.Empty;
        private string _tableName = string.Empty;

        public TableGroupKey()
        {

        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes to that list change
        /// this key's identity.
        /// </summary>
        public TableGroupKey(List<Guid> tableIds)
        {
            _tableIds = tableIds;
        }

        /// <summary>
        /// Collects ids in the group's table order, which matters because equality compares
        /// position by position.
        /// </summary>
        public TableGroupKey(TableGroup tableGroup)
        {
            foreach (var source in tableGroup.Tables)
            {
                _tableIds.Add(source.SourceDocument.Id);
            }
        }

        public TableGroupKey(TableGroup tableGroup, string fullName)
        {
            foreach (var source in tableGroup.Tables)
            {
                _tableIds.Add(source.SourceDocument.Id);
            }

            _fullName = fullName;
            // TableName takes the group's ToString text.
            _tableName = tableGroup.ToString();
        }

        /// <summary>
        /// Written by the data contract serializer but skipped by XmlSerializer, like FullName
        /// below.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        
        }

        [DataMember]
        [XmlIgnore]
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        
        }

        [XmlArray]
        [DataMember]
        public List<Guid> TableIds
        {
            get { return _tableIds; }
            set { _tableIds = value; }
        }

        /// <summary>
        /// Counts must match, then each id is checked against the table at the same index. For
        /// example, ids [A, B] match tables A, B but not B, A. A null group throws
        /// ArgumentNullException.
        /// </summary>
        public bool IsKeyOf(TableGroup tableGroup)
        {
            if( tableGroup == null)
            {
                throw new ArgumentNullException("tableGroup");
            }

            if (this.TableIds.Count != tableGroup.Tables.Count)
            {
                return false;
            }

            for (int i = 0; i < this.TableIds.Count; ++i)
            {
                if (this.TableIds[i] != tableGroup.Tables[i].SourceDocument.Id)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator ==(TableGroupKey tableGroupKey1, TableGroupKey tableGroupKey2)
        {
            return object.Equals(tableGroupKey1, tableGroupKey2);
        }

        public static bool operator !=(TableGroupKey tableGroupKey1, TableGroupKey tableGroupKey2)
        {
            return !object.Equals(tableGroupKey1, tableGroupKey2);
        }

        /// <summary>
        /// Two keys are equal only if their lists have the same length and the same Guid at each
        /// index.
        /// </summary>
        public bool Equals(TableGroupKey tableGroupKey)
        {
            // The overloaded == goes through object.Equals, which treats a null argument as equal
            // to default without calling back into this method, so null returns false.
            if (tableGroupKey == default(TableGroupKey))
            {
                return false;
            }
            if (tableGroupKey.TableIds.Count != this.TableIds.Count)
            {
                return false;
            }
            for (int i = 0; i < this.TableIds.Count; ++i)
            {
                if (tableGroupKey.TableIds[i] != this.TableIds[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            // The same reference short-circuits; any object that is not a TableGroupKey becomes
            // null through "as" and so compares unequal.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            return Equals(obj as TableGroupKey);
        }

        /// <summary>
        /// XOR ignores order, so keys that are equal under ordered comparison get equal hashes,
        /// while reordered lists collide. A repeated id cancels out, so [A, A] hashes to 0, the
        /// same as an empty list.
        /// </summary>
        public override int GetHashCode()
        {
            int key = 0;
            foreach (Guid id in _tableIds)
            {
                key = key ^ id.GetHashCode();
            }
            return key;
        }
    }
}
