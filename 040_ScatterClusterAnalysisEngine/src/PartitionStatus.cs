namespace ScatterClusterAnalysis.Engine
{
  /// <summary>
  /// Processing state of a partition during clustering.
  /// </summary>
  internal enum PartitionStatus
  {
    Active,
    Frozen,
    Ambiguous
  }
}
