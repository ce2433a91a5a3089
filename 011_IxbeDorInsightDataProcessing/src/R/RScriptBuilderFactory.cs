/*
 * Chooses how R code is built and run for a set of parameters, and hands out a matching builder
 * and executor. CreateFactory picks a nested subclass: an embedded variant for MS SQL Server or
 * Oracle when the connection uses integrated R support, otherwise a standalone R server variant
 * when an environment is given. Callers then call CreateBuilder and CreateExecutor, which forward
 * to the subclass overrides. Both objects therefore share the same parameters and, for the server
 * variant, the same environment.
 */
using System;

using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal abstract class RScriptBuilderFactory
    {
        protected abstract IRScriptBuilder CreateBuilderInternal();
        protected abstract IRScriptExecutor  CreateExecutorInternal();
        /// <summary>
        /// Private, so only the nested subclasses can derive, and Parameters is never null for
        /// them.
        /// </summary>
        private RScriptBuilderFactory(RScriptParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            Parameters = parameters;
        }

        protected RScriptParameters Parameters
        {
            get;
        }

        public static RScriptBuilderFactory CreateFactory(RScriptParameters parameters, RServerEnvironment environment = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            var connection = parameters.Connection;
            // Integrated support takes precedence over a supplied environment: when it is set, the
            // environment argument is ignored and only the database type decides.
            if (connection.UseIntegratedRSupport)
            {
                switch (connection.DatabaseType)
                {
                    case EDatabaseType.MS_SQL_Server:   return new MsSqlRScriptBuilderFactory(parameters);
                    case EDatabaseType.Oracle:  return new OracleRScriptBuilderFactory(parameters);
                    // Any other database type, such as MySql5, has no embedded path and fails here
                    // instead of falling back to the R server.
                    default:
                        throw new ArgumentOutOfRangeException("type", connection.DatabaseType,
                                                              $"Embedded R script execution is not supported for database '{connection.DatabaseType}'");
                }
            }
            // Reached only without integrated support; a null environment, as
            // RServerEnvironment.Create returns when unconfigured, leads to the not-configured
            // error.
            if (environment != null)
            {
                return new RServerScriptBuilderFactory(parameters, environment);
            }
            // This exception is created with its message shown to the client.
            throw CreateNotConfiguredException();
        }

        public IRScriptBuilder CreateBuilder()
        {
            return CreateBuilderInternal();
        }

        public IRScriptExecutor CreateExecutor()
        {
            return CreateExecutorInternal();
        }

        private static Exception CreateNotConfiguredException()
        {
            return new DataProcessingException("R server is not configured. Please look at documentation on how to configure R server.", showMessageForClient: true);
        }

        private sealed class MsSqlRScriptBuilderFactory: RScriptBuilderFactory
        {
            public MsSqlRScriptBuilderFactory(RScriptParameters parameters)
                : base(parameters)
            {
            }

            protected override IRScriptBuilder CreateBuilderInternal()
            {
                return new MsSqlRScriptBuilder(Parameters);
            }

            /// <summary>
            /// Both embedded variants run scripts through the database connection itself and differ
            /// only in the builder they create.
            /// </summary>
            protected override IRScriptExecutor CreateExecutorInternal()
            {
                return new DbRScriptExecutor(Parameters.Connection);
            }
        }

        private sealed class OracleRScriptBuilderFactory: RScriptBuilderFactory
        {
            public OracleRScriptBuilderFactory(RScriptParameters parameters)
                : base(parameters)
            {
            }

            protected override IRScriptBuilder CreateBuilderInternal()
            {
                return new OracleRScriptBuilder(Parameters);
            }

            protected override IRScriptExecutor CreateExecutorInternal()
            {
                return new DbRScriptExecutor(Parameters.Connection);
            }
        }

        private sealed class RServerScriptBuilderFactory: RScriptBuilderFactory
        {
            public RServerScriptBuilderFactory(RScriptParameters parameters, RServerEnvironment environment)
                : base(parameters)
            {
                if (environment == null)
                {
                    throw new ArgumentNullException(nameof(environment));
                }
                ExecutionEnvironment = environment;
            }

            private RServerEnvironment ExecutionEnvironment
            {
                get;
            }

            protected override IRScriptBuilder CreateBuilderInternal()
            {
                return new RServerScriptBuilder(Parameters, ExecutionEnvironment);
            }

            /// <summary>
            /// The executor gets the same environment instance as the builder, so both use one
            /// server path and working directory.
            /// </summary>
            protected override IRScriptExecutor CreateExecutorInternal()
            {
                return new RServerScriptExecutor(ExecutionEnvironment);
            }
        }
    }
}
