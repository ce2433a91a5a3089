/*
 * Pairs one instance model with its read-only list of step models and exposes the pair as a LINQ
 * grouping keyed by the instance. When null is passed for the drill-downs, DrillDowns falls back
 * to ProcessDrillDownReadOnlyCollection.Empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixbedor.Insight.Node.Services.Processes
{
  internal sealed class InstanceWithSteps<TInstanceModel, TStepModel> : ReadOnlyCollection<TStepModel>, IGrouping<TInstanceModel,TStepModel>
  {
    public InstanceWithSteps(TInstanceModel instance, IList<TStepModel> steps, ProcessDrillDownReadOnlyCollection drillDownsReadOnly = null) : base(steps)
    {
      this.Key = instance;
      this.DrillDowns = drillDownsReadOnly ?? ProcessDrillDownReadOnlyCollection.Empty;
    }

    public ProcessDrillDownReadOnlyCollection DrillDowns { get; }
    public TInstanceModel Key { get; }
  }
}
