using System;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx
{
    /// <summary>
    /// Typed accessors that parse string cells and cast every other value directly.
    /// </summary>
    public static class MdxSchemaRowExtensions
    {
        // Provides string accessor for the given row.
        public static string GetString(this IMdxSchemaRow row, string name)
        {
            return Get(row, name, delegate(string item) {
                return item;
            });
        }

        // Provides integer value accessor for the given row.
        public static int GetInt(this IMdxSchemaRow row, string name)
        {
            return Get(row, name, int.Parse);
        }

        // Provides unsigned long integer value accessor for the given row.
        public static ulong GetULong(this IMdxSchemaRow row, string name)
        {
            return Get(row, name, ulong.Parse);
        }

        // Provides unsigned short integer value accessor for the given row.
        public static ushort GetUShort(this IMdxSchemaRow row, string name)
        {
            return Get(row, name, ushort.Parse);
        }

        // Provides GUID value accessor for the given row.
        public static Guid GetGuid(this IMdxSchemaRow row, string name)
        {
            return Get(row, name, Guid.Parse);
        }

        // Provides convertable value accessor for the given row.
        static TValue Get<TValue>(this IMdxSchemaRow row, string name, Func<string, TValue> parser)
        {
            if (row == null) {
                throw new ArgumentNullException("row");
            }
            object item = row.Get(name);
            if (item == null) {
                return default(TValue);
            }
            string text = item as string;
            if (text == null) {
                // A non-string cell must already be exactly TValue; a boxed int read through
                // GetULong throws InvalidCastException instead of converting.
                return (TValue)((object)item);
            }
            // Parse failures (bad format or overflow, e.g. "-1" for ulong) propagate to the
            // caller.
            return parser(text);
        }
    }
}
