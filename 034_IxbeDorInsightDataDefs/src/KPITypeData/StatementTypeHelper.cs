/*
 * Maps each statement type to the group flags declared on its enum member through a
 * StatementGroupAttribute, and answers group-membership questions from that map. A single lazily
 * created instance builds the map once by reflection, and all queries read it without changing it.
 * Membership means every bit of the requested group is set in the statement's flags.
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	public class StatementTypeHelper
	{
		private static readonly object _locker = new object();
		private static StatementTypeHelper _instance;

		private readonly Dictionary<EStatementType, EStatementGroups> _typeMap;

		public static StatementTypeHelper Instance
		{
			get
			{
				// The first null check skips the lock once the instance exists, and the second one
				// inside the lock stops two threads that both saw null from each building an
				// instance.
				if (_instance == null)
				{
					lock (_locker)
					{
						if (_instance == null)
						{
							_instance = new StatementTypeHelper();
						}
					}
				}

				return _instance;
			}
		}

		private StatementTypeHelper()
		{
			Type type = typeof(EStatementType);

			Array types = Enum.GetValues(type);
			_typeMap = new Dictionary<EStatementType, EStatementGroups>(types.Length);

			foreach (object t in types)
			{
				MemberInfo[] memberInfo = type.GetMember(t.ToString());
				var statementGroupAttributes = (StatementGroupAttribute[])memberInfo[0].GetCustomAttributes(typeof(StatementGroupAttribute), false);

				// Enum values without the attribute get no entry, so every query treats them as
				// belonging to no group.
				if (statementGroupAttributes.Length > 0)
				{
					_typeMap.Add((EStatementType)t, statementGroupAttributes[0].StatementGroups);
				}
			}
		}

		public bool IsStatementFromGroup(EStatementType statementType, EStatementGroups group)
		{
			if (!_typeMap.ContainsKey(statementType))
				return false;
			EStatementGroups g = _typeMap[statementType];
			// All bits of the group must be present: flags A|B match group A, but flags A do not
			// match group A|B. A zero group matches every mapped type.
			return ((g & group) == group);
		}

		public bool IsStatementFromOneOfGroup(EStatementType statementType, IEnumerable<EStatementGroups> groups)
		{
			return groups.Any(g => IsStatementFromGroup(statementType, g));
		}

		/// <summary>
		/// Results are produced lazily while iterating, in the dictionary's enumeration order.
		/// </summary>
		public IEnumerable<EStatementType> GetStatementsFromGroup(EStatementGroups group)
		{
			foreach (var kvp in _typeMap)
			{
				if ((kvp.Value & group) == group)
				{
					yield return kvp.Key;
				}
			}
		}

		/// <summary>
		/// Keeps the order of the input sequence, skips types that have no group entry, and repeats
		/// a type as often as it appears in the input.
		/// </summary>
		public IEnumerable<EStatementType> GetStatementsFromGroup(EStatementGroups group, IEnumerable<EStatementType> statements)
		{
			foreach (EStatementType key in statements)
			{
				EStatementGroups g;
				if (_typeMap.TryGetValue(key, out g))
				{
					if ((g & group) == group)
					{
						yield return key;
					}
				}
			}
		}
	}
}
