using System;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Web;
using System.Reflection;
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Storage;
using System.Data.Common;

namespace PADService
{
public static partial class h
{
	static readonly byte[] _emptyBytes = new byte[0];

	/// <summary>
	///	Checks if given string contains only asterisks; empty or null give false
	/// </summary>
	/// <param name="v">String to test</param>
	/// <returns></returns>
	public static bool asterisks(string v)
	{
		if(string.IsNullOrWhiteSpace(v))return false ;
		foreach(var c in v)
			if(c != '*')
				return false ;
		return true ;
	}

	/// <summary>
	/// Compare strings ignoring case, ignore nulls
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns>true if strings are different</returns>
	public static bool difIC(string a, string b)
	{
		if(a == null) a = "";
		if(b == null) b = "";
		return 0 != string.Compare(a, b, true);
	}

	public static bool eqlIC(string a, string b)
	{
		if(a == null) a = "";
		if(b == null) b = "";
		return 0 == string.Compare(a, b, true);
	}

	public static bool eql(string a, string b)
	{
		if(a == null) a = "";
		if(b == null) b = "";
		return 0 == string.CompareOrdinal(a, b);
	}
	public static bool v(string a) { return !string.IsNullOrEmpty(a); }

	/// <summary>
	/// z as in zero is empty, it is same as !v(string)
	/// </summary>
	/// <param name="a"></param>
	/// <returns></returns>
	public static bool z(string a) { return string.IsNullOrEmpty(a); }

	/// <summary>
	/// Both DBNull and a value whose ToString is empty give false.
	/// </summary>
	public static bool v(DataRow r, int c) { return !r.IsNull(c)&&!string.IsNullOrEmpty(r[c].ToString()); }

	public static string str(DataRow r, int c)
	{
		if(!r.IsNull(c)) return r[c].ToString();
		else return null ;
	}

	public static Guid guid(DataRow r, int c)
	{
		object val = r[c] ;
		if(val is Guid) return (Guid)val ;
		var str = val as string ;
		// A string that is not a valid Guid throws. Any type other than Guid or string gives
		// Guid.Empty.
		if(str != null) return new Guid(str) ;
		return Guid.Empty ;
	}
	public static string str(ReaderWrapper r, int c)
	{
		if(r.IsDBNull(c)) return null ;
		try{
			// GetString throws for columns that are not string-typed, so the value's ToString is
			// tried next. Null comes back only when both attempts fail.
			return r.GetString(c) ; }catch{} // Could probably throw but who cares
		try{
			return r[c].ToString() ; }catch{}
		return null ;
	}

	/// <summary>
	/// Get value from reader into bool variable, accept for boolean, ints, and strings ( SQL .NET itself fails to convert types varchar ) empty strings, ' ','0', 'F', 'n', 'N', '-' all convert to false
	/// </summary>
	/// <param name="r">Datarow or DBReader</param>
	/// <param name="c">Column index</param>
	/// <returns></returns>
	public static bool bit(DataRow r, int c)
	{
		if(r.IsNull(c)) return false ;
		if(r[c] is bool) return (bool)r[c] ;
		if(r[c] is byte) return (byte)r[c] != 0 ;
		if(r[c] is short) return (short)r[c] != 0 ;
		if(r[c] is int) return (int)r[c] != 0 ;
		if(r[c] is long) return (long)r[c] != 0 ;
		if(r[c] is decimal) return (decimal)r[c] != 0 ;
		// A char or the first char of a string is false when it is a space, '0', 'N', 'F', '-' or
		// NUL. For example "Yes" and "1" give true, while "No", "0" and "" give false. Any other
		// type, such as double, gives false.
		if(r[c] is char) return " 0NnFf-\0".IndexOf((char)r[c]) < 0 ;
		if(r[c] is string) return ((string)r[c]).Length > 0 && " 0NnFf-\0".IndexOf(((string)r[c])[0]) < 0 ;
		return false ;
	}

	/// <summary>
	/// See other bit method!
	/// </summary>
	public static bool bit(ReaderWrapper r, int c)
	{
		if(r.IsDBNull(c)) return false ;
		if(r[c] is bool) return (bool)r[c] ;
		if(r[c] is byte) return (byte)r[c] != 0 ;
		if(r[c] is short) return (short)r[c] != 0 ;
		if(r[c] is int) return (int)r[c] != 0 ;
		if(r[c] is long) return (long)r[c] != 0 ;
		if(r[c] is decimal) return (decimal)r[c] != 0 ;
		if(r[c] is char) return " 0NnFf-\0".IndexOf((char)r[c]) < 0 ;
		if(r[c] is string) return ((string)r[c]).Length > 0 && " 0NnFf-\0".IndexOf(((string)r[c])[0]) < 0 ;
		return false ;
	}

