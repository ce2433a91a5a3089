/*
 * Produces database object names that differ on each call. An optional prefix, escaped against the
 * separator, is combined with an id from a per-instance atomic counter and, for most database
 * types, the process id. The result is limited to the database type's maximum length, and Oracle
 * is handled by trimming the prefix until the name fits in UTF-8 bytes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Common;
namespace IxbeDor.Insight.DBCore
{
	public sealed class UniqueDbNameGenerator
	{
		public UniqueDbNameGenerator(string separator = null, int minLength = 0)
		{
			if (minLength < 0)
			{
				throw new ArgumentOutOfRangeException("minLength", minLength, $"{"minLength"} < 0");
			}
			Separator = separator ?? string.Empty;
			MinLength = minLength;
		}

		public string GetName(EDatabaseType databaseType, object prefix = null)
		{
			int maxLength = DbStringName.GetMaxLength(databaseType);
			string name = DbStringName.Escape(Convert.ToString(prefix, CultureInfo.InvariantCulture), Separator);
			string id = GetId(databaseType);
			if (databaseType != EDatabaseType.Oracle)
			{
				return NameGenerator.MakeName(name, id, Separator, MinLength, maxLength);
			}
			return MakeOracleName(name, id, maxLength);
		}

		private ulong GetIndex()
		{
			// Interlocked keeps ids distinct across threads sharing one instance; the first id is
			// built from 1.
			return (ulong)Interlocked.Increment(ref Index);
		}

		private string GetId(EDatabaseType databaseType)
		{
			string idIndex = LongNameFormatter.ToString(GetIndex());
			switch (databaseType)
			{
			case EDatabaseType.SQLite:
			case EDatabaseType.MsSqlCompact:
				return idIndex;
			case EDatabaseType.Oracle:
			case EDatabaseType.MsSqlServerExpress:
			case EDatabaseType.MS_SQL_Server:
				break;
			}
			// Oracle, both SQL Server types and any unlisted type get
			// "<counter><separator><process id>"; SQLite and MsSqlCompact get only the counter.
			return idIndex + Separator + ProcessId.Value;
		}

		private string MakeOracleName(string name, string index, int maxLength)
		{
			// Drops one prefix character per pass until the UTF-8 byte count is within maxLength.
			// The last pass keeps one character, and its result is returned even if still too
			// long. A null prefix gets a single pass.
			int usedAsName = name?.Length ?? 0;
			string result;
			do
			{
				result = NameGenerator.MakeName(name?.Substring(0, usedAsName), index, Separator, MinLength, maxLength);
				usedAsName--;
			}
			while (Encoding.UTF8.GetByteCount(result) > maxLength && usedAsName > 0);
			return result;
		}

		/// <summary>
		/// Computed once per process and shared by all instances.
		/// </summary>
		private static readonly Lazy<string> ProcessId = Lazy.Create(() => LongNameFormatter.ToString(Process.GetCurrentProcess().Id));
		private long Index;

		public string Separator { get; }

		public int MinLength { get; }
	}
}
