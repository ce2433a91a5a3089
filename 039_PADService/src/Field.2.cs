/*
 * Field2 pairs a Field with its owning Document2, its Session2 and an earlier snapshot in Prev,
 * and works out per-field flags from the session state, the parent document's state and value
 * differences. HasBeenChanged answers false once the session is finished, while IsValid,
 * IsRecognized, IsValidated and IsChanged only answer true or a value after it is finished. Global
 * disposes the shared service timer when the web application ends. h gathers static helpers:
 * module-name matching, null-tolerant case-insensitive comparison, forgiving column readers for
 * DataRow and ReaderWrapper, and reflection-based property copying and date conversion.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web;
using IxbeDor.Insight.ProductApplication.AKCO;
using IxbeDor.Insight.ProductApplication.Exception;
using IxbeDor.Insight.Storage.Defs;
using IxbeDor.Insight.Storage.Serializable;
using PADService;

namespace PADService
{
/*==================================================================================*/
[Serializable, DebuggerDisplay("Document = {Parent.Document.DocumentGuid}"+", Name = {Field.FieldName}"+", RowNumber = {Field.RowNumber}"+", Table = {Field.TableName}"+", Value = {Field.Value}")]
public class Field2 {
	/// <summary>
	/// Null Parent marks a batch field, which HasBeenChanged handles through the session's batch
	/// list instead of a document's list.
	/// </summary>
	public Document2 Parent;
	/// <summary>
	/// Explicitly set session; when null the Session getter falls back to the parent document's
	/// session.
	/// </summary>
	Session2         _session;

	public readonly Field Field;
	/// <summary>
	/// Earlier snapshot of the same field; HasBeenChanged and HasBeenRecognized compare against its
	/// raw Field.Value.
	/// </summary>
	public Field2 Prev;
	public bool   HasEverBeenChanged, HasEverBeenRecognized, HasEverBeenValidated;
	public int    ChangedCharacterCount, TotalChangedCharacterCount;
	public string ValuePrevious, ValuePreviousManual;

	/// <summary>
	/// Null means not yet known; IsValid passes HasEverBeenValidInManual through once the session
	/// is finished.
	/// </summary>
	public  bool?  HasEverBeenValidInAutomatic = null, HasEverBeenValidInManual = null;
	public  bool   ValueIsFromAutomaticModule;

	public Field2 ()
		{}
	public Field2 (Field f, Document2 d, Session2 s) {
		Field = f;
		Parent = d;
		Session = s; }

	public Session2 Session {
		// An explicit session wins, then Parent.Parent; with neither set this yields null, so
		// every flag getter that reads Session needs one of them.
		get { return _session == null ? Parent == null ? null : Parent.Parent : _session; }
		set { _session = value; }}
	/// <summary>
	/// Text confidence parsed as a double; null or unparsable text gives 0, and "85" gives 85, so
	/// Confidence below gives 0.85.
	/// </summary>
	public         double ConfidenceFormatted {get { double d; return double.TryParse(Field.Confidence, out d) ? d : 0;}}
	public         double Confidence {get {return ConfidenceFormatted / 100.0;}}

