/*
 * Kinds of database as a data contract, where each member is exchanged by its name.
 */
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataBaseManager;

[DataContract]
public enum EDataBaseType
{
	[EnumMember]
	Repository,
	[EnumMember]
	Deploy,
	[EnumMember]
	Unknown
}
