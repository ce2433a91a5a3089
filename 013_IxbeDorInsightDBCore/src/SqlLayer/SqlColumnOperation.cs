namespace IxbeDor.Insight.DBCore.SqlLayer;

/// <summary>
/// Plain enum: values follow declaration order, from Add as 0.
/// </summary>
public enum SqlColumnOperation { Add, Alter, Drop, DropConstraint };
