using System;
using System.Diagnostics;


namespace IxbeDor.Insight.DBCore.SQLLayer
{

	[DebuggerDisplay("JoinType={JoinType}")]
	public sealed class Join : ISQLCodeContainer, ISqlLayerVisitable
	{
		///<summary>
		/// ANSI SQL docs are vague about cross join, but this seems to work in all databases
		///</summary>
		///<remarks>
		/// Additionally, counter to docs, Oracle requires having a condition on a cross join without using where clauses
		///</remarks>
		public const EJoinType CrossJoinType = EJoinType.LeftOuter;

		#region ISqlLayerVisitable

		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.VisitJoinValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			return visitor.VisitJoinValue(this, context);
		}

		#endregion

		#region Constructor

		// MySQL have STRAIGHT JOIN.  This is a way to force the query optimiser to process the query in the order of joins.
		public Join(EJoinType type, ISQLCodeContainer source, ISQLExpression condition, bool isMySqlStraight = false)
		{
			// Source is required, but a null condition is allowed and renders as a comma join.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			this.JoinType = type;
			this.Source = source;
			this.Condition = condition;
			this.IsMySqlStraight = isMySqlStraight;
		}

		public Join(EJoinType type, SQLTable source, ISQLExpression condition)
			: this(type, source, condition, false)
		{
		}

		public Join(EJoinType type, Select source, ISQLExpression condition)
			: this(type, source, condition, false)
		{
		}

		#endregion

		#region GetSQL()

		public string GetSQL(QueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			var sqlTextBuilder = new SqlTextBuilder(environment);

			// Use a comma if we don't have an ON clause
			if ((this.Condition == null) || this.Condition is SQLMathExpression && SQLHelper.IsEmpty((SQLMathExpression)this.Condition))
			{

				// Check to see if we're forcing a JOIN order on MySql 5
				if (this.IsMySqlStraight && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
				{
					// Only here, on MySql5 with the flag set, is a join keyword written without an
					// ON clause.
					var joinString = GetJoinString(environment);
					sqlTextBuilder.Text(joinString).Space().SqlWithAlias(this.Source);
				}
				else
				{
					sqlTextBuilder.Text(", ").SqlWithAlias(this.Source);

				}
			}
			else
			{
				var joinString = GetJoinString(environment);
				sqlTextBuilder.Text(joinString)
					.Space()
					.SqlWithAlias(this.Source)
					.Space()
					.Text("ON")
					.Space()
					.Sql(this.Condition);
			}

			return sqlTextBuilder.ToString();
		}

		private string GetJoinString(QueryEnvironment environment)
		{
			switch (this.JoinType)
			{
				case EJoinType.Inner:
					// Check to see if we're forcing a JOIN order on MySql 5
					if (this.IsMySqlStraight && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
					{
						// Only Inner joins honour IsMySqlStraight; the other types render the same
						// on every database.
						return "STRAIGHT_JOIN";
					}
					return "INNER JOIN";

				case EJoinType.Left:
					return "LEFT JOIN";

				case EJoinType.Right:
				case EJoinType.RightJoin:
					return "RIGHT JOIN";

				case EJoinType.LeftOuter:
					return "LEFT OUTER JOIN";

				case EJoinType.RightOuter:
					return "RIGHT OUTER JOIN";

				case EJoinType.FullJoin:
					// This check runs at render time, so a FullJoin can be built freely and fails
					// only when GetSQL runs against MySql5.
					if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
					{
						throw new InvalidQueryException("Full join is not supported for MySql");
					}

					return "FULL JOIN";

				default:
					throw new InvalidQueryException("Join type is not supported");
			}
		}

		public EJoinType JoinType
		{
			private set;
			get;
		}

		public ISQLCodeContainer Source
		{
			private set;
			get;
		}

		public ISQLExpression Condition
		{
			private set;
			get;
		}

		/// <summary>
		/// The setter is public, so changing it after construction changes what GetSQL renders.
		/// </summary>
		public bool IsMySqlStraight { get; set; }

		string ISQLCodeContainer.AliasNamePrefix
		{
			[DebuggerStepThrough]
			get { return String.Empty; }
			// Any value set here is discarded; the prefix always reads as empty.
			set
			{
				// IGNORE SETTING AND ALWAYS USE EMPTY ALIAS PREFIX
			}
		}

		#endregion

		#region helpers

		private static ISQLExpression EquiJoin(ISQLExpression left
			, ISQLExpression right
			, bool nullable = false
			)
		{
			// WHERE ([PERSON].[DBID]=[DETAILS].[DBID] OR ([PERSON].[DBID] IS NULL AND [DETAILS].[DBID] IS NULL ))
			if (!nullable)
			{
				return new SQLMathExpression(
					left,
					SQLOperator.Equal,
					right);
			}
			else
			{
				// Plain equality never matches NULL to NULL; this adds that case, so two NULL keys
				// join only when nullable is true.
				return new SQLMathExpression(left, SQLOperator.Equal, right, SQLOperator.Or,
											  left, SQLOperator.IsNull, SQLOperator.And,
											  right, SQLOperator.IsNull);
			}
		}
		public static Join Inner(ISQLCodeContainer source, ISQLExpression condition)
		{
			return new Join(EJoinType.Inner, source, condition);
		}
		public static Join Inner(ISQLCodeContainer source, ISQLExpression left, ISQLExpression right, bool nullable = false)
		{
			return Inner(source, EquiJoin(left, right, nullable));
		}

		public static Join Left(ISQLCodeContainer source, ISQLExpression condition)
		{
			// This shortcut uses LeftOuter, not Left; both render as left joins.
			return new Join(EJoinType.LeftOuter, source, condition);
		}
		public static Join Left(ISQLCodeContainer source, ISQLExpression left, ISQLExpression right, bool nullable = false)
		{
			return Left(source, EquiJoin(left, right, nullable));
		}

		public static Join Right(ISQLCodeContainer source, ISQLExpression condition)
		{
			return new Join(EJoinType.RightOuter, source, condition);
		}
		public static Join Right(ISQLCodeContainer source, ISQLExpression left, ISQLExpression right, bool nullable = false)
		{
			return new Join(EJoinType.RightOuter, source, EquiJoin(left, right, nullable));
		}

		public static Join Cross(ISQLCodeContainer source)
		{
			// The null condition sends GetSQL down the comma path, where the join type is read
			// only on the MySql5 straight branch.
			return new Join(CrossJoinType, source, null);
		}

		#endregion
	}
}
