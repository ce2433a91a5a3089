namespace ScatterClusterAnalysis.Engine
{
  /// <summary>
  /// Processing state of a partition during clustering.
  /// </summary>
  internal enum PartitionStatus
  {
    Active,
    Frozen,
    Ambiguous,
    /// <summary>No dimension could be split although some bins by value.</summary>
    SplitError,
    /// <summary>No dimension could be split within the accuracy asked for.</summary>
    InaccuracyError
  }
}
