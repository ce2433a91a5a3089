/*
 * Loads documents from a document store and caches lookups, and also defines small building blocks
 * used in query and drill-down processing. The static DocumentAccessor extensions offer Get, Find,
 * TryGet and GetAllByParent overloads over IDocumentAccessor<T>. Each overload reduces an
 * ObjectId, MetadataReference or IDocumentReference to an id and name pair. DocumentAccessor<T>
 * implements that interface over IReadDocumentStorage: lookups by id go to storage on every call,
 * while lookups by name use a list loaded once. FindByIdOrNameCache keeps values found by id or
 * name, including misses, behind one lock. The remaining types wrap a connection context, flatten
 * visitor results, name drill-down columns, build auto-metric queries and compare drill-down
 * filter values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing {
	#region DocumentAccessor.cs

	/// <summary>
	/// Get by name throws when nothing is found, Find returns null and TryGet reports success as a
	/// bool. Overloads that take a reference check it for null and then forward its Id and Name.
	/// </summary>
	public static class DocumentAccessor {
		/// <summary>
		/// Defers to the accessor's two-key indexer, so what happens for an unknown id is up to the
		/// implementation. In DocumentAccessor&lt;T&gt; that indexer calls Storage.LoadDocument.
		/// </summary>
		public static T Get<T>(this IDocumentAccessor<T> accessor, Guid id, string name = null) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			return accessor[id, name];
		}

		public static T Get<T>(this IDocumentAccessor<T> accessor, ObjectId objectId) {
			return Get(accessor, objectId.Id, objectId.Name);
		}

		public static T Get<T>(this IDocumentAccessor<T> accessor, MetadataReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return Get(accessor, reference.Id, reference.Name);
		}

		public static T Get<T>(this IDocumentAccessor<T> accessor, IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			// A document already attached to the reference is returned without a lookup. The cast
			// throws InvalidCastException if that document is not a T.
			if (reference.Document != null) {
				return (T)reference.Document;
			}
			return Get(accessor, reference.Id, reference.Name);
		}

		public static T Get<T>(this IDocumentAccessor<T> accessor, string name) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			// Unlike the id overloads, this one always goes through Find. A null result becomes an
			// InvalidOperationException that names the document and T.
			var value = accessor.Find(name);
			if (value == null) {
				throw new InvalidOperationException(
					string.Format("The document with name \"{0}\" and type {1} is not found.", name, typeof(T).Name));
			}
			return value;
		}

		public static T Find<T>(this IDocumentAccessor<T> accessor, ObjectId objectId) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			return accessor.Find(objectId.Id, objectId.Name);
		}

		public static T Find<T>(this IDocumentAccessor<T> accessor, MetadataReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return accessor.Find(reference.Id, reference.Name);
		}

		public static T Find<T>(this IDocumentAccessor<T> accessor, IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return accessor.Find(reference.Id, reference.Name);
		}

		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, Guid id, out T value) {
			return TryGet<T>(accessor, id, null, out value);
		}

		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, ObjectId objectId, out T value) {
			return TryGet<T>(accessor, objectId.Id, objectId.Name, out value);
		}

		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, MetadataReference reference, out T value) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return TryGet<T>(accessor, reference.Id, reference.Name, out value);
		}

		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference, out T value) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			var document = reference.Document;
			// Unlike the cast in Get, the is test lets an attached document of another type fall
			// through to a lookup by Id and Name instead of throwing.
			if (document is T) {
				value = (T)document;
				return true;
			}
			return TryGet<T>(accessor, reference.Id, reference.Name, out value);
		}

		/// <summary>
		/// Every id-based TryGet overload above ends here. Success simply means Find returned
		/// non-null.
		/// </summary>
		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, Guid id, string name, out T value) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			value = accessor.Find(id, name);
			return value != null;
		}

		public static bool TryGet<T>(this IDocumentAccessor<T> accessor, string name, out T value) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			value = accessor.Find(name);
			return value != null;
		}

		/// <summary>
		/// The TOther overloads look up a T and then narrow it with as. A document that exists but
		/// is not a TOther therefore yields false with value null.
		/// </summary>
		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, Guid id, out TOther value)
			where TOther : class, T {
			return TryGet<T, TOther>(accessor, id, null, out value);
		}

		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, ObjectId objectId, out TOther value)
			where TOther : class, T {
			return TryGet<T, TOther>(accessor, objectId.Id, objectId.Name, out value);
		}

		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, MetadataReference reference, out TOther value)
			where TOther : class, T {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return TryGet<T, TOther>(accessor, reference.Id, reference.Name, out value);
		}

		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference, out TOther value)
			where TOther : class, T {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			TOther document;
			// An attached document that is a TOther skips the lookup. A null document, or one of
			// any other type, falls back to the id and name.
			if ((document = reference.Document as TOther) != null) {
				value = document;
				return true;
			}
			return TryGet<T, TOther>(accessor, reference.Id, reference.Name, out value);
		}

		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, Guid id, string name, out TOther value)
			where TOther : class, T {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			var document = accessor.Find(id, name);
			value = document as TOther;
			return value != null;
		}

		public static bool TryGet<T, TOther>(this IDocumentAccessor<T> accessor, string name, out TOther value)
			where TOther : class, T {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			var document = accessor.Find(name);
			value = document as TOther;
			return value != null;
		}

		/// <summary>
		/// Private helper through which the public GetAllByParent overloads reach the accessor, so
		/// the null check lives in one place.
		/// </summary>
		static IReadOnlyList<T> GetAllByParent<T>(this IDocumentAccessor<T> accessor, Guid id, string name = null) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			return accessor.GetAllByParent(id, name);
		}

		public static IReadOnlyList<T> GetAllByParent<T>(this IDocumentAccessor<T> accessor, ObjectId objectId) {
			return GetAllByParent(accessor, objectId.Id, objectId.Name);
		}

		public static IReadOnlyList<T> GetAllByParent<T>(this IDocumentAccessor<T> accessor, MetadataReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return GetAllByParent(accessor, reference.Id, reference.Name);
		}

		public static IReadOnlyList<T> GetAllByParent<T>(this IDocumentAccessor<T> accessor, IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return GetAllByParent(accessor, reference.Id, reference.Name);
		}
	}

	#endregion

	#region DocumentAccessor[T]

	/// <summary>
	/// The full document list and the name index are built on first use and kept for the instance's
	/// lifetime. Find(name) and GetAll therefore keep returning that snapshot, while id lookups go
	/// to storage every time.
	/// </summary>
	public sealed class DocumentAccessor<T> : IDocumentAccessor<T>
		where T : class, IDocumentMarker, IIdentifiable {

		public DocumentAccessor(IReadDocumentStorage storage) {
			if (storage == null) {
				throw new ArgumentNullException("storage");
			}

			Storage = storage;
			// Lazy defers loading every T until GetAll or Find(name) first needs it. Lazy's
			// default mode is thread-safe, so concurrent first calls load the list only once.
			All = new Lazy<IReadOnlyList<T>>(() => Storage.GetAllDocuments<T>());
			// Documents are grouped by Name, and only groups that pass the Many() filter are kept.
			// ToDictionary then calls Single(), so each kept group must hold exactly one document.
			// A name left out of the index makes Find(name) return null and this[name] throw.
			ByName = new Lazy<IReadOnlyDictionary<string, T>>(() =>
															  All.Value
																	.GroupBy(item => item.Name)
																	.Where(g => !g.Many())
																	.ToDictionary(item => item.Key, item => item.Single())
																	.AsReadOnly());
		}

		IReadDocumentStorage Storage {
			get;
		}

		Lazy<IReadOnlyList<T>> All {
			get;
		}

		Lazy<IReadOnlyDictionary<string, T>> ByName {
			get;
		}

		public T this[string name] {
			get {
				// Delegates to the static Get, so a name missing from the index throws
				// InvalidOperationException instead of returning null.
				return DocumentAccessor.Get(this, name);
			}
		}

		public T this[ObjectId objectId] {
			get {
				return this[objectId.Id, objectId.Name];
			}
		}

		public T this[MetadataReference reference] {
			[DebuggerStepThrough]
			get {
				if (reference == null) {
					throw new ArgumentNullException("reference");
				}
				return this[reference.Id, reference.Name];
			}
		}

		public T this[IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference] {
			[DebuggerStepThrough]
			get {
				if (reference == null) {
					throw new ArgumentNullException("reference");
				}

				// The cast yields null when no document is attached, which triggers the storage
				// load below. An attached document of another type throws InvalidCastException
				// here.
				var document = (T)reference.Document;
				if (document == null) {
					document = this[reference.Id, reference.Name];
				}
				return document;
			}
		}

		public bool TryGet(Guid id, out T value) {
			return this.TryGet(id, null, out value);
		}

		public bool TryGet(Guid id, string name, out T value) {
			// A false result from storage and a null document from storage both count as not
			// found.
			return Storage.TryLoadDocument(id, name, out value) && value != null;
		}

		public bool TryGet(ObjectId objectId, out T value) {
			return this.TryGet(objectId.Id, objectId.Name, out value);
		}

		public bool TryGet(MetadataReference reference, out T value) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.TryGet(reference.Id, reference.Name, out value);
		}

		public bool TryGet(IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference, out T value) {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.TryGet(reference.Id, reference.Name, out value);
		}

		public bool TryGet<TOther>(Guid id, out TOther value) where TOther : class, T {
			// Because the argument is out TOther, the non-generic overload does not apply, so this
			// binds to TryGet<TOther>(Guid, string, out TOther).
			return this.TryGet(id, null, out value);
		}

		public bool TryGet<TOther>(Guid id, string name, out TOther value)
			where TOther : class, T {
			T document;
			// Example: the document exists as a T but is not a TOther. TryGet succeeds, the as
			// cast gives null, and the method returns false with value null.
			if (this.TryGet(id, name, out document)) {
				value = document as TOther;
				return value != null;
			}

			value = default(TOther);
			return false;
		}

		public bool TryGet<TOther>(ObjectId objectId, out TOther value) where TOther : class, T {
			return this.TryGet(objectId.Id, objectId.Name, out value);
		}

		public bool TryGet<TOther>(MetadataReference reference, out TOther value)
			where TOther : class, T {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.TryGet(reference.Id, reference.Name, out value);
		}

		public bool TryGet<TOther>(IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference, out TOther value)
			where TOther : class, T {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.TryGet(reference.Id, reference.Name, out value);
		}

		/// <summary>
		/// Related documents of type TChild are fetched from storage by the id alone.
		/// </summary>
		public IReadOnlyList<TChild> GetChildren<TChild>(Guid id)
			where TChild : IIdentifiable {
			return Storage.GetRelatedDocuments<TChild>(id);
		}

		public IReadOnlyList<TChild> GetChildren<TChild>(ObjectId objectId)
			where TChild : IIdentifiable {
			return this.GetChildren<TChild>(objectId.Id);
		}

		public IReadOnlyList<TChild> GetChildren<TChild>(MetadataReference reference)
			where TChild : IIdentifiable {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.GetChildren<TChild>(reference.Id);
		}

		public IReadOnlyList<TChild> GetChildren<TChild>(IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference)
			where TChild : IIdentifiable {
			if (reference == null) {
				throw new ArgumentNullException("reference");
			}
			return this.GetChildren<TChild>(reference.Id);
		}

		public T this[Guid id, string name = null] {
			get {
				return Storage.LoadDocument<T>(id, name);
			}
		}

		/// <summary>
		/// Turns the TryGet pattern into a null result, so a missing id throws nothing here.
		/// </summary>
		public T Find(Guid id, string name = null) {
			T result;
			if (this.TryGet(id, name, out result)) {
				return result;
			}
			return null;
		}

		public T Find(string name) {
			T result;
			// Reads only the lazily built name index, not storage. A document stored after the
			// first name lookup is therefore not found here.
			if (ByName.Value.TryGetValue(name, out result)) {
				return result;
			}
			return null;
		}

		public string FindName(Guid id) {
			IxbeDor.Insight.Common.RepositoryInterfaces.DocumentDescriptor descriptor;
			// An unknown id, a null descriptor or a null name all yield an empty string, never
			// null.
			if (!Storage.TryGetDescriptor(id, out descriptor) || descriptor == null) {
				return string.Empty;
			}
			return descriptor.Name ?? string.Empty;
		}

		public IReadOnlyList<T> GetAll() {
			return All.Value;
		}

		public IReadOnlyList<T> GetAllByParent(Guid id, string name = null) {
			return Storage.GetRelatedDocuments<T>(id);
		}
	}

	#endregion

	#region EnumerableDocumentVisitor.cs

	/// <summary>
	/// Visitor whose results are all sequences, and per-source results are concatenated. For record
	/// and metric documents, the items of the document itself are combined with the items the base
	/// visitor finds for the same value.
	/// </summary>
	public abstract class EnumerableDocumentVisitor<TItem> : OnDemandSourcesVisitor<IEnumerable<TItem>> {

		// ReSharper disable once StaticMemberInGenericType
		static readonly IEnumerable<TItem> Default = Enumerable.Empty<TItem>();

		/// <summary>
		/// Gives the base visitor an empty sequence as its default result. The static Default field
		/// is shared by every visitor with the same TItem.
		/// </summary>
		protected EnumerableDocumentVisitor()
			: base(Default) {}

		protected override IEnumerable<TItem> Aggregate(IEnumerable<IEnumerable<TItem>> results) {
			if (results == null) {
				throw new ArgumentNullException("results");
			}
			// Flattens the results in order: all items of the first result, then all items of the
			// second, and so on.
			return results.SelectMany(result => result, (result, item) => item);
		}

		protected abstract IEnumerable<TItem> VisitDocument(IDimensionItemsHolder document);

		/// <summary>
		/// Items from VisitDocument come first. Whatever the base visitor returns for the same
		/// value comes second, and both are passed in that order to AggregateAll from the base
		/// class.
		/// </summary>
		protected IEnumerable<TItem> VisitThisAndBase<T>(T value, Func<T, IEnumerable<TItem>> @base) where T : IDimensionItemsHolder {
			if (@base == null) {
				throw new ArgumentNullException("base");
			}
			var itemsFromThis = this.VisitDocument(value);
			var itemsFromBase = @base(value);

			return AggregateAll(itemsFromThis, itemsFromBase);
		}

		/// <summary>
		/// Values that are not an IDimensionItemsHolder get the base default handling. Holders are
		/// visited directly, without any base traversal.
		/// </summary>
		protected override IEnumerable<TItem> VisitDefault(object value) {
			var holder = value as IDimensionItemsHolder;
			if (holder == null) {
				return base.VisitDefault(value);
			}
			return this.VisitDocument(holder);
		}

		/// <summary>
		/// These overrides compile only because each document type implements
		/// IDimensionItemsHolder, which VisitThisAndBase requires. The lambda calls the base
		/// implementation, so the override is not entered again.
		/// </summary>
		protected override IEnumerable<TItem> VisitOnDemandRecordCore(RecordDocument value) {
			return this.VisitThisAndBase(value, item => base.VisitOnDemandRecordCore(item));
		}

		protected override IEnumerable<TItem> VisitStandardOnDemandMetricCore(StandardMetric value) {
			return this.VisitThisAndBase(value, item => base.VisitStandardOnDemandMetricCore(item));
		}

		protected override IEnumerable<TItem> VisitProcesOnDemandMetricCore(ProcessMetric value) {
			return this.VisitThisAndBase(value, item => base.VisitProcesOnDemandMetricCore(item));
		}

		protected override IEnumerable<TItem> VisitDerivedMetricCore(DerivedMetric value) {
			return this.VisitThisAndBase(value, item => base.VisitDerivedMetricCore(item));
		}
	}

	#endregion

	#region FindByIdOrNameCache.cs

	// ReSharper disable once PossibleInfiniteInheritance
	public abstract class FindByIdOrNameCache<TValue> where TValue : class {
		/// <summary>
		/// One lock guards both dictionaries. The factory runs while the lock is held, so a slow
		/// GetValue blocks every other caller of this instance.
		/// </summary>
		readonly object SyncRoot = new object();

		protected FindByIdOrNameCache() {
			this.CacheById = new Dictionary<Guid, TValue>();
			this.CacheByName = new Dictionary<string, TValue>();
		}

		IDictionary<Guid, TValue> CacheById {
			get;
			set;
		}

		IDictionary<string, TValue> CacheByName {
			get;
			set;
		}

		/// <summary>
		/// An item loaded through the factory is stored under both its id and its name, so it
		/// appears twice in the array. Cached misses are stored as null and are filtered out.
		/// </summary>
		public TValue[] GetValues() {
			lock (SyncRoot) {
				return this.CacheById.Values.Concat(this.CacheByName.Values).Where(item => item != null).ToArray();
			}
		}

		public void Clear() {
			lock (SyncRoot) {
				this.CacheById.Clear();
				this.CacheByName.Clear();
			}
		}

		/// <summary>
		/// Called on a cache miss with the requested id and name. Returning null records a miss, so
		/// the same key is not requested again.
		/// </summary>
		protected abstract TValue GetValue(Guid? id, string name);

		/// <summary>
		/// Supplies the id and name under which a loaded value is stored. These need not match the
		/// keys the value was requested by.
		/// </summary>
		protected abstract KeyValuePair<Guid, string> GetKey(TValue value);

		public TValue Get(Guid? id, string name) {
			lock (SyncRoot) {
				return Get(id, name, this.CacheById, this.CacheByName, this.GetValue, this.GetKey);
			}
		}

		public TResult Get<TResult>(Guid? id, string name, Func<TValue, TResult> converter) {
			lock (SyncRoot) {
				return Get(id, name, this.CacheById, this.CacheByName, this.GetValue, this.GetKey, converter);
			}
		}

		// ReSharper disable once UnusedMember.Global
		public static TValue Get(Guid? id, string name, IDictionary<Guid, TValue> byId, IDictionary<string, TValue> byName, Func<Guid?, string, TValue> factory, Func<TValue, KeyValuePair<Guid, string>> getter) {
			return Get(id, name, byId, byName, factory, getter, item => item);
		}

		/// <summary>
		/// Static core that takes no lock itself. The instance overloads pass in the dictionaries
		/// and hold SyncRoot around the call.
		/// </summary>
		public static TResult Get<TResult>(Guid? id, string name, IDictionary<Guid, TValue> byId, IDictionary<string, TValue> byName, Func<Guid?, string, TValue> factory, Func<TValue, KeyValuePair<Guid, string>> getter, Func<TValue, TResult> converter) {
			if (byId == null) {
				throw new ArgumentNullException("byId");
			}

			if (byName == null) {
				throw new ArgumentNullException("byName");
			}

			if (factory == null) {
				throw new ArgumentNullException("factory");
			}

			if (getter == null) {
				throw new ArgumentNullException("getter");
			}

			if (converter == null) {
				throw new ArgumentNullException("converter");
			}

			TValue result;
			// An id hit ends the lookup when the cached value is real, or when it is a recorded
			// miss and no name was given. A recorded miss that comes with a name falls through to
			// the name lookup.
			if (id != null && byId.TryGetValue(id.Value, out result)) {
				if (result != null || string.IsNullOrEmpty(name)) {
					if (result == null) {
						return default(TResult);
					}
					return converter(result);
				}
			}

			TValue value;
			// A name hit ends the lookup without calling the factory, even when the hit is a
			// recorded miss stored as null.
			if (!string.IsNullOrEmpty(name) && byName.TryGetValue(name, out value)) {
				if (value == null) {
					return default(TResult);
				}
				return converter(value);
			}

			// Example: Get(null, "a") on an empty cache calls factory(null, "a"). If that returns
			// an item keyed (g, "a"), both byId[g] and byName["a"] are set, so a later Get(g,
			// null) is a hit.
			var newItem = factory(id, name);
			if (newItem != null) {
				var key = getter(newItem);
				var newId = key.Key;
				var newName = key.Value;
				byId[newId] = newItem;
				byName[newName] = newItem;
			} else {
				// On a miss, each requested key is recorded as null. The ContainsKey check stops
				// an existing null id entry, reached through the name fall-through path, from
				// being added again, which would make Add throw.
				if (id != null && !byId.ContainsKey(id.Value)) {
					byId.Add(id.Value, default(TValue));
				}
				if (!string.IsNullOrEmpty(name) && !byName.ContainsKey(name)) {
					byName.Add(name, default(TValue));
				}
			}

			if (newItem == null) {
				return default(TResult);
			}
			return converter(newItem);
		}
	}

	#endregion

	#region DeployConnectionContext.cs

	/// <summary>
	/// Keeps the deploy connection next to a connection context built for the value connection,
	/// which defaults to the deploy connection. Disposing this object disposes that context.
	/// </summary>
	sealed class DeployConnectionContext : IConnectionContext, IDisposable {
		public DeployConnectionContext(ConnectionInformation deploy, IFilePathSettings filePathSettings, LogWriter log = null)
			: this(deploy, null, filePathSettings, log) {
		}

		public DeployConnectionContext(ConnectionInformation deploy, ConnectionInformation value, IFilePathSettings filePathSettings, LogWriter log = null) {
			if (deploy == null) {
				throw new ArgumentNullException("deploy");
			}
			Deploy = deploy;

			var actualConnection = value ?? Deploy;
			// MySql5 connections go through AllowUserVariablesInMySql before the context is
			// created. Other database types are used as given.
			var effectiveConnection = actualConnection.DatabaseType == EDatabaseType.MySql5 ? actualConnection.AllowUserVariablesInMySql() : actualConnection;

			this.FilePathSettings = filePathSettings;
			Context = QueryExecution.CreateContext(effectiveConnection, filePathSettings, log);
		}

		public ConnectionInformation Deploy {
			get;
		}
		public IFilePathSettings FilePathSettings {
			get;
		}
		ConnectionContext Context {
			get;
		}

		/// <summary>
		/// Builds a new, separate context that uses the same deploy connection and this instance's
		/// log. The new instance owns its own context and needs disposing on its own.
		/// </summary>
		public DeployConnectionContext ChangeValue(ConnectionInformation value) {
			return new DeployConnectionContext(this.Deploy, value, FilePathSettings, this.Log);
		}

		// ReSharper disable once UnusedMember.Global
		public override string ToString() {
			return Context.ToString();
		}

		public ConnectionInformation Value {
			get {
				return Context.Value;
			}
		}
		public IDbConnection DbConnection {
			get {
				return Context.DbConnection;
			}
		}

		public LogWriter Log {
			get {
				return Context.Log;
			}
		}

		public void Dispose() {
			Context.Dispose();
		}
	}

	#endregion

	#region ProcessDrillDownColumn.cs

	/// <summary>
	/// Drill-down column for process steps. Its key comes from DrillDownKey.ProcessStep, and its
	/// log title shows the key's process id.
	/// </summary>
	public sealed class ProcessStepDrillDownColumn : ProcessDrillDownColumn {
		public ProcessStepDrillDownColumn(ObjectId processId)
			: this(DrillDownKey.ProcessStep(processId)) {
		}

		internal ProcessStepDrillDownColumn(DrillDownKey key)
			: base(key) {
		}

		public ProcessStepDrillDownColumn(ProcessStepDrillDownColumn other)
			: base(other) {
		}

		protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder) {
			return string.Format("ProcessStep: {0}", this.Key.ProcessId);
		}
	}

	/// <summary>
	/// Drill-down column for process transitions. Its key comes from
	/// DrillDownKey.ProcessTransition, and its log title shows the key's process id.
	/// </summary>
	public sealed class ProcessTransitionDrillDownColumn : ProcessDrillDownColumn {
		public const char StepDelimiter = '-';

		public ProcessTransitionDrillDownColumn(ObjectId processId)
			: this(DrillDownKey.ProcessTransition(processId)) {
		}

		internal ProcessTransitionDrillDownColumn(DrillDownKey key)
			: base(key) {
		}

		public ProcessTransitionDrillDownColumn(ProcessTransitionDrillDownColumn other)
			: base(other) {
		}

		protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder) {
			return string.Format("ProcessTransition: {0}", this.Key.ProcessId);
		}
	}

	#endregion

	#region AutoMetric.cs

	sealed class AutoMetricExternalQuerySource : ExternalQuerySource {
		public AutoMetricExternalQuerySource(MetricResultKey key, Project project, ReaderParameters parameters)
			: base(key, parameters) {

			// Only AutoMetric keys are accepted. This check runs after the base constructor has
			// already received the key.
			if (key.Kind != MetricKind.AutoMetric) {
				throw new ArgumentException("key.Kind != MetricKind.AutoMetric", "key");
			}
			if (project == null) {
				throw new ArgumentNullException("project");
			}

			this.Project = project;
		}

		Project Project {
			get;
		}

		/// <summary>
		/// The filters passed in are first resolved through EffectiveFilters. Their process filter
		/// values also configure the query builder.
		/// </summary>
		public override ExternalQuery BuildQuery(ExternalQueryFilters filters = null) {
			var actualFilters = this.EffectiveFilters(filters);

			var metricQueryBuilder = new AutoMetricQueryBuilder(Project, actualFilters.ProcessFilterValues);
			var metricQuery = metricQueryBuilder.GetQuery(this.Key, Parameters, actualFilters);

			// The key's metric must implement IDBMappingDocument, or this cast throws
			// InvalidCastException. The connection is chosen using the reader parameters.
			var connection = ((IDBMappingDocument)this.Key.Metric).GetOnDemandConnection(Parameters);
			return ExternalQuery.From(metricQuery, connection, Parameters.ConnectionInformation, true);
		}
	}

	#endregion

	#region DrillDownFilterValues.cs

	/// <summary>
	/// Immutable set of values for one dimension key, with a flag that marks it as include or
	/// exclude. Equality compares the key, the flag and the values as collections. GetHashCode uses
	/// the same comparer, so the two stay consistent.
	/// </summary>
	public sealed class DrillDownFilterValues : IEquatable<DrillDownFilterValues> {
		static readonly IEqualityComparer<IReadOnlyList<object>> ValuesComparer = Comparers.CollectionReadOnly((IEqualityComparer<object>)null);

		public static EqualityComparer<DrillDownFilterValues> EqualityComparer {
			get;
		} = new ComparerBuilder<DrillDownFilterValues>()
				.AddEquality(item => item.DimensionKey)
				.AddEquality(item => item.Include)
				.AddEquality(item => item.Values, DrillDownFilterValues.ValuesComparer)
				.ToEqualityComparer();

		public DrillDownFilterValues(string dimensionKey, IEnumerable<object> values, bool include = true) {
			// An empty key is rejected with ArgumentNullException, just like a null key.
			if (string.IsNullOrEmpty(dimensionKey)) {
				throw new ArgumentNullException("dimensionKey");
			}
			DimensionKey = dimensionKey;
			Values = values.ToReadOnlyList();
			Include = include;
		}

		public string DimensionKey {
			get;
		}
		public IReadOnlyList<object> Values {
			get;
		}
		public bool Include {
			get;
		}

		internal DrillDownFilterValues WithUsage(DrillDownFilterUsage usage) {
			// None removes the filter by returning null. Include sets the flag to true, and any
			// other usage turns the filter into an exclude.
			if (usage == DrillDownFilterUsage.None) {
				return null;
			}
			return this.WithInclude(usage == DrillDownFilterUsage.Include);
		}

		internal DrillDownFilterValues WithValues(IEnumerable<object> values) {
			return new DrillDownFilterValues(DimensionKey, values, Include);
		}

		internal DrillDownFilterValues WithInclude(bool include) {
			// Returns this same instance when the flag is unchanged, so no new object is built.
			if (include == Include) {
				return this;
			}
			return new DrillDownFilterValues(DimensionKey, Values, include);
		}

		public override bool Equals(object other) {
			return this.Equals(other as DrillDownFilterValues);
		}

		public override int GetHashCode() {
			return DrillDownFilterValues.EqualityComparer.GetHashCode(this);
		}

		public bool Equals(DrillDownFilterValues other) {
			return DrillDownFilterValues.EqualityComparer.Equals(this, other);
		}
	}

	#endregion
}
