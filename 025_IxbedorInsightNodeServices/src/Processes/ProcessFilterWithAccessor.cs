/*
 * Extends the process filter base with a required ProcessAccessor that derived filters read
 * through DataAccessor; construction throws ArgumentNullException when no accessor is given.
 */
using IxbeDor.Insight.Common.Exceptions;
using System;

namespace Ixbedor.Insight.Node.Services.Processes
{
    internal abstract class ProcessFilterWithAccessor<TItem, TInstanceModel, TStepModel> : ProcessFilter<TItem>
    {
        protected ProcessFilterWithAccessor(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor)
        {
            if (dataAccessor == null) throw new ArgumentNullException(nameof(dataAccessor));

            DataAccessor = dataAccessor;
        }

        protected ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }

    }
}
