/*
 * Holds one row of the data load table registry: the table name, the batch it was made for and
 * when it was made. It is marked for data contract serialization, and its values are set only by
 * the constructor.
 */
using System;
using System.Runtime.Serialization;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DashboardServer.Common
{
  [DataContract]
  public sealed class DataLoadTable
  {
    public DataLoadTable(string tableName, Guid batchId, DateTime creationTime)
    {
      // A null name is rejected. The Guid and DateTime are structs, so they cannot be null.
      TableName = tableName ?? throw new ArgumentNullException("tableName");
      BatchId = batchId;
      CreationTime = creationTime;
    }

    #region Properties
    [DataMember]
    public string TableName { get; private set; }

    [DataMember]
    public Guid BatchId { get; private set; }

    [DataMember]
    public DateTime CreationTime { get; private set; }
    #endregion Properties
  }
}
