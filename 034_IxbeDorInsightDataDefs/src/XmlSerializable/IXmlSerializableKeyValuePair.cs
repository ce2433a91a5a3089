namespace IxbeDor.Insight.DataDefs.XmlSerializable
{
  /// <summary>
  /// An generic Key-Value pair for XML serialization.
  /// </summary>
  /// <typeparam name="TKey">Key.</typeparam>
  /// <typeparam name="TValue">Value.</typeparam>
  public interface IXmlSerializableKeyValuePair<TKey, TValue>
  {
    /// <summary>
    /// Gets or sets a key.
    /// </summary>
    TKey Key { get; set; }
    /// <summary>
    /// Gets or sets a value.
    /// </summary>
    TValue Value { get; set; }
  }
}
