/*
 * The mutable data-contract counterpart of a row edit, built by filling the Keys and Values
 * dictionaries in place. Action defaults to Update unless it is set.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing {
  /// <summary>
  /// Serializable form of a row edit. Action is serialized along with the keys and values.
  /// </summary>
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  [DebuggerDisplay("Action = {" + nameof(Action) + "}, #Keys = {" + nameof(Keys) + "?.Count ?? 0}, #Values = {" + nameof(Values) + "?.Count ?? 0}")]
  public sealed class EditRowData {

    /// <summary>
    /// A plain Dictionary with no defined order, unlike the ordered dictionaries of the in-memory
    /// row type.
    /// </summary>
    [DataMember(Name = nameof(Keys))]
    private readonly IDictionary<string, object> keys = new Dictionary<string, object>();
    public IDictionary<string, object> Keys => keys;

    [DataMember(Name = nameof(Values))]
    private readonly IDictionary<string, object> values = new Dictionary<string, object>();
    public IDictionary<string, object> Values => values;

    /// <summary>
    /// The Update default comes from the initializer, so it applies to instances built with new.
    /// </summary>
    [DataMember(Name = nameof(Action))]
    public EditRowAction Action { get; set; } = EditRowAction.Update;
  }
}
