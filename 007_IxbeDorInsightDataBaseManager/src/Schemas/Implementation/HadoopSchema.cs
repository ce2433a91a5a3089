namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Schema for Hadoop database.
    /// </summary>
    public class HadoopSchema : DefaultDataBaseSchema
    {
    }
}
