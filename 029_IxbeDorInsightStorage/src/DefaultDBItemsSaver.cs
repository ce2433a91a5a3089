/*
 * Concrete saver that takes its insert query from the caller and offers a params AddRow, which
 * buffers one row for the next batched flush.
 */
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.Storage
{
	public class DefaultDBItemsSaver : BaseDBItemsSaver
	{
		public DefaultDBItemsSaver(ConnectionInformation aConnectionInformation, DBItemsSaver aManager, FastInsert insert, IDbConnection connection) : base(aConnectionInformation, connection, aManager)
		{
			_insertQuery = insert;
		}

		public void AddRow(params object[] aRowObject)
		{
			AddRowValue(aRowObject);
		}
	}
}