	// document headers have no initial value, all fields are considered changes
	public    bool HasBeenChanged {
		get {
			if (Session.IsFinished) // calculated values for DB
				return false;
			// Removed or rejected documents never report changes, even when listed in
			// ChangedFields.
			if (Parent != null) {
				if (Parent.HasBeenRemoved || Parent.HasBeenRejected)
					return false;
				if (Parent.ChangedFields != null)
					foreach (Field2 f in Parent.ChangedFields)
						if (f == this)
							return true;
				// document header field v2.3, PAD-46: includes inserted fields
				if (Field != null && Session.IsManualModule) {
					// Case-insensitive: a previous "abc" and a current "ABC" do not count as a
					// change.
					if (Prev != null && Prev.Field != null && h.difIC(Prev.Field.Value, Field.Value))
						return true;
					// In manual modules a value appearing where the previous one was missing or
					// empty counts as a change, except in the Scan module.
					if ((Prev == null || Prev.Field == null || string.IsNullOrEmpty(Prev.Field.Value)) &&
					    Session.Session.ModuleName != "Scan" && !string.IsNullOrEmpty(Field.Value))
						return true;
				}
			}
			else { // Batch fields
				// Batch fields are looked up in the session's list, and the value checks below run
				// in any module.
				if (Session.ChangedBatchFields != null)
					foreach (Field2 f in Session.ChangedBatchFields)
						if (f == this)
							return true;
				// batch fields handling is to avoid trying to populate the DB table in the same way the document tables are
				// will work regardless of module but will only happen in the module that inserts/changes the field
				if (Field != null) {
					if (Prev != null && Prev.Field != null && h.difIC(Prev.Field.Value, Field.Value))
						return true;
					if ((Prev == null || Prev.Field == null || string.IsNullOrEmpty(Prev.Field.Value)) &&
					    !string.IsNullOrEmpty (Field.Value))
						return true;
				}}
			return false;
		}}
	public bool? IsValid {
		get {
			// && binds tighter than ||, so this is null when the parent is rejected or the session
			// is not finished, and otherwise the manual-validity flag.
			return Parent != null && Parent.HasBeenRejected || !Session.IsFinished ?
				null : HasEverBeenValidInManual;
		}}
	public bool IsRecognized {
		get {
			// True only when the session is finished, the parent is not rejected and the field was
			// recognized at some point.
			return !(Parent != null && Parent.HasBeenRejected || !Session.IsFinished // calculated values
				|| !HasEverBeenRecognized);
		}}
	public bool IsValidated {
		get {
			return !(Parent != null && Parent.HasBeenRejected || !Session.IsFinished // calculated values
				|| !HasEverBeenValidated);
		}}
	public bool IsChanged {
		get {
			// Compares the display Value, which is "***" for secure fields, against ValuePrevious
			// case-insensitively.
			return Session.IsFinished
				&& h.difIC(Value, ValuePrevious) && HasEverBeenChanged; }}
	public bool    HasBeenRecognized {
		get {
			// False for removed documents, for a null value, or when the value equals Prev's
			// ignoring case; otherwise true only in an automatic module.
			return !(Parent != null && Parent.HasBeenRemoved // means don't insert rows for removed documents
				|| Field.Value == null || (Prev != null && Prev.Value != null && !h.difIC (Prev.Field.Value, Field.Value))) &&
				Session.IsAutomaticModule;
		}}
	public bool    HasBeenValidated {
		get {
			return !(Parent != null && Parent.HasBeenRemoved) &&
				Session.IsValidateModule;
		}}
	public bool    MakeSecure   {get {return false;}}
	/// <summary>
	/// Secure fields show "***" unless the stored value is already all asterisks; before
	/// InsightDataDBSecureField.Load nothing counts as secure.
	/// </summary>
	public string  Value        {get {return !InsightDataDBSecureField.IsSecure (Field) || h.asterisks (Field.Value) ? Field.Value : "***";}}
	/// <summary>
	/// Batch is checked first, so a batch field with a FolderClass is still "Batch"; a non-empty
	/// FolderClass gives "Folder".
	/// </summary>
	public string  FieldType    {get {return Field.IsBatchField ? "Batch" : h.v (Field.FolderClass) ? "Folder" : "Document";}}
	public string  DocLabel     {get {return Parent == null ? null : Parent.Document.Label;}}
}
/*==================================================================================*/
public class Global : HttpApplication {
	protected void Application_Start (object sender, EventArgs e) {}
	protected void Session_Start (object sender, EventArgs e) {}
	protected void Application_BeginRequest (object sender, EventArgs e) {}
	protected void Application_AuthenticateRequest (object sender, EventArgs e) {}
	protected void Application_Error (object sender, EventArgs e) {}
	protected void Session_End (object sender, EventArgs e) {}
	/// <summary>
	/// The timer is disposed and then cleared, so a later Application_End or check sees null
	/// instead of a disposed timer.
	/// </summary>
	protected void Application_End (object sender, EventArgs e) {
		Log.Trace ("Application_End");
		if (PADService.Timer != null) {
			Log.Trace ("PADService.Timer.Dispose");
			PADService.Timer.Dispose ();
			PADService.Timer = null; }}
}
/*==================================================================================*/
public static class h {
	public const string ScanModuleExe = "scan.exe";
	// module unique ID independent of full name
	public static bool moduleEqual (string moduleUniqueId, string moduleExe) {
		if (string.IsNullOrWhiteSpace (moduleUniqueId)) return false;
		moduleUniqueId = moduleUniqueId.ToLower ();
		return moduleUniqueId == moduleExe || (
			moduleUniqueId.Length > moduleExe.Length &&
			moduleUniqueId.EndsWith (moduleExe) &&
			!char.IsLetterOrDigit (moduleUniqueId [moduleUniqueId.Length - moduleExe.Length - 1])); }
	public static bool moduleIsReleaseExe (string moduleUniqueId) {
		return moduleEqual (moduleUniqueId, "release.exe"); }
	public static bool moduleIsScanExe (string moduleUniqueId) {
		return moduleEqual (moduleUniqueId, ScanModuleExe); }
	public static bool moduleIsQCExe (string moduleUniqueId) {
		return moduleEqual (moduleUniqueId, "qc.exe"); }

