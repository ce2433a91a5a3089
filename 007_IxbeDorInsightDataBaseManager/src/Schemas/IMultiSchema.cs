/*
 * Picks the schema reader that suits a given connection's details.
 */
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager.Schemas;


namespace IxbeDor.Insight.DataBaseManager.Schemas;

public interface IMultiSchema
{
	IDataBaseSchema GetDataBaseSchema(ConnectionInformation information);
}
