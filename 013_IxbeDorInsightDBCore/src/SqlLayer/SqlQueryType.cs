/*
 * Lists the kinds of SQL statement a query can represent, including Union.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer;

public enum SqlQueryType { Create, Select, Drop, Update, Insert, Rename, Delete, Alter, Union }
