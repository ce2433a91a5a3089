/*
 * Builds DROP TABLE text for a table and collects column definitions and row values for a bulk
 * insert. DropTable adjusts the table name and statement wording for temporary tables depending on
 * the database type, then lets DBManager produce the actual text. FastInsert ties every added
 * column to its own table and normalizes each incoming row so empty values become DBNull.Value.
 */
namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Query
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
	using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
	using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
	using IxbeDor.Insight.DBCore;
	using IxbeDor.Insight.DBCore.SQLLayer;
	using SQLConstant = IxbeDor.Insight.DBCore.SQLLayer.Expressions.SQLConstant;

	public class DropTable : SQLBaseQuery
	{
		public SQLTable Table;

		public DropTable( SQLTable table )
		{
			Table = table;
		}

		public DropTable( string table )
		{
			Table = GetTable( table );
		}

		/// <summary>
		/// Sets the environment's QueryType as a side effect and throws InvalidQueryException when
		/// Table is null.
		/// </summary>
		public string GetSQL( QueryEnvironment environment )
		{
			Verify();
			environment.QueryType = EQueryType.Drop;

			var tableName = Table.Name;
			// On SQL Server a temporary table's name gets a prefix, local or global depending on
			// IsLocalTemporaryTable.
			if ( environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server && Table.IsTemporary )
			{
				var tempTableTag = Table.IsLocalTemporaryTable ? DBConstants.MsSqlLocalTempTablePrefix : DBConstants.MsSqlGlobalTempTablePrefix;
				tableName = tempTableTag + tableName;
			}

			var result = DBManager.GetDropTableQuery( tableName, environment.ConnectionInfo );

			// For MySQL the TEMPORARY keyword is inserted; Replace is case-sensitive, so this only
			// works if the generated text contains lowercase "drop table".
			if ( Table.IsLocalTemporaryTable && ( environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql4 || environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5 ) )
			{
				result = result.Replace( "drop table", "drop temporary table" );
			}

			return result;
		}

		/// <summary>
		/// A DROP statement takes no parameters, so the list is always new and empty.
		/// </summary>
		public List<SQLParameter> GetParameters()
		{
			return new List<SQLParameter>();
		}

		private void Verify()
		{
			if ( Table == null )
			{
				throw new InvalidQueryException( "Table is not specified in SQL query (DROP TABLE)" );
			}
		}
	}

	public class FastInsert
	{
		public readonly List<SQLColumn> Columns = new List<SQLColumn>();
		public List<object[]> Rows = new List<object[]>();
		readonly SQLTable _table;

		public FastInsert( string table, bool isLocalTemporary = false )
		{
			_table = new SQLTable( table, null );
			_table.IsLocalTemporaryTable = isLocalTemporary;
		}

		public int RowsCount => Rows.Count;
		public SQLTable Table => _table;

		public SQLColumn AddColumn( string columnName, DbType type, int? length = null )
		{
			var column = new SQLColumn( Table, columnName, type );
			if ( length != null )
				column.Length = length.Value;
			Columns.Add( column );
			return column;
		}

		public void ClearAllValues()
		{
			Rows.Clear();
		}

		public void AddRow( object[] row )
		{
			CheckNullValues( row );
			Rows.Add( row );
		}

		public void SetRange( List<object[]> rows )
		{
			rows.ForEach( CheckNullValues );
			// The given list itself becomes Rows after its values are normalized in place.
			Rows = rows;
		}

		/// <summary>
		/// Всегда делается Params.Add(SQLConstant.NULL), вместо SQLConstant.NULL, можно null.
		/// Поэтому тут заменяем для удобства.
		/// </summary>
		static void CheckNullValues( IList arrayOfValues )
		{
			// Edits the row in place; for example, {1, null, Type.Missing} becomes {1,
			// DBNull.Value, DBNull.Value}.
			for ( int i = 0; i < arrayOfValues.Count; i++ )
			{
				var value = arrayOfValues[ i ];
				if ( value == null || value == (object)SQLConstant.NULL || value == Type.Missing )
					arrayOfValues[ i ] = DBNull.Value;
			}
		}
	}
}
