/*
 * Describes how one column maps from an old table schema (Source) to a new one (Target), for
 * comparing two versions of storage tables. A null Source marks a column being added, and a null
 * Target marks a column being dropped. The flag properties classify an update between the two
 * columns: rename, type or string-length change, key or index added or removed, and clustering
 * change. ToString renders both sides as one readable line.
 */
using System;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// The base pair holds Source as First and Target as Second, so a null in either slot encodes
    /// an insert or a delete.
    /// </summary>
    public class ColumnConsistencyLink : Pair<EntityColumn, EntityColumn>
    {
        /// <summary>
        /// An insert link has no Source column, which is what IsInserting tests.
        /// </summary>
        public static ColumnConsistencyLink CreateInsertColumn(EntityColumn target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            return new ColumnConsistencyLink(null, target);
        }

        public static ColumnConsistencyLink CreateDeleteColumn(EntityColumn source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return new ColumnConsistencyLink(source, null);
        }

        /// <summary>
        /// An update link needs both sides, because the key, index and conversion checks compare
        /// the two columns.
        /// </summary>
        public static ColumnConsistencyLink CreateUpdateColumns(EntityColumn source, EntityColumn target)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            return new ColumnConsistencyLink(source, target);
        }

        /// <summary>
        /// The constructor is private, so links are built only through the three factories, and
        /// every link has at least one non-null side.
        /// </summary>
        private ColumnConsistencyLink(EntityColumn source, EntityColumn target)
            : base(source, target)
        {
        }

        public EntityColumn Source
        {
            get { return First; }
        }

        public EntityColumn Target
        {
            get { return Second; }
        }

        public bool IsInserting
        {
            get
            {
                return Source == null;
            }
        }

        public bool IsDeleting
        {
            get
            {
                return Target == null;
            }
        }

        public bool IsNameConversion
        {
            get
            {
                // The column names are compared with ordinal string equality, so a change in case
                // alone counts as a rename.
                return ((Source != null) && (Target != null) && (Source.ColumnName != Target.ColumnName));
            }
        }
        public bool IsTypeConversion
        {
            get
            {
                // String columns that differ only in length also count as a type change. For
                // example, String length 50 becoming String length 100 gives true, while two equal
                // String columns give false.
                return
                ((Source != null) && (Target != null) && ((Source.ColumnType != Target.ColumnType)
                    || ((((Source.ColumnType == ETypeKind.String) && (Target.ColumnType == ETypeKind.String)) && (Source.Length != Target.Length)))));
            }
        }

        public bool IsUnaltered
        {
            get
            {
                // Insert and delete are tested before the key and index flags, so those flags,
                // which read both sides, are never evaluated when a side is null.
                return !IsNameConversion && !IsTypeConversion && !IsDeleting && !IsInserting && !IsKeyAdded && !IsKeyDeleted && !IsIndexAdded && !IsIndexDeleted;
            }
        }

        public bool IsKeyDeleted
        {
            get
            {
                // Reads both Source and Target directly, so it is meant for update links where
                // both columns exist.
                return Source.IsKeyField && !Target.IsKeyField;
            }
        }
        public bool IsIndexDeleted
        {
            get
            {
                return Source.IsIndexedField && !Target.IsIndexedField;
            }
        }
        public bool IsKeyAdded
        {
            get
            {
                return !Source.IsKeyField && Target.IsKeyField;
            }
        }
        public bool IsIndexAdded
        {
            get
            {
                return !Source.IsIndexedField && Target.IsIndexedField;
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each side is written as "Empty" when absent, so an insert reads "Empty ->
            // table.column ...".
            if (Source == null)
            {
                sb.Append("Empty");
            }
            else
            {
                sb.Append(Source.ParentTable.FriendlyName);
                sb.Append(".");
                sb.Append(Source.ColumnName);
                string indexes = "";
                if (Source.IsKeyField)
                {
                    indexes = "Key ";
                }
                if (Source.IsIndexedField)
                {
                    indexes += "Index";
                }
                // The suffix is "Key Index" when both flags are set, or "Key " with a trailing
                // space when only the key flag is set.
                sb.AppendFormat(" ({0} ({1})) {2}", Source.DbType, Source.Length, indexes);
            }

            sb.Append(" -> ");

            if (Target == null)
            {
                sb.Append("Empty");
            }
            else
            {
                sb.Append(Target.ParentTable.FriendlyName);
                sb.Append(".");
                sb.Append(Target.ColumnName);
                string indexes = "";
                if (Target.IsKeyField)
                {
                    indexes = "Key ";
                }
                if (Target.IsIndexedField)
                {
                    indexes += "Index";
                }
                sb.AppendFormat(" ({0} ({1})) {2}", Target.DbType, Target.Length, indexes);
            }

            return sb.ToString();
        }

        public bool IsClusterIndexChanged
        {
            get
            {
                // Insert and delete links report false here, because only a pair of existing
                // columns can change clustering.
                return Source != null && Target != null && Source.IsClusterIndex != Target.IsClusterIndex;
            }
        }
    }    
}
