using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	#region Public Classes

	/// <summary>
	/// Represents expression of custom calendar metadata object.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class CustomCalendarExpression : StoredDocumentExpression, IEquatable<CustomCalendarExpression>
	{
		#region Construction

		/// <summary>
		/// Only an identifier and a name are kept, and the third base argument is always null for
		/// calendars.
		/// </summary>
		internal CustomCalendarExpression(Guid id, string name)
			: base(id, name, null)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the <see cref="ObjectId"/> of the custom calendar.
		/// </summary>
		public ObjectId ObjectId { get { return ObjectId.CustomCalendar(Id, Name); } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a copy of current object.
		/// </summary>
		/// <returns>A copy of current object.</returns>
		public CustomCalendarExpression Clone()
		{
			// The copy carries only Id and Name, which is all this type passes to its base.
			return new CustomCalendarExpression(Id, Name);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Overrides <see cref="ParentExpression.Kind"/>.
		/// </summary>
		public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.CustomCalendar; } }

		#endregion

		#region Implementation

		/// <summary>
		/// Overrides <see cref="ObjectExpression.CloneCore"/>.
		/// </summary>
		protected override ObjectExpression CloneCore()
		{
			return Clone();
		}

		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
		{
			// A null visitor is ignored.
			if (visitor != null)
				visitor.DoVisitCustomCalendar(this);
		}

		internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
		{
			// A null visitor yields the default of TContext instead of throwing.
			return visitor != null ? visitor.DoVisitCustomCalendar(this, context) : default;
		}

		/// <summary>
		/// Determines whether the specified <see cref="CustomCalendarExpression"/> is equal to the current one.
		/// </summary>
		public bool Equals(CustomCalendarExpression other)
		{
			// The cast picks the base StoredDocumentExpression comparison, so equality is whatever
			// that base defines.
			return base.Equals((StoredDocumentExpression)other);
		}

		#endregion
	}

	#endregion
}
