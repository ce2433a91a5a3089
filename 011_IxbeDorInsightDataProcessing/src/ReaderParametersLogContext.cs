/*
 * Wraps reader parameters for project logging and reports whether the relevant columns disagree on
 * IsMandatory.
 */
using System;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing;

public sealed class ReaderParametersLogContext : DataProcessingLogContext
{
    public ReaderParametersLogContext(ReaderParameters parameters, Project project)
        : base(project)
    {
        if (parameters == null)
            throw new ArgumentNullException(nameof(parameters));

        this.Parameters = parameters;
    }

    public ReaderParameters Parameters { get; }

    /// <summary>
    /// Checks only Series under metric readers, otherwise DrillDowns cast to ReaderColumn plus
    /// Series. Returns true for mixed flags or no items.
    /// </summary>
    public bool ShouldLogIsMandatory()
    {
        return (this.Parameters.UseMetricReaders
                   ? this.Parameters.Series
                   : this.Parameters.DrillDowns
                                    .Cast<ReaderColumn>()
                                    .Concat(this.Parameters.Series))
                                    .Select(item => item.IsMandatory)
                                    .Distinct()
                                    .Count() != 1;
    }
}
