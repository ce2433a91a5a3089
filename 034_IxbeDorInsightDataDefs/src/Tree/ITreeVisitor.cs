namespace IxbeDor.Insight.DataDefs.Tree
{
  /// <summary>
  /// A type descriptor projeser visitor interface.
  /// </summary>
  public interface ITreeVisitor
  {
    /// <summary>
    /// Accept a current <see cref="TreeNode"/>.
    /// </summary>
    /// <param name="node">Current node.</param>
    void Accept(TreeNode node);
  }
}
