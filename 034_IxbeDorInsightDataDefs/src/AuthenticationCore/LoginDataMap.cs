using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [Serializable]
    public class LoginDataMap
    {
        /// <summary>
        /// The user's values per filter (user property).
        /// </summary>
        [DataMember]
        public SerializableDictionary<Filter, List<string>> Map { get; set; } = new SerializableDictionary<Filter, List<string>>();

        /// <summary>
        /// The user's SAP logon ticket (MYSAPSSO2 cookie), passed on to SAP BW queries; null when
        /// the user did not log in through SAP SSO.
        /// </summary>
        [DataMember]
        public string SAPSSO2Ticket { get; set; }

        /// <summary>
        /// The stored value list of the filter with this id (changes to it change the map); an
        /// empty list when the map has no such filter.
        /// </summary>
        public List<string> GetValues(Guid filterId)
        {
            foreach (var item in Map)
            {
                if (item.Key != null && item.Key.Id == filterId)
                {
                    return item.Value ?? new List<string>();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// The stored value list of the filter with this name; an empty list when there is none.
        /// </summary>
        public List<string> GetValues(string filterName)
        {
            foreach (var item in Map)
            {
                if (item.Key != null && item.Key.Name == filterName)
                {
                    return item.Value ?? new List<string>();
                }
            }
            return new List<string>();
        }

        public bool ContainsName(string filterName)
        {
            foreach (var item in Map.Keys)
            {
                if (item != null && item.Name == filterName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether these (a user's) values pass an object's user-property filter: for every filter
        /// the object names with values, the user must hold at least one of them. An object with
        /// no such filter passes only when emptyFilterPasses.
        /// </summary>
        public bool CheckFilters(LoginDataMap filters, bool emptyFilterPasses)
        {
            var conditions = filters == null || filters.Map == null
                ? new List<KeyValuePair<Filter, List<string>>>()
                : filters.Map.Where(item => item.Key != null && item.Value != null && item.Value.Count > 0).ToList();
            if (conditions.Count == 0)
            {
                return emptyFilterPasses;
            }
            return conditions.All(item => GetValues(item.Key.Id).Intersect(item.Value).Any());
        }

        /// <summary>
        /// Adds the filter (in the order filters are added) and, when not null, one value of it.
        /// </summary>
        public void Add(Filter filter, string value)
        {
            List<string> values;
            if (!Map.TryGetValue(filter, out values) || values == null)
            {
                values = new List<string>();
                Map[filter] = values;
            }
            if (value != null)
            {
                values.Add(value);
            }
        }
    }
}
