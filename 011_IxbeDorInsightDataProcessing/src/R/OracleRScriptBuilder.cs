using System;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// In-database R on Oracle. It would need Oracle R Enterprise (a licensed database option this
    /// build has no access to), so building a script refuses with a message for the client;
    /// R scripts on Oracle data run through the R server (Insight.RServerPath) instead.
    /// </summary>
    internal sealed class OracleRScriptBuilder : RScriptBuilder
    {
        public OracleRScriptBuilder(RScriptParameters parameters)
            : base(parameters)
        {
        }

        protected override RScript BuildInternal(RScriptBuilderParameters builderParameters)
        {
            throw new DataProcessingException($"Embedded R script execution is not supported for database '{EDatabaseType.Oracle}'. Please configure an R server and turn off integrated R support for the connection.", showMessageForClient: true);
        }

        protected override IRScriptExecutor CreateExecutorInternal(IConnectionContext connectionContext = null)
        {
            return new DbRScriptExecutor(Parameters.Connection, connectionContext);
        }
    }
}
