/*
 * Holds the context shared by an expression visitor: the project, locale, format provider,
 * parameter values and named variables, taken from optional VisitorParameters. Documents are
 * loaded through the project's storage, and failures are reported with messages built from the
 * expression being evaluated. Parameter values missing from the supplied set are filled from each
 * parameter's default and kept for later lookups. Translations for the locale are built on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
	public class VisitorState<TExpression, TResult>
		where TExpression : class
	{
		/// <summary>
		/// Without parameters, the state has no project, an empty locale, the invariant culture and
		/// empty dictionaries.
		/// </summary>
		public VisitorState(VisitorParameters<TResult> parameters = null)
		{
			Project = parameters?.Project;

			Locale = parameters?.Locale ?? string.Empty;
			FormatProvider = parameters?.FormatProvider ?? CultureInfo.InvariantCulture;

			ParameterValuesCore = parameters?.ParameterValues.ToDictionary() ?? new Dictionary<Guid, object>();
			ParameterValues = ParameterValuesCore.AsReadOnly();
			KnownVariablesCore = parameters?.KnownVariables.ToDictionary() ?? new Dictionary<string, TResult>();
			KnownVariables = KnownVariablesCore.AsReadOnly();
			// Translation needs both a project and a non-empty locale; otherwise an empty map is
			// used, so Localize returns text unchanged.
			Localization = Project != null && !string.IsNullOrEmpty(Locale)
					? Lazy.Create(() => Project.LocalizationTables.GetTranslationMap(Locale), true)
					: Lazy.Create(() => DictionaryExtensions.Empty<string, string>(), false);
		}

		public Project Project { get; }
		public string Locale { get; }
		public IFormatProvider FormatProvider { get; }

		private IDictionary<Guid, object> ParameterValuesCore { get; }
		public ReadOnlyDictionary<Guid, object> ParameterValues { get; }

		private IDictionary<string, TResult> KnownVariablesCore { get; }
		public ReadOnlyDictionary<string, TResult> KnownVariables { get; }

		private Lazy<ReadOnlyDictionary<string, string>> Localization { get; }

		/// <summary>
		/// Used only for error messages, so overriding it changes how expressions are shown there.
		/// </summary>
		protected virtual string ToExpressionString(TExpression expression)
		{
			return Convert.ToString(expression, FormatProvider);
		}

		public void CopyTo(VisitorParameters<TResult> parameters)
		{
			// A null target is ignored.
			parameters?.CopyFrom<TExpression>(this);
		}

		public void CopyTo<T>(VisitorParameters<T> parameters)
		{
			parameters?.CopyFrom(this);
		}

		/// <summary>
		/// Builds the exception but does not throw it; callers write throw ExpressionNotFound(...).
		/// </summary>
		public Exception ExpressionNotFound(TExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			var expressionString = ToExpressionString(expression);
			return new InvalidOperationException($"Expression of type {expression.GetType()} with value \"{expressionString}\" is not found.");
		}

		public Exception UnexpectedExpression(TExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			var expressionString = ToExpressionString(expression);
			return new InvalidOperationException($"Expression {expression.GetType()}::[{expressionString}] is unexpected in the given context.");
		}

		public T GetDocument<T>(ObjectId objectId, TExpression expression = null)
			where T : IIdentifiable
		{
			return GetDocument<T>(objectId.Id, objectId.Name, expression);
		}

		public T GetDocument<T>(Guid key, string name = null, TExpression expression = null)
			where T : IIdentifiable
		{
			if (Project == null)
				throw new InvalidOperationException($"{nameof(Project)} == null");

			var item = Project.Storage.LoadDocument<T>(key, name);
			// When the load returns null, the expression's not-found error is raised if an
			// expression was given; otherwise the message names the key and type.
			if (item == null)
			{
				if (expression != null)
					throw ExpressionNotFound(expression);

				throw new InvalidOperationException($"Item with key \"{key}\" of type \"{typeof(T)}\" is not found.");
			}

			return item;
		}

		public string Localize(string value)
		{
			var translations = Localization.Value;
			if (translations.Any())
				return DataDefs.Project.LocalizationTables.Translate(value, translations);

			return value;
		}

		public string Localize(ConstantDocument value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// Only string constants marked localizable and not Directly are translated; every
			// other constant keeps its stored value.
			if (value.IsLocalizable && !value.Directly && value.Type == ETypeKind.String)
				return Localize(value.Value);

			return value.Value;
		}

		public object GetParameterValue(IDocumentReference reference, TExpression expression = null)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference), "Reference to the Parameter document is empty.");

			// The factory runs for an id that has no value yet. It prefers the document already
			// attached to the reference, loads the document by id only when that is null, and then
			// takes its DefaultValue.
			return ParameterValuesCore.GetOrAdd(reference.Id, k =>
			{
				var item = ((Parameter)(object)reference.Document) ?? GetDocument<Parameter>(k, reference.Name, expression);
				return item.DefaultValue;
			});
		}

		public object GetParameterValue(Guid key, string name = null, TExpression expression = null)
		{
			return ParameterValuesCore.GetOrAdd(key, k =>
			{
				var item = GetDocument<Parameter>(k, name, expression);
				return item.DefaultValue;
			});
		}

		public void SetKnownVariable(string name, TResult value)
		{
			// IDictionary.Add throws for a name already present, so a variable cannot be replaced
			// once it is set.
			KnownVariablesCore.Add(name, value);
		}

		public TResult GetKnownVariable(string name, TExpression expression = null)
		{
			// With a null expression, ExpressionNotFound itself throws ArgumentNullException
			// instead of returning the not-found error.
			if (!KnownVariablesCore.TryGetValue(name, out var result))
				throw ExpressionNotFound(expression);

			return result;
		}
	}
}
