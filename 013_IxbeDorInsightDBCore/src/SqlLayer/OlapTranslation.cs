using System;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents a multilanguage translation. Applied only to SAP HANA and MS SQL Server databases.
	/// </summary>
	public sealed class OlapTranslation
	{
		private static int Id;

		/// <summary>
		/// Initializes new instance of <see cref="OlapTranslation" /> class.
		/// </summary>
		/// <param name="expression">Expression, e.g. N'Iron + N', + DATENAME(month, [DateOfBirth]) + N', + DATENAME(year, [DateOfBirth])'.</param>
		public OlapTranslation(ISqlExpression expression)
		{
			if (expression == null)
			{
				throw new ArgumentException("expression");
			}

			// Id is a static counter that is never reset and is not incremented atomically, so
			// names are unique only within one process and only without concurrent construction.
			// For example, the first two instances get Translation_0 and Translation_1.
			MemberName = string.Format("[Measures].[Translation_{0}]", Id++);
			Expression = expression;
		}

		/// <summary>
		/// Gets an unique MDX-measure name.
		/// </summary>
		public string MemberName
		{
			get;
		}

		/// <summary>
		/// Gets the SQL-expression associated with the measure.
		/// </summary>
		public ISqlExpression Expression
		{
			get;
		}
	}
}
