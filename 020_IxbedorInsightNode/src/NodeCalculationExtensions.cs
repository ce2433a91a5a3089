/*
 * Extension helpers for INodeTask. Calculate and CalculateAsync forward to the task's own methods.
 * BuildString renders a task and its descendants as text through Node.BuildString, walking
 * Children and formatting each task with the supplied function, or with ToString when none is
 * given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
  public static class NodeCalculationExtensions
  {
    #region Methods: public

    /// <summary>
    /// A null task is rejected with ArgumentNullException before forwarding.
    /// </summary>
    public static ResultTable Calculate(this INodeTask task, CancellationToken cancellationToken = default(CancellationToken))
    {
      if (task == null)
        throw new ArgumentNullException("task");

      return task.Calculate(cancellationToken);
    }

    public static Task<ResultTable> CalculateAsync(this INodeTask task, CancellationToken cancellationToken = default(CancellationToken))
    {
      return task.CalculateAsync(cancellationToken);
    }

    public static string BuildString(this INodeTask task, Func<INodeTask, string> text = null)
    {
      if (task == null)
        throw new ArgumentNullException("task");

      var source = task;
      // Descendants are reached only through each task's Children, so a ProcessTask prints as a
      // single leaf.
      var children = new Func<INodeTask, System.Collections.Generic.IEnumerable<INodeTask>>(item => item.Children);
      var format = text ?? DefaultFormatter;

      return IxbeDor.Insight.DataProcessing.Node.BuildString(source, children, format);
    }

    #endregion

    #region Methods: private

    /// <summary>
    /// ToString is what gives each node its text, for example the ProcessFilter line that
    /// ProcessTask builds.
    /// </summary>
    private static readonly Func<object, string> DefaultFormatter = new Func<object, string>(item => item.ToString());

    #endregion
  }
}
