namespace IxbeDor.Insight.DBCore
{
  using IxbeDor.Insight.DBCore.DBMetadata;
  using System;

  /// <summary>Instances of this class represents all common information of database table.</summary>
  [Serializable]
  public class DBTable : DBItemsList
  {
    /// <summary>Constructor; the table's id is its name.</summary>
    public DBTable(string name) : this(name, name)
    {
    }

    /// <summary>Constructor.</summary>
    public DBTable(string name, string id) : base(name, id)
    {
    }
  }
}
