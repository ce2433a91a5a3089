/*
 * Exposes a read-only property returning an IList of ProblemDescription entries.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
    public interface IProblemDescriptions
    {
        IList<ProblemDescription> ProblemDescriptions { get; }
    }
}
