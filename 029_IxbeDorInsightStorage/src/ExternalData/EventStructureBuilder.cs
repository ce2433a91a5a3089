/*
 * Turns a stream of joined external rows into Event objects. Init builds one DataPartBuilder per
 * entry of the row mapper's RealEventBuilderIndex and links them parent to child, then starts a
 * fresh AlgoritmState. Each TransformRow asks the builders whether the row is theirs and has the
 * accepting builders extract it. When BreakEventsFlow is set from outside, the accumulated values
 * are closed into an event by ConstructEvent, which raises EventCreated. Finishexecution emits
 * whatever is still pending. Builders are created with a reference to this instance. _eventData
 * holds one value container per record item, and ConstructEventData flattens it into the event's
 * object array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
namespace IxbeDor.Insight.Storage.ExternalData
{
	public class EventStructureBuilder
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(EventStructureBuilder));
		/// <summary>
		/// Its item count sets how many containers CreateEventTemplate adds, so each slot of
		/// _eventData lines up with one record item.
		/// </summary>
		private readonly DimensionItemCollection _record;
		private readonly ExecuteState _executeState;
		public EventStructureBuilder.AlgoritmState State
		{
			get
			{
				return this._state;
			}
		}
		private EventStructureBuilder.AlgoritmState _state;
		private readonly Guid _eventId;
		public Guid EventId
		{
			get
			{
				return this._eventId;
			}
		}
		/// <summary>
		/// Set through BreakEventsFlow; TransformRow consumes it and resets it to false, treating
		/// the current row as an event boundary.
		/// </summary>
		private bool _breakEventsFlow;
		/// <summary>
		/// Ticks of the last raised event, or of Init; the difference becomes the Time of the next
		/// EventExecutionArgs.
		/// </summary>
		private long _time;
		/// <summary>
		/// Counts only events that reached an EventCreated subscriber; TransformRow compares it
		/// with the state's Count.
		/// </summary>
		private int _count;
		public int DatabaseTimeShift
		{
			get
			{
				return this._databaseTimeShift;
			}
			set
			{
				this._databaseTimeShift = value;
			}
		}
		private readonly DataRowMapper _dataRowMapper;
		private readonly int _adapterTimeShift;
		private int _databaseTimeShift;
		/// <summary>
		/// Filled by IndexData in RealEventBuilderIndex order, and queried in that same order by
		/// TransformRow.
		/// </summary>
		private readonly List<DataPartBuilder> _builders = new List<DataPartBuilder>();
		protected Guid _eventType = Guid.Empty;
		protected List<EventValueContainer> _eventData = new List<EventValueContainer>();
		private string _eventName;
		/// <summary>
		/// Rows seen since the last event boundary; it is added to RowPerRecord and reset when the
		/// break flag is consumed.
		/// </summary>
		private int processedRow;
		private readonly string _timeDimensionId;
		public event EventCreatedDelegate EventCreated;
		public EventStructureBuilder(ExternalQueryDefinition definition, int adapterTimeShift, DimensionItemCollection record, ExecuteState executeState)
		{
			this._adapterTimeShift = adapterTimeShift;
			this._dataRowMapper = definition.RowMapper;
			this._eventId = definition.EventId;
			this._eventName = definition.EventName;
			this._timeDimensionId = ((IDimensionItemsHolder)definition.RowMapper.Document).TimeDimensionId;
			this._record = record;
			this._executeState = executeState;
			this._eventData.Clear();
			// The template must exist before any value is added, because AddValueToEventImpl
			// indexes _eventData directly by IndexInRecord.
			this.CreateEventTemplate(this._eventData, this.Record);
		}
		public DimensionItemCollection Record
		{
			get
			{
				return this._record;
			}
		}
		public bool BreakEventsFlow
		{
			get
			{
				return this._breakEventsFlow;
			}
			set
			{
				this._breakEventsFlow = value;
			}
		}
		public List<EventValueContainer> EventData
		{
			get
			{
				return this._eventData;
			}
			set
			{
				this._eventData = value;
			}
		}
		/// <summary>
		/// Falls back to the definition's event id while no explicit type has been set, e.g. right
		/// after TransformRow resets _eventType.
		/// </summary>
		public Guid EventType
		{
			get
			{
				if (this._eventType.Equals(Guid.Empty))
				{
					return this._eventId;
				}
				return this._eventType;
			}
			set
			{
				this._eventType = value;
			}
		}
		public string EventName
		{
			get
			{
				return this._eventName;
			}
		}
		public string TimeDimensionId
		{
			get
			{
				return this._timeDimensionId;
			}
		}
		/// <summary>
		/// Call this once before TransformRow: IndexData appends to _builders without clearing
		/// them, and _state is only created here.
		/// </summary>
		public void Init()
		{
			this._time = DateTime.Now.Ticks;
			this.IndexData();
			this._state = new EventStructureBuilder.AlgoritmState();
		}
		/// <summary>
		/// Routes one row to the builders and, when the break flag is set, first closes the current
		/// event. Timings and counts accumulate in the shared ExecuteState.
		/// </summary>
		public void TransformRow(ExternalDataRow row)
		{
			bool rowIsNotMine = false;
			try
			{
				this._state.HasData = true;
				// Each row starts without an explicit event type, so ConstructEvent falls back to
				// _eventId unless a builder sets EventType meanwhile.
				this._eventType = Guid.Empty;
				this._state.ReadyToExtract.Clear();
				this.processedRow++;
				// A NotMy answer stops the scan, so later builders are not asked. Answers other
				// than My and NotMy neither add the builder nor stop the scan.
				foreach (DataPartBuilder builder in this._builders)
				{
					EDataOwner owner = builder.IsMyData(row);
					if (owner == EDataOwner.NotMy)
					{
						rowIsNotMine = true;
						break;
					}
					if (owner == EDataOwner.My)
					{
						this._state.ReadyToExtract.Add(builder);
					}
				}
				Stopwatch stopwatch = Stopwatch.StartNew();
				// The break flag marks this row as the start of a new event, so the accumulated
				// values are emitted before the row is stored.
				if (this._breakEventsFlow)
				{
					this._breakEventsFlow = false;
					this._executeState.RowPerRecord += this.processedRow;
					this._executeState.RowPerRecordCount++;
					this.processedRow = 0;
					// Taken when the rows and events counted so far equal the raised events, e.g.
					// both are zero when the break comes on the very first row. The row is then
					// folded into the event being closed, and the method returns.
					if (this._state.Count == this._count)
					{
						foreach (DataPartBuilder builder in this._state.ReadyToExtract)
						{
							builder.ExtractData(row);
							builder.BeginNewEvent();
						}
						this._executeState.ExtractDataTick += stopwatch.ElapsedTicks;
						this._executeState.ExtractDataCount++;
						stopwatch.Restart();
						this.ConstructEvent();
						stopwatch.Stop();
						this._executeState.ConstructEventTick += stopwatch.ElapsedTicks;
						this._executeState.ConstructEventCount++;
						// Clearing HasData here keeps Finishexecution from emitting the same data
						// a second time.
						this._state.HasData = false;
						return;
					}
					else
					{
						// BeginNewEvent runs on each builder before IsMyData is asked again, so
						// ownership is judged against the fresh event and the row goes into the
						// next one.
						rowIsNotMine = false;
						this._state.ReadyToExtract.Clear();
						foreach (DataPartBuilder builder in this._builders)
						{
							builder.BeginNewEvent();
							EDataOwner owner = builder.IsMyData(row);
							if (owner == EDataOwner.NotMy)
							{
								rowIsNotMine = true;
								break;
							}
							if (owner == EDataOwner.My)
							{
								this._state.ReadyToExtract.Add(builder);
							}
						}
						// Only on the first row is the row extracted before closing, so the
						// emitted event is not empty.
						if (this._state.First)
						{
							stopwatch.Restart();
							foreach (DataPartBuilder builder in this._state.ReadyToExtract)
							{
								builder.ExtractData(row);
							}
							this._state.First = false;
							stopwatch.Stop();
							this._executeState.ExtractDataTick += stopwatch.ElapsedTicks;
							this._executeState.ExtractDataCount++;
						}
						stopwatch.Restart();
						this.ConstructEvent();
						this._executeState.ConstructEventTick += stopwatch.ElapsedTicks;
						this._executeState.ConstructEventCount++;
					}
				}
				this._state.First = false;
				this._state.Count++;
				// The row is skipped entirely once any builder has rejected it.
				if (!rowIsNotMine)
				{
					stopwatch.Restart();
					foreach (DataPartBuilder builder in this._state.ReadyToExtract)
					{
						builder.ExtractData(row);
					}
					stopwatch.Stop();
					this._executeState.ExtractDataTick += stopwatch.ElapsedTicks;
					this._executeState.ExtractDataCount++;
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
				// A thread abort is rethrown without the recovery path below.
				throw;
			}
			catch (Exception ex)
			{
				// Emits whatever had accumulated, so partial data is not lost, and then rethrows
				// the original exception. A failure while building the event is only logged.
				EventStructureBuilder._logger.Warn("Cann`t Transform row. Create Event.", ex);
				try
				{
					this.ConstructEvent();
				}
				catch (Exception ex2)
				{
					EventStructureBuilder._logger.Warn("", ex2);
				}
				throw;
			}
		}
		/// <summary>
		/// Builds an Event from the flattened containers and raises it. Time and _count change only
		/// when there is a subscriber, so an event built without listeners is dropped.
		/// </summary>
		private void ConstructEvent()
		{
			if (this._eventType.Equals(Guid.Empty))
			{
				this._eventType = this._eventId;
			}
			this._state.EventsCount++;
			Event realEvent = new Event(this._eventType, this.ConstructEventData());
			if (this.EventCreated != null)
			{
				this.EventCreated(new EventExecutionArgs(realEvent, DateTime.Now.Ticks - this._time));
				this._count++;
				this._time = DateTime.Now.Ticks;
			}
			this._state.Count++;
			this._eventData.Clear();
			// The template is rebuilt because ConstructEventData left _eventData empty, and the
			// next AddValueToEvent needs its indexed slots.
			this.CreateEventTemplate(this._eventData, this.Record);
		}
		/// <summary>
		/// Same flow as ConstructEvent, but the row's raw Data becomes the event payload and the
		/// builders are bypassed.
		/// </summary>
		public void ConstructTestEvent(ExternalDataRow row)
		{
			if (this._eventType.Equals(Guid.Empty))
			{
				this._eventType = this._eventId;
			}
			this._state.EventsCount++;
			Event realEvent = new Event(this._eventType, row.Data);
			if (this.EventCreated != null)
			{
				this.EventCreated(new EventExecutionArgs(realEvent, DateTime.Now.Ticks - this._time));
				this._count++;
				this._time = DateTime.Now.Ticks;
			}
			this._state.Count++;
			this._eventData.Clear();
			this.CreateEventTemplate(this._eventData, this.Record);
		}
		/// <summary>
		/// Appends one empty container per record item; it does not clear the list, so callers
		/// clear it first.
		/// </summary>
		public void CreateEventTemplate(List<EventValueContainer> data, DimensionItemCollection items)
		{
			items.ForEach(delegate(DimensionItem item)
			{
				data.Add(new EventValueContainer());
			});
		}
		/// <summary>
		/// Applies both hour shifts, e.g. 10:00 with databaseTimeShift 2 and an adapter shift of -3
		/// gives 09:00. A null time stays null.
		/// </summary>
		public DateTime? ConstructEventTime(DateTime? time, int databaseTimeShift)
		{
			if (!time.HasValue)
			{
				return null;
			}
			DateTime value = time.Value;
			value = value.AddHours(databaseTimeShift);
			return new DateTime?(value.AddHours(this._adapterTimeShift));
		}
		/// <summary>
		/// Call after the last row: if rows arrived since the last emitted event, every builder
		/// starts a new event and the pending data is emitted.
		/// </summary>
		public void Finishexecution()
		{
			if (this._state.HasData)
			{
				foreach (DataPartBuilder builder in this._builders)
				{
					builder.BeginNewEvent();
				}
				if (this._eventType.Equals(Guid.Empty))
				{
					this._eventType = this._eventId;
				}
				this.ConstructEvent();
			}
		}
		/// <summary>
		/// Builds a DataPartBuilder tree from the ordered table indexes and merges key column
		/// indexes between related tables.
		/// </summary>
		private void IndexData()
		{
			Dictionary<string, DataPartBuilder> buildersByTable = new Dictionary<string, DataPartBuilder>();
			Dictionary<string, TableIndexForRowMapper> tableIndexesByTable = new Dictionary<string, TableIndexForRowMapper>();
			TableIndexForRowMapper previousTableIndex = null;
			List<DataPartBuilder> repeatedBuilders = new List<DataPartBuilder>();
			foreach (TableIndexForRowMapper tableIndex in this._dataRowMapper.RealEventBuilderIndex)
			{
				DataPartBuilder builderForRelation = this.GetBuilderForRelation(tableIndex.RelationType);
				builderForRelation.TableIndex = tableIndex;
				this._builders.Add(builderForRelation);
				// On a table alias's first occurrence, the builder is registered and hung under
				// its parent's builder if that parent was already seen.
				if (!buildersByTable.ContainsKey(tableIndex.Table.AliasOrName))
				{
					buildersByTable.Add(tableIndex.Table.AliasOrName, builderForRelation);
					if (tableIndex.ParentTable != null && buildersByTable.ContainsKey(tableIndex.ParentTable.AliasOrName))
					{
						buildersByTable[tableIndex.ParentTable.AliasOrName].AddChildBuilder(builderForRelation);
					}
				}
				else
				{
					// A repeated alias hangs under the parent's registered builder only for the
					// first repeat; later repeats chain under the previous repeated builder.
					if (buildersByTable.ContainsKey(tableIndex.ParentTable.AliasOrName) && repeatedBuilders.Count == 0)
					{
						buildersByTable[tableIndex.ParentTable.AliasOrName].AddChildBuilder(builderForRelation);
					}
					else
					{
						repeatedBuilders[repeatedBuilders.Count - 1].AddChildBuilder(builderForRelation);
					}
					repeatedBuilders.Add(builderForRelation);
				}
				// Keys of a child are merged into its parent's index when the parent was already
				// indexed, skipping keys that are already present.
				if (tableIndex.ParentTable != null && tableIndexesByTable.ContainsKey(tableIndex.ParentTable.AliasOrName))
				{
					TableIndexForRowMapper parentTableIndex = tableIndexesByTable[tableIndex.ParentTable.AliasOrName];
					foreach (int key in tableIndex.KeyIndex)
					{
						if (!parentTableIndex.KeyIndex.Contains(key))
						{
							parentTableIndex.KeyIndex.Add(key);
						}
					}
				}
				else if (tableIndex.ParentTable == null && previousTableIndex != null)
				{
					// A root table inherits the previous index's keys, e.g. previous keys {0,1}
					// and current {2} give {2,0,1}.
					foreach (int key in previousTableIndex.KeyIndex)
					{
						if (!tableIndex.KeyIndex.Contains(key))
						{
							tableIndex.KeyIndex.Add(key);
						}
					}
				}
				previousTableIndex = tableIndex;
				// The first index registered for an alias stays the one that later children merge
				// their keys into.
				if (!tableIndexesByTable.ContainsKey(tableIndex.Table.AliasOrName))
				{
					tableIndexesByTable.Add(tableIndex.Table.AliasOrName, tableIndex);
				}
			}
		}
		/// <summary>
		/// Chooses the builder subclass from the relation type: multiple events, first, last or
		/// plain.
		/// </summary>
		private DataPartBuilder GetBuilderForRelation(ERelationContentType relation)
		{
			switch (relation)
			{
			case ERelationContentType.MultipleEvents:
				return new MultipleDataPartBuilder(this);
			case ERelationContentType.First:
				return new FirstDataPartBuilder(this);
			case ERelationContentType.Last:
				return new LastDataPartBuilder(this);
			case ERelationContentType.None:
				return new DataPartBuilder(this);
			default:
				return null;
			}
		}
		public void AddValueToEvent(object value, ElementMapper mapper, List<EventValueContainer> list, DimensionItemCollection structure, bool overwrite)
		{
			ETypeKind? type = mapper.Element.Type;
			// A DateTime element sets the shared DatabaseTimeShift from its mapper, so the last
			// such element written decides the shift.
			if (type.GetValueOrDefault() == ETypeKind.DateTime && type.HasValue)
			{
				this.DatabaseTimeShift = mapper.TimeZone;
			}
			if (value == null)
			{
				// Null is stored as DBNull.Value.
				value = DBNull.Value;
			}
			// With a null root, a value is only written when overwrite is set or the slot is still
			// empty.
			this.AddValueToEventImpl(list, value, mapper, null, structure, overwrite);
		}
		/// <summary>
		/// Writes into the container at the mapper's IndexInRecord. An occupied slot without
		/// overwrite is left unchanged unless a root list is given for nested values.
		/// </summary>
		protected void AddValueToEventImpl(List<EventValueContainer> data, object value, ElementMapper mapper, System.Collections.ArrayList root, DimensionItemCollection structure, bool overwrite)
		{
			int indexInRecord = mapper.IndexInRecord;
			EventValueContainer eventValueContainer = data[indexInRecord];
			if (overwrite || eventValueContainer.Empty)
			{
				eventValueContainer.Value = value;
				eventValueContainer.Mapper = mapper;
				return;
			}
			if (root != null)
			{
				List<EventValueContainer> nestedData = new List<EventValueContainer>();
				root.Add(nestedData);
				EventValueContainer nestedValueContainer = nestedData[indexInRecord];
				nestedValueContainer.Value = value;
				nestedValueContainer.Mapper = mapper;
			}
		}
		/// <summary>
		/// Returns the flattened values and empties _eventData, so callers must rebuild the
		/// template before adding values again.
		/// </summary>
		protected object[] ConstructEventData()
		{
			object[] result = this.ConstructEventDataImpl(this._eventData);
			this._eventData.Clear();
			return result;
		}
		/// <summary>
		/// Copies each container's value. An ArrayList value is read as a list of nested container
		/// lists, each flattened recursively, e.g. two nested rows turn the slot into an object[]
		/// of two object[].
		/// </summary>
		private object[] ConstructEventDataImpl(List<EventValueContainer> datas)
		{
			object[] result = new object[datas.Count];
			for (int i = 0; i < datas.Count; i++)
			{
				EventValueContainer eventValueContainer = datas[i];
				System.Collections.ArrayList nestedLists = eventValueContainer.Value as System.Collections.ArrayList;
				if (nestedLists == null)
				{
					result[i] = eventValueContainer.Value;
				}
				else
				{
					List<object> nestedResults = new List<object>();
					foreach (List<EventValueContainer> nestedData in nestedLists)
					{
						object[] nestedResult = this.ConstructEventDataImpl(nestedData);
						if (nestedResult != null)
						{
							nestedResults.Add(nestedResult);
						}
					}
					result[i] = nestedResults.ToArray();
				}
			}
			return result;
		}
		/// <summary>
		/// Returns true when value is later than second: a null value gives false, a null second
		/// gives true. Otherwise the DateTime, int and long comparisons are tried in turn.
		/// </summary>
		public bool CompareObject(object second, object value)
		{
			if (value == null)
			{
				return false;
			}
			if (second == null)
			{
				return true;
			}
			try
			{
				// Unboxing needs the exact boxed type, so a mismatch throws and moves on to the
				// next type. Values of any other type give false.
				DateTime secondDate = (DateTime)second;
				DateTime valueDate = (DateTime)value;
				return secondDate.CompareTo(valueDate) < 0;
			}
			catch (Exception)
			{
				try
				{
					int secondInt = (int)second;
					int valueInt = (int)value;
					return secondInt.CompareTo(valueInt) < 0;
				}
				catch
				{
					try
					{
						long secondLong = (long)second;
						long valueLong = (long)value;
						return secondLong.CompareTo(valueLong) < 0;
					}
					catch
					{
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Mutable progress of the current run, replaced by every Init.
		/// </summary>
		public class AlgoritmState
		{
			private List<DataPartBuilder> _readyToExtract = new List<DataPartBuilder>();
			private bool _first = true;
			private bool _hasData;
			/// <summary>
			/// Incremented once per processed row in TransformRow and once per built event in
			/// ConstructEvent.
			/// </summary>
			private int _count;
			/// <summary>
			/// Counts every event built, including test events, whether or not anyone subscribed.
			/// </summary>
			private int _eventsCount;
			private DateTime? _lastEventTime = new DateTime?(new DateTime(1900, 1, 1, 0, 0, 1));
			public List<DataPartBuilder> ReadyToExtract
			{
				get
				{
					return this._readyToExtract;
				}
				set
				{
					this._readyToExtract = value;
				}
			}
			public bool First
			{
				get
				{
					return this._first;
				}
				set
				{
					this._first = value;
				}
			}
			public bool HasData
			{
				get
				{
					return this._hasData;
				}
				set
				{
					this._hasData = value;
				}
			}
			public int Count
			{
				get
				{
					return this._count;
				}
				set
				{
					this._count = value;
				}
			}
			public int EventsCount
			{
				get
				{
					return this._eventsCount;
				}
				set
				{
					this._eventsCount = value;
				}
			}
			public DateTime? LastEventTime
			{
				get
				{
					return this._lastEventTime;
				}
				set
				{
					this._lastEventTime = value;
				}
			}
		}
	}
}
