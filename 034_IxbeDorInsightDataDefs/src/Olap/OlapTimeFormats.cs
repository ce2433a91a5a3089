/*
 * Matches an OLAP time hierarchy against named groups of time formats and builds delegates that
 * turn a row of level values into a DateTime. ApplyFormats walks a group's formats from the
 * highest interval value down and pairs each with a hierarchy field whose sample value its cached
 * part parser accepts. IsAppropriateGroup, TryFindAppropriateGroup and FindBestAppropriateGroup
 * build on that pairing to pick a group. GetParser reads the formats already applied to a document
 * and chains one parsing step per interval, starting from the year. Part parsers are shared
 * process-wide through a static cache keyed by format.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using Microsoft.AnalysisServices.AdomdClient;

namespace IxbeDor.Insight.DataDefs.Olap
{
	/// <summary>
	/// JSON serializable olap time formats
	/// </summary>
	public class OlapTimeFormats
	{
		/// <summary>
		/// A named set of time formats, one per interval; equality and hash code use only Name, so
		/// two groups with the same name but different formats compare equal.
		/// </summary>
		[Serializable]
		[DataContract] //DO NOT DELETE THIS. IT IS REQUIRED FOR SERIALIZING TO/FROM JSON.
		public class OlapTimeFormatGroup
		{
			private OlapTimeFormatCollection _collection;
			private string _name;

			public OlapTimeFormatGroup()
			{
			}
			public OlapTimeFormatGroup(string name, List<OlapTimeFormat> formats)
			{
				// A null name is rejected here, but the parameterless constructor used for
				// deserialization leaves Name and Collection null.
				if (name == null) throw new ArgumentNullException("name");

				Name = name;
				_collection = new OlapTimeFormatCollection(formats);
			}

			[DataMember]
			public string Name
			{
				get { return _name; }
				set { _name = value; }
			}
			[DataMember]
			[XmlArray]
			public OlapTimeFormatCollection Collection
			{
				get { return _collection; }
				set { _collection = value; }
			}

			public override string ToString()
			{
				return Name;
			}
			protected bool Equals(OlapTimeFormatGroup other)
			{
				return string.Equals(Name, other.Name);
			}
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				if (obj.GetType() != GetType()) return false;
				return Equals((OlapTimeFormatGroup)obj);
			}
			public override int GetHashCode()
			{
				return Name != null ? Name.GetHashCode() : 0;
			}
		}
		
		/// <summary>
		/// Formats keyed by their Interval, so a group holds at most one format per interval.
		/// </summary>
		public class OlapTimeFormatCollection : KeyedItemCollection<ETimeInterval, OlapTimeFormat> //DO NOT DELETE THIS. IT IS REQUIRED FOR SERIALIZING TO/FROM JSON.
		{
			public OlapTimeFormatCollection()
			{
			}
			public OlapTimeFormatCollection(IEnumerable<OlapTimeFormat> formats)
			{
				if (formats == null) throw new ArgumentNullException("formats");

				// Each format is added through the keyed collection, so a duplicate interval in
				// the input is handled by the base collection's add rules.
				this.AddRange(formats);
			}

			protected override ETimeInterval GetKeyForItem(OlapTimeFormat item)
			{
				return item.Interval;
			}
		}

		private ReadOnlyCollection<OlapTimeFormatGroup> _groups;

		public OlapTimeFormats(IList<OlapTimeFormatGroup> formats)
		{
			if (formats == null) throw new ArgumentNullException("formats");
			// The group list is wrapped read-only once; later lookups by name take the first group
			// with that name.
			Groups = formats.AsReadOnly();
		}

		public ReadOnlyCollection<OlapTimeFormatGroup> Groups
		{
			get { return _groups; }
			private set { _groups = value; }
		}

		public bool TryFindAppropriateGroup(List<DataSourceOlapField> timeHierarchy, IDictionary<string, string> testData, out string groupName)
		{
			if (timeHierarchy == null) throw new ArgumentNullException("timeHierarchy");
			if (testData == null) throw new ArgumentNullException("testData");

			List<ETimeInterval> notFound;
			// Returns the first group, in list order, that fully matches; the missing intervals
			// reported by the check are discarded.
			OlapTimeFormatGroup group = Groups.FirstOrDefault(item => IsAppropriateGroup(item.Name, timeHierarchy, testData, out notFound));

			groupName = group != null ? group.Name : null;
			return group != null;
		}

		/// <summary>
		/// Returns the first fully matching group with an empty notFound; otherwise the group that
		/// left the fewest intervals unmatched, or an empty name with all eight mapped intervals if
		/// no group beat that.
		/// </summary>
		public string FindBestAppropriateGroup(List<DataSourceOlapField> timeHierarchy, IDictionary<string, string> testData, out List<ETimeInterval> notFound)
		{
			if (timeHierarchy == null) throw new ArgumentNullException("timeHierarchy");
			if (testData == null) throw new ArgumentNullException("testData");

			// The starting candidate counts all eight mapped intervals as missing, so only a group
			// with fewer than eight misses can replace it.
			var best = Pair.Create(string.Empty, IntervalMapping.Values.ToList());
			List<ETimeInterval> nf = new List<ETimeInterval>();
			foreach (var item in Groups)
			{
				if (IsAppropriateGroup(item.Name, timeHierarchy, testData, out nf))
				{
					notFound = nf;
					return item.Name;
				}
				else if (best.Value.Count > nf.Count)
				{
					best = Pair.Create(item.Name, nf.ToList());
				}
			}

			notFound = best.Value;
			return best.Key;
		}

		public bool IsAppropriateGroup(string groupName, List<DataSourceOlapField> timeHierarchy, IDictionary<string, string> testData, out List<ETimeInterval> notFound)
		{
			if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException("groupName");
			if (timeHierarchy == null) throw new ArgumentNullException("timeHierarchy");
			if (testData == null) throw new ArgumentNullException("testData");

			// First throws when no group has this name.
			var timeFormat = Groups.First(item => item.Name == groupName);
			var drillDown = ApplyFormats(groupName, timeHierarchy, testData);
			// A match means every format in the group was paired with a field, since ApplyFormats
			// returns an empty collection as soon as one format finds none.
			var isMatched = timeFormat.Collection.Count == drillDown.Count;
			
			notFound = isMatched
			           	? new List<ETimeInterval>()
			           	: timeFormat.Collection.Keys().Except(drillDown.Keys()).ToList();

			return isMatched;
		}

		/// <summary>
		/// Pairs each format of the group with one hierarchy field, returning an empty collection
		/// if any format finds no field.
		/// </summary>
		public OlapDrillDownTimeFormatCollection ApplyFormats(string groupName, List<DataSourceOlapField> timeHierarchy, IDictionary<string, string> testData)
		{
			if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException("groupName");
			if (timeHierarchy == null) throw new ArgumentNullException("timeHierarchy");
			if (testData == null) throw new ArgumentNullException("testData");

			List<OlapDrillDownTimeFormat> drillDownFormats = new List<OlapDrillDownTimeFormat>();
			var timeFormat = Groups.First(item => item.Name == groupName);
			// Formats are processed from the highest interval value down and index only moves
			// forward, so each field is used at most once and the pairing follows hierarchy order.
			var timeFormats = timeFormat.Collection.OrderByDescending(item => item.Interval).ToList();
			int index = 0;
			foreach (var format in timeFormats)
			{
				OlapTimePartParser parser = GetPartParser(format);
				DataSourceOlapField field = null;

				// First pass: only fields whose own level interval equals the format's interval
				// and whose test value the parser accepts. Example: hierarchy [Year, Quarter,
				// Month] pairs Year at 0, Quarter at 1, Month at 2.
				for (int j = index; j < timeHierarchy.Count; j++)
				{
					var item = timeHierarchy[j];
					// A field with no test data is tested as an empty string.
					var value = testData.GetValueOrDefault(item.FullName, string.Empty);
					var interval = GetInterval(item);
					if (interval.HasValue == false || interval.Value != format.Interval)
					{
						continue;
					}

					if (parser.IsMatch(value))
					{
						field = item;
						index = j + 1;
						break;
					}
				}

				// Second pass from the same index: fields with no known interval or a different
				// one, accepted purely because their value parses.
				if (field == null)
				{
					for (int j = index; j < timeHierarchy.Count; j++)
					{
						var item = timeHierarchy[j];
						var value = testData.GetValueOrDefault(item.FullName, string.Empty);
						var interval = GetInterval(item);
						if (interval.HasValue && interval.Value == format.Interval)
						{
							continue;
						}

						if (parser.IsMatch(value))
						{
							field = item;
							index = j + 1;
							break;
						}
					}
				}

				if (field == null) return new OlapDrillDownTimeFormatCollection(groupName, Enumerable.Empty<OlapDrillDownTimeFormat>());
				drillDownFormats.Add(new OlapDrillDownTimeFormat(field.Id, format));
			}

			return new OlapDrillDownTimeFormatCollection(groupName, drillDownFormats);
		}

		public static ETimeInterval? GetInterval(DataSourceOlapField field)
		{
			// Both level type and name must be non-empty, otherwise an ArgumentNullException is
			// thrown.
			return GetInterval(field.LevelType, field.Name);
		}
		public static ETimeInterval? GetInterval(string levelType, string levelName)
		{
			if (string.IsNullOrEmpty(levelType)) throw new ArgumentNullException("levelType");
			if (string.IsNullOrEmpty(levelName)) throw new ArgumentNullException("levelName");

			ETimeInterval interval;
			// Enum.Parse throws ArgumentException for a level type string that is not a
			// LevelTypeEnum name.
			var levelTyp = (LevelTypeEnum)Enum.Parse(typeof(LevelTypeEnum), levelType);
			// Regular levels carry no time type, so the interval is guessed from the level name;
			// other non-time types yield null.
			if (levelTyp == LevelTypeEnum.Regular) return GetIntervalByName(levelName);
			return IntervalMapping.TryGetValue(levelTyp, out interval)
			       	? interval
			       	: (ETimeInterval?)null;
		}
		/// <summary>
		/// True only for the eight level types in IntervalMapping; Regular and all other types give
		/// false.
		/// </summary>
		private bool DefinedAsTimeLevel(string levelType)
		{
			if (string.IsNullOrEmpty(levelType)) throw new ArgumentNullException("levelType");

			var levelTyp = (LevelTypeEnum)Enum.Parse(typeof(LevelTypeEnum), levelType);
			return IntervalMapping.ContainsKey(levelTyp);
		}
		private static ETimeInterval? GetIntervalByName(string levelName)
		{
			if (string.IsNullOrEmpty(levelName)) throw new ArgumentNullException("levelName");

			// Checks run from year down to second and the first substring hit wins, so "Day of
			// Week" gives Week1 and "Quarter of Year" gives Year1.
			string name = levelName.ToLowerInvariant();
			if (name.Contains("year"))
				return ETimeInterval.Year1;
			if (name.Contains("quarter"))
				return ETimeInterval.Quarter1;
			if (name.Contains("month"))
				return ETimeInterval.Month1;
			if (name.Contains("week"))
				return ETimeInterval.Week1;
			if (name.Contains("day"))
				return ETimeInterval.Day1;
			if (name.Contains("hour"))
				return ETimeInterval.Hour1;
			if (name.Contains("minute"))
				return ETimeInterval.Minute1;
			if (name.Contains("second"))
				return ETimeInterval.Second1;

			return null;
		}

		/// <summary>
		/// Maps the eight AdomdClient time level types to their one-unit intervals; also supplies
		/// the full missing list used as the starting point in FindBestAppropriateGroup.
		/// </summary>
		private static readonly ReadOnlyDictionary<LevelTypeEnum, ETimeInterval> IntervalMapping = new Dictionary<LevelTypeEnum, ETimeInterval>
		                                                                                           	{
		                                                                                           		{LevelTypeEnum.TimeYears, ETimeInterval.Year1},
		                                                                                           		{LevelTypeEnum.TimeQuarters, ETimeInterval.Quarter1},
		                                                                                           		{LevelTypeEnum.TimeMonths, ETimeInterval.Month1},
		                                                                                           		{LevelTypeEnum.TimeWeeks, ETimeInterval.Week1},
		                                                                                           		{LevelTypeEnum.TimeDays, ETimeInterval.Day1},
		                                                                                           		{LevelTypeEnum.TimeHours, ETimeInterval.Hour1},
		                                                                                           		{LevelTypeEnum.TimeMinutes, ETimeInterval.Minute1},
		                                                                                           		{LevelTypeEnum.TimeSeconds, ETimeInterval.Second1},
		                                                                                           	}.AsReadOnly();

		/// <summary>
		/// Wrapping parsers in Lazy means that when GetOrAdd runs the factory more than once under
		/// contention, only the stored Lazy creates a parser, and only once.
		/// </summary>
		private static ConcurrentDictionary<OlapTimeFormat, Lazy<OlapTimePartParser>> TimeParsers =
			new ConcurrentDictionary<OlapTimeFormat, Lazy<OlapTimePartParser>>();
		public static OlapTimePartParser GetPartParser(OlapTimeFormat format)
		{
			if (format == null) throw new ArgumentNullException("format");

			return TimeParsers.GetOrAdd(format, key => new Lazy<OlapTimePartParser>(() => new OlapTimePartParser(format))).Value;
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Parsers shouldn't be disposed.")]
		public static Func<object[], DateTime> GetParser(OlapDocument document, ETimeInterval interval, int yearStart)
		{
			if (document == null) throw new ArgumentNullException("document");
			if (yearStart < 0) throw new ArgumentOutOfRangeException("yearStart");

			var fields = (DataSourceOlapFieldList)document.OlapCube.Document.Fields["Dimensions"];
			// Column offset of an interval's field relative to yearStart, from its one-based
			// SerialNumber; memoized so each interval's lookup is done once per returned delegate.
			Func<ETimeInterval, int> getIndex = ((Func<ETimeInterval, int>)delegate(ETimeInterval item)
			                                                               {
			                                                               	var outputFormat = document.ApplyedDateFormat[item];
			                                                               	var field = fields.GetField(outputFormat.FieldId);
			                                                               	return field.SerialNumber - 1;
			                                                               }).Memoize();

			Func<ETimeInterval, OlapTimePartParser> buildParser = delegate(ETimeInterval item)
			                                                      	{
			                                                      		var format = document.ApplyedDateFormat[item];
			                                                      		return OlapTimeFormats.GetPartParser(format.Format);
			                                                      	};

			// Every part parser is resolved now rather than per row, so a missing applied format
			// surfaces when GetParser is called.
			var yearParser = buildParser(ETimeInterval.Year1);
			// Base step: the year column, cast to string, gives January 1 of that year; each later
			// step wraps the previous delegate and adjusts its result.
			Func<object[], DateTime> parse = delegate(object[] values)
			                                  	{
			                                  		string term = (string)values[yearStart];
			                                  		int year = yearParser.Parse(term);

			                                  		return new DateTime(year, 1, 1);
			                                  	};
			if (interval == ETimeInterval.Quarter1)
			{
				var quarterParser = buildParser(ETimeInterval.Quarter1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Quarter1) + yearStart];
				         		int quarter = quarterParser.Parse(term);
				         		// Quarter 3 gives month 7, so six months are added and the date
				         		// becomes July 1.
				         		var month = 1 + (quarter - 1) * 3;
				         		return result.AddMonths(month - 1);
				         	};
			}
			else if (interval < ETimeInterval.Quarter1)
			{
				// For intervals below Quarter1 the month is read instead; month 1 adds nothing.
				var monthParser = buildParser(ETimeInterval.Month1);
				var inside = parse;
				parse = values =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Month1) + yearStart];
				         		int month = monthParser.Parse(term);

				         		return result.AddMonths(month - 1);
				         	};
			}
			if (interval == ETimeInterval.Week1)
			{
				var weekParser = buildParser(ETimeInterval.Week1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Week1) + yearStart];
				         		int week = weekParser.Parse(term);
				         		// Week 3 gives day 15, so 14 days are added to the date built so
				         		// far.
				         		var day = 1 + (week - 1) * 7;
				         		return result.AddDays(day - 1);
				         	};
			}
			else if (interval < ETimeInterval.Week1)
			{
				var dayParser = buildParser(ETimeInterval.Day1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		var result = inside(values);
				         		var term = (string)values[getIndex(ETimeInterval.Day1) + yearStart];
				         		// Day values are one-based, so day 1 leaves the date unchanged.
				         		int day = dayParser.Parse(term);

				         		return result.AddDays(day - 1);
				         	};
			}
			if (interval < ETimeInterval.Day1)
			{
				var hourParser = buildParser(ETimeInterval.Hour1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Hour1) + yearStart];
				         		// Hours, minutes and seconds are added as read, unlike the
				         		// one-based parts above, so hour 0 adds nothing.
				         		int hour = hourParser.Parse(term);

				         		return result.AddHours(hour);
				         	};
			}
			if (interval < ETimeInterval.Hour1)
			{
				var minuteParser = buildParser(ETimeInterval.Minute1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Minute1) + yearStart];
				         		int minute = minuteParser.Parse(term);

				         		return result.AddMinutes(minute);
				         	};
			}
			if (interval < ETimeInterval.Minute1)
			{
				var secondParser = buildParser(ETimeInterval.Second1);
				var inside = parse;
				parse = (object[] values) =>
				         	{
				         		DateTime result = inside(values);
				         		string term = (string)values[getIndex(ETimeInterval.Second1) + yearStart];
				         		int second = secondParser.Parse(term);
								
				         		return result.AddSeconds(second);
				         	};
			}
			// The returned delegate casts each used column to string, so a non-string value throws
			// InvalidCastException.
			return parse;
		}
	}
}
