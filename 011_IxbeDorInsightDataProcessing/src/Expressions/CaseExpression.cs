using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{

	/// <summary>
	/// An expression that represents match/case expression. (Similar to switch statement.)
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class CaseExpression : ObjectExpression, IEquatable<CaseExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="CaseExpression"/> object.
		/// </summary>
		/// <param name="expression">An expression to test. Can be null.</param>
		/// <param name="sections">An list of match/case sections to evaluate. Can be null.</param>
		/// <param name="defaultSection">An expression used to evaluate if no matching is found.</param>
		/// <param name="type">
		/// Type for the given case expression.
		/// If type was not specified, it will be inferred from object expressions provided to the expression.
		/// </param>
		internal CaseExpression(ObjectExpression expression, IReadOnlyCollection<CaseSection> sections, ObjectExpression defaultSection = null, MetadataType type = null)
			: base(type ?? defaultSection?.Type ?? InferType(sections?.Select(item => item?.Expression.Type)))
		{
			this.expression = expression;
			// A null section list becomes an empty collection, so CaseSections is never null after
			// construction and the Any() check, Clone and equality can enumerate it without a
			// guard.
			this.sections = sections?.ToItemCollection() ?? new ItemCollection<CaseSection>();
			this.defaultSection = defaultSection;

			// The check reads the fields just assigned. A case expression with no sections and no
			// default has nothing to produce, so it is rejected. The base type has already been
			// resolved by this point, so a null default with null or empty sections is still sent
			// through InferType before the throw.
			if (DefaultSection == null && !CaseSections.Any())
				throw new ArgumentNullException(nameof(defaultSection), "Default Sections should be specified when no sections specified.");
		}

		/// <summary>
		/// With EmitDefaultValue off, a null test expression is left out of the serialized data
		/// instead of being written as an explicit null.
		/// </summary>
		[DataMember(Name = nameof(Expression), EmitDefaultValue = false)]
		private ObjectExpression expression = null;

		/// <summary>
		/// The constructor always stores a collection, so this member is written even when empty.
		/// Only a null field, which is possible if the object was not built through the
		/// constructor, is left out.
		/// </summary>
		[DataMember(Name = nameof(CaseSections), EmitDefaultValue = false)]
		private ItemCollection<CaseSection> sections = null;

		/// <summary>
		/// A null default section is left out of the serialized data, like the test expression.
		/// </summary>
		[DataMember(Name = nameof(DefaultSection), EmitDefaultValue = false)]
		private ObjectExpression defaultSection = null;
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Gets an expression to test against.
		/// </summary>
		public ObjectExpression Expression => expression;

		/// <summary>
		/// Get a sections of the match/case expression.
		/// </summary>
		public IReadOnlyList<CaseSection> CaseSections => sections;

		/// <summary>
		/// Gets a default section expression used when no section matches.
		/// </summary>
		public ObjectExpression DefaultSection => defaultSection;

		/// <summary>
		/// Returns a new copy of the <see cref="CaseExpression"/> object.
		/// </summary>
		public CaseExpression Clone()
		{
			// The type of this instance is passed on, so the copy keeps it rather than inferring
			// it again. Sections are cloned one by
			// one so the copy shares no section objects with this instance.
			return new CaseExpression(
				Expression?.Clone(),
				CaseSections.Select(item => item.Clone()).ToList(),
				DefaultSection?.Clone(),
				Type
			);
		}
		#endregion

		#region Object / Type Implementations
		/// <inheritdoc />
		public override int GetHashCode()
			=> base.GetHashCode()
			 ^ Expression?.GetHashCode()
			 ?? 0 ^ DefaultSection?.GetHashCode()
			 ?? 0 ^ SectionsEqualityComparer.GetHashCode(CaseSections);

		/// <inheritdoc />
		public bool Equals(CaseExpression other)
			=> other != null
			&& base.Equals(other)
			&& other.Expression == Expression
			&& other.DefaultSection == DefaultSection
			&& SectionsEqualityComparer.Equals(other.CaseSections, CaseSections);
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind => ObjectExpressionKind.Case;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitCase(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
				(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitCase(this, context);


		/// <inheritdoc />
		public override bool Equals(object obj)
			=> Equals(obj as CaseExpression);

		/// <inheritdoc />
		public sealed override bool Equals(ObjectExpression other)
			=> Equals(other as CaseExpression);

		/// <summary>
		/// The sections are compared and hashed by content through one shared comparer, not by list
		/// reference. Two expressions built from separate but equal section lists therefore count
		/// as equal.
		/// </summary>
		private static IEqualityComparer<IReadOnlyCollection<CaseSection>> SectionsEqualityComparer { get; } =
			Common.Comparers.CollectionReadOnly<CaseSection>();
		#endregion
	}

	/// <summary>
	/// Represents a single section of the <see cref="CaseExpression"/> that consists from condition
	/// and expected expression if condition evaluates to true.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class CaseSection :  IEquatable<CaseSection>
	{
		/// <summary>
		/// IsRequired makes deserialization fail when the condition is absent. This mirrors the
		/// constructor's non-null rule.
		/// </summary>
		[DataMember(Name = nameof(Condition), IsRequired = true)]
		private ObjectExpression condition;

		/// <summary>
		/// Required for the same reason as the condition: Clone, Equals and GetHashCode use this
		/// member without a null check.
		/// </summary>
		[DataMember(Name = nameof(Expression), IsRequired = true)]
		private ObjectExpression expression;

		internal CaseSection(ObjectExpression condition, ObjectExpression expression)
		{
			// Both parts must be present because Clone and GetHashCode dereference them directly.
			// The checks run before any field is set, so a rejected call leaves no half-built
			// section.
			if (condition == null) throw new ArgumentNullException(nameof(condition));
			if (expression == null) throw new ArgumentNullException(nameof(expression));

			this.condition = condition;
			this.expression = expression;
		}

		/// <summary>
		/// Gets a condition of the section.
		/// </summary>
		public ObjectExpression Condition => condition;

		/// <summary>
		/// Gets an expression to evaluate if condition expression evaluates to true.
		/// </summary>
		public ObjectExpression Expression => expression;

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public CaseSection Clone()
			=> new CaseSection(Condition.Clone(), Expression.Clone());

		#region Object / Type Implementations

		/// <inheritdoc/>
		public override bool Equals(object obj)
			=> Equals(obj as CaseSection);

		/// <inheritdoc/>
		public override int GetHashCode()
			=> Condition.GetHashCode() ^ Expression.GetHashCode();

		/// <inheritdoc/>
		public bool Equals(CaseSection other)
			=> other != null && other.Condition == Condition && other.Expression == Expression;

		/// <inheritdoc/>
		public static bool operator ==(CaseSection left, CaseSection right)
			=> Equals(left, right);

		/// <inheritdoc/>
		public static bool operator !=(CaseSection left, CaseSection right)
			=> !(left == right);
		#endregion
	}
}
