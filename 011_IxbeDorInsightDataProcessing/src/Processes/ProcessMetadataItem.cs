/*
 * Base for metadata items keyed by string; the shorter constructors build a MetadataType from a
 * type kind, optional length and nullable flag, then chain to the first one.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public abstract class ProcessMetadataItem : MetadataItem<string>
    {
        protected ProcessMetadataItem( string key, string name, string dbname, MetadataType type )
            : base( key, name, dbname, type )
        { }

        protected ProcessMetadataItem( string key, string name, string dbname, ETypeKind kind, int? length = default, bool nullable = false )
            : this ( key, name, dbname, new MetadataType ( kind, length, nullable ) )
        { }

        /// <summary>
        /// A bool fifth argument binds here, since bool does not convert to the int? length of the
        /// overload above.
        /// </summary>
        protected ProcessMetadataItem( string key, string name, string dbname, ETypeKind kind, bool nullable )
            : this ( key, name, dbname, new MetadataType ( kind, nullable ) )
        { }
    }
}
