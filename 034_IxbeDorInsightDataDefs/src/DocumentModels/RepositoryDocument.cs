/*
 * Serializable base for repository-stored documents; adds nothing to DocumentBase.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable, DataContract]
    public class RepositoryDocument : DocumentBase
    {
    }
}