	public static DateTime? d(DataRow r, int c)
	{
		if(r.IsNull(c)) return null ;
		return Convert.ToDateTime(r[c]) ;
	}

	public static DateTime dt(DataRow r, int c, DateTime def = default(DateTime))
	{
		if(r.IsNull(c)) return def ;
		return Convert.ToDateTime(r[c]) ;
	}

	public static DateTime? d(ReaderWrapper r, int c)
	{
		if(r.IsDBNull(c)) return null ;
		try{
			return r.GetDateTime(c) ; }catch{} // Could probably throw but who cares
		try{
			return Convert.ToDateTime(r[c]) ; }catch{}
		// A value that cannot be converted returns null, the same as DBNull, so callers cannot
		// tell the two apart.
		return null ;     // Could fail to convert like '19800101' when Convert expects '1800-01-01'
	}

	public static int i32(DataRow r, int c)
	{
		if(r.IsNull(c)) return 0 ;
		return Convert.ToInt32(r[c]) ;
	}

	public static int i32(ReaderWrapper r, int c)
	{
		if(r.IsDBNull(c)) return 0 ;
		try{
			return r.GetInt32(c) ; }catch{} // Could probably throw but who cares
		try{
			// A value that cannot be converted returns 0, the same as NULL or a stored 0.
			return Convert.ToInt32(r[c]) ; }catch{}
		return 0 ;
	}
	public static long i64(DataRow r, int c)
	{
		if(r.IsNull(c)) return 0 ;
		return Convert.ToInt64(r[c]) ;
	}

	public static byte[] bin(DataRow r, int c)
	{
		if(r.IsNull(c)) return null ;
		return (byte[])r[c] ;
	}

	public static byte[] bin(ReaderWrapper r, int c)
	{
		if(r.IsDBNull(c)) return null ;
		// GetBytes with a null buffer returns the field length. A zero length returns the shared
		// empty array instead of allocating a new one.
		long n = r.GetBytes(c, 0, null, 0, 0) ;
		if(n == 0) return _emptyBytes ;
		var m = new byte[n] ;
		r.GetBytes(c, 0, m, 0, (int)n) ;
		return m ;
	}

	/// <summary>
	/// This function says that our dates (in db) are stored as UTC so we can convert them to local time because dateTime.ToString() returns local time; because some particiliar client insists that all times are local
	/// </summary>
	/// <param name="o"></param>
	public static void ConvertDatesToLocal(object o)
	{
		// Only DateTime? properties are converted, including non-public ones; plain DateTime
		// properties and fields are left alone. Local values are skipped so they are not shifted
		// twice; ToLocalTime treats Unspecified as UTC.
		foreach(var p in o.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic))
		{
			if(p.PropertyType == typeof(DateTime?))
			{
				var dv = p.GetValue(o) ;
				if(dv != null)
				{
					DateTime? d = (DateTime?)dv ;
					if(d.Value.Kind != DateTimeKind.Local)
					{
						dv = d.Value.ToLocalTime() ;
						p.SetValue(o, dv) ;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sums the character codes and takes the remainder. For example, "ab" with max 10 gives
	/// (97+98) % 10 = 5. max must be non-zero, and anagrams give the same result.
	/// </summary>
	public static int GetHash(string s, int max)
	{
		int r = 0 ;
		for(int h = 0; h < s.Length; h++)
			r += s[h] ;
		return r % max ;
	}

	/// <summary>
	/// Use this to covert derivedDst from objectA from baseSrc of objectB as long as derivedDst represents only base part of objectA.  Both objects can be same
	/// </summary>
	/// <param name="baseSrc"></param>
	/// <param name="derivedDst"></param>
	public static void CopyPublicProperties(object baseSrc, object derivedDst)
	{
		// Properties are read from baseSrc's runtime type and set on derivedDst, so derivedDst
		// must have each of them with a setter, or SetValue throws.
		var bp = baseSrc.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance);
		foreach(var it in bp)
		{
			it.SetValue(derivedDst, it.GetValue(baseSrc)) ;
		}
	}

}

}
