/*
 * Identifies a record alert message by the IDs of its key fields only, so two messages with the
 * same key-field IDs count as one in hash sets. Other fields and their values play no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AlertMessages;

namespace WcfDataService.Code.AlertsDistribution.Code {
  public class RecordKey
  {
    private readonly Dictionary<string, string> _keys;

    public RecordKey(IEnumerable<AlertMessageField> fields, IEnumerable<string> keyFields)
    {
      _keys = new Dictionary<string, string>();
      foreach (AlertMessageField field in fields.Where(pair => keyFields.Contains(pair.Key)))
      {
        // If a key name appears twice in the fields, the first ID is kept.
        if (!_keys.ContainsKey(field.Key))
        {
          _keys.Add(field.Key, field.ID);
        }
      }
    }

    public bool Equals(RecordKey other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;

      // Checks only that each of this key's entries exists in the other key with an equal ID;
      // entries that only the other key has are not looked at.
      foreach (var pair in _keys)
      {
        if (!other._keys.ContainsKey(pair.Key))
        {
          return false;
        }
        if (!object.Equals(pair.Value, other._keys[pair.Key]))
        {
          return false;
        }
      }

      return true;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (obj.GetType() != typeof(RecordKey))
        return false;
      return Equals((RecordKey)obj);
    }

    public override int GetHashCode()
    {
      // XORs the IDs and ignores field names, so the result does not depend on dictionary order.
      return _keys.Values.Aggregate(0, (current, value) => current ^ value.GetHashCode());
    }
  }
}
