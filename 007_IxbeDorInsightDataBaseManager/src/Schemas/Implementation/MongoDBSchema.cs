namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Schema for MongoDB database.
    /// </summary>
    public class MongoDBSchema : DefaultDataBaseSchema
    {
    }
}
