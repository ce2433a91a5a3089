/*
 * Bundles the inputs a visitor run needs: a project, a locale, a format provider, parameter values
 * keyed by Guid, and named variables of the result type. The dictionaries are created once and
 * only their contents change, either through the constructor or through CopyFrom, which pulls
 * settings from a VisitorState.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing {
    public class VisitorParameters<TResult>
    {
        public VisitorParameters()
        {
            ParameterValues = new Dictionary<Guid, object>();
            KnownVariables = new Dictionary<string, TResult>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so both dictionaries exist before AddRange runs.
        /// A null locale becomes an empty string here, whereas the parameterless constructor leaves
        /// Locale null.
        /// </summary>
        public VisitorParameters(Project project = null, 
                                 string locale = null, 
                                 IFormatProvider formatProvider = null, 
                                 IEnumerable<KeyValuePair<Guid, object>> parameterValues = null,
                                 IEnumerable<KeyValuePair<string, TResult>> variables = null)
            : this()
        {
            Project = project;
            Locale = locale ?? string.Empty;
            FormatProvider = formatProvider;

            if (parameterValues != null)
            {
                ParameterValues.AddRange(parameterValues);
            } 

            if (variables != null)
            {
                KnownVariables.AddRange(variables);
            }
        }

        public Project Project { get; set; }

        public string Locale { get; set; }

        public IFormatProvider FormatProvider { get; set; }

        public IDictionary<Guid, object> ParameterValues { get; }

        public IDictionary<string, TResult> KnownVariables { get; }

        public void CopyFrom<TExpression>(VisitorState<TExpression, TResult> state)
            where TExpression : class
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // The explicit type arguments select the two-type overload, which copies the settings
            // and parameter values. Variables are added only in this method because here their
            // type matches TResult.
            this.CopyFrom<TExpression, TResult>(state);
            KnownVariables.Add(state.KnownVariables);
        }

        public void CopyFrom<TExpression, T>(VisitorState<TExpression, T> state)
            where TExpression : class
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            Project = state.Project;
            Locale = state.Locale;
            FormatProvider = state.FormatProvider;
            ParameterValues.AddRange(state.ParameterValues);
        }
    }
}
