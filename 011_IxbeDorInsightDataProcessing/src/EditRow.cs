/*
 * An immutable in-memory row edit: an action plus the key columns that locate the row and the
 * column values to apply. Both name/value sequences are copied into read-only ordered dictionaries
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace IxbeDor.Insight.DataProcessing {
  [DebuggerDisplay("Action = {" + nameof(Action) + "}, #Keys = {" + nameof(Keys) + "?.Count ?? 0}, #Values = {" + nameof(Values) + "?.Count ?? 0}")]
  public sealed class EditRow {
    /// <summary>
    /// Both sequences are required and are read at once by Create, so later changes to the source
    /// collections do not reach this row.
    /// </summary>
    public EditRow(EditRowAction action, [NotNull] IEnumerable<KeyValuePair<string, object>> keys, [NotNull] IEnumerable<KeyValuePair<string, object>> values) {
      if (keys is null) throw new ArgumentNullException(nameof(keys));
      if (values is null) throw new ArgumentNullException(nameof(values));

      this.Action = action;
      this.Keys = ReadOnlyOrderedDictionary<string, object>.Create(keys);
      this.Values = ReadOnlyOrderedDictionary<string, object>.Create(values);
    }

    /// <summary>See <see cref="EditRowAction"/> for description.</summary>
    public EditRowAction Action { get; }

    /// <summary>
    /// Key column names mapped to the values that identify the target row.
    /// </summary>
    public ReadOnlyOrderedDictionary<string, object> Keys { get; }

    /// <summary>
    /// Column names mapped to the new values for the edit.
    /// </summary>
    public ReadOnlyOrderedDictionary<string, object> Values { get; }
  }
}