	/// <summary>
	/// True only for a non-blank string made entirely of '*': "***" gives true, "" and "a*" give
	/// false.
	/// </summary>
	public static bool asterisks (string v) {
		if (string.IsNullOrWhiteSpace(v)) return false;
		foreach (char c in v) {
			if (c != '*') return false; }
		return true; }
	/// <summary>
	/// Null is treated as empty, so null and "" are equal; comparison ignores case under the
	/// current culture.
	/// </summary>
	public static bool difIC (string a, string b) {
		if (a == null) a = "";
		if (b == null) b = "";
		return string.Compare (a, b, true) != 0; }
	public static bool eqlIC (string a, string b) {
		if (a == null) a = "";
		if (b == null) b = "";
		return string.Compare (a, b, true) == 0; }
	public static bool v (string a) {return !string.IsNullOrEmpty (a);	}
	public static bool z (string a) {return  string.IsNullOrEmpty (a);	}
	/// <summary>
	/// True when the column is not DBNull and its text is non-empty.
	/// </summary>
	public static bool v (DataRow r, int c) {return !r.IsNull (c) && !string.IsNullOrEmpty (r [c].ToString ());}
	public static string str (DataRow r, int c) {return r.IsNull (c) ? null : r [c].ToString ();}
	/// <summary>
	/// Tries a typed read, then the indexer's text; any exception is swallowed and null returned
	/// when both fail.
	/// </summary>
	public static string str (IxbeDor.Insight.DataBaseManager.SQLLayer.ReaderWrapper r, int c) { // does not work with != implementation of MySql
		if (r.IsDBNull(c)) return null;
		try { return r.GetString(c);} catch {}
		try { return r[c].ToString(); } catch {}
		return null;}
	/// <summary>
	/// Non-zero numbers are true; chars and strings are false when the first character is a space,
	/// '0', 'N', 'n', 'F', 'f', '-' or NUL, so "Yes" is true, "no" and "" are false; other column
	/// types are false.
	/// </summary>
	public static bool bit (DataRow r, int c) {
		if (r.IsNull(c)) {
			return false;}
		if (r [c] is bool) {
			return (bool) r [c];}
		if (r [c] is byte) {
			return 0 != (byte) r [c];}
		if (r [c] is short) {
			return 0 != (short) r [c];}
		if (r [c] is int) {
			return 0 != (int) r [c];}
		if (r [c] is long) {
			return 0 != (long) r [c];}
		if (r [c] is decimal) {
			return 0 != (decimal) r [c];}
		if (r [c] is char) {
			return " 0NnFf-\0".IndexOf ((char)r [c]) < 0;}
		if (r [c] is string) {
			return ((string) r [c]).Length > 0 && " 0NnFf-\0".IndexOf (((string) r [c]) [0]) < 0;}
		return false;}
	public static DateTime? d (DataRow r, int c) {
		return r.IsNull (c) ? new DateTime? () : new DateTime? (Convert.ToDateTime (r [c]));}
	public static DateTime? d (IxbeDor.Insight.DataBaseManager.SQLLayer.ReaderWrapper r, int c) { // does not work with != implementation of MySql
		if (r.IsDBNull (c)) return new DateTime? ();
		try {return new DateTime? (r.GetDateTime (c));} catch {}
		try {return new DateTime? (Convert.ToDateTime (r [c]));} catch {}
		return new DateTime? ();} // try to read it as a date or string
	/// <summary>
	/// DBNull gives 0; an unconvertible value makes Convert.ToInt32 throw.
	/// </summary>
	public static int i32 (DataRow r, int c) {return r.IsNull (c) ? 0 : Convert.ToInt32 (r [c]);}
	public static int i32 (IxbeDor.Insight.DataBaseManager.SQLLayer.ReaderWrapper r, int c) { // does not work with != implementation of MySql
		if (r.IsDBNull (c)) {
			return 0;}
		try {return r.GetInt32 (c);} catch {}
		try {return Convert.ToInt32 (r [c]);} catch {}
		return 0;}
	public static long i64 (DataRow r, int c) {
		return r.IsNull(c) ? 0L : Convert.ToInt64 (r[c]); }
	static readonly byte[] _emptyBytes = new byte[0];
	public static byte[] bin(DataRow r, int c) {
		return r.IsNull(c) ? null : (byte[]) r[c];}
	public static byte[] bin(IxbeDor.Insight.DataBaseManager.SQLLayer.ReaderWrapper r, int c) { // does not work with != implementation of MySql
		if (r.IsDBNull(c)) {
			return null;}
		// The first call passes a null buffer to get the length, then a buffer of exactly that
		// size is filled; an empty value returns the same shared empty array each time.
		var len = r.GetBytes (c, 0, null, 0, 0);
		if (len == 0) {
			return _emptyBytes;}
		var b = new byte[len];
		r.GetBytes (c, 0, b, 0, (int) len);
		return b;
	}
	// used so we can save the times in a consistent timezone
	// this is in part to deal with the MS Sql CE 3.5's tendency of converting datetime to local time automatically
	public static void ConvertDatesToLocal (object o) {
		// Covers public and non-public instance DateTime? properties; Utc and Unspecified values
		// are both shifted with ToLocalTime, which treats Unspecified as UTC.
		foreach (var p in o.GetType ().GetProperties (System.Reflection.BindingFlags.NonPublic |
		                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
			if (p.PropertyType == typeof (DateTime?)) {
				object v = p.GetValue (o);
				if (v != null) {
					DateTime dt = ((DateTime?) v).Value;
					if (dt.Kind != DateTimeKind.Local) {
						v = ((DateTime?) v).Value.ToLocalTime ();
						p.SetValue (o, v); }}}}}
	/// <summary>
	/// Sums character codes and takes the remainder: "ab" gives 97 + 98 = 195, and 195 % 10 = 5;
	/// anagrams hash alike and max 0 throws.
	/// </summary>
	public static int GetHash (string s, int max) {
		int sum = 0;
		for (int i=0; i<s.Length; i++) {
			sum += s [i];}
		return sum % max; }
	// used to simplify client & server code
	// change doesn't propagate by itself either way
	public static void CopyPublicProperties (object baseSrc, object derivedDst) {
		// Properties come from the source's runtime type and are set on the destination with the
		// same PropertyInfo, so the destination must be of that type or derived from it.
		foreach (var p in baseSrc.GetType ().GetProperties (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) {
			p.SetValue (derivedDst, p.GetValue (baseSrc)); }}
}
}
