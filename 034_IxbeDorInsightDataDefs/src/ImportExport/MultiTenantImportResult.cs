/*
 * Results of a multi-tenant import. A shared Id sits on the base, and the list of items on each
 * derived type. The KnownType attributes let the project and admin forms travel through a member
 * typed as the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [KnownType(typeof(MultiTenantProjectImportResult))]
    [KnownType(typeof(MultiTenantAdminImportResult))]
    [DataContract]
    [JsonIncludeType]
    public class MultiTenantImportResult
    {
        [DataMember]
        public Guid Id { get; set; }
    }

    [DataContract]
    public sealed class MultiTenantProjectImportResult : MultiTenantImportResult
    {
        public MultiTenantProjectImportResult()
        {
        }

        /// <summary>
        /// Null is rejected and the results are copied into a new list. Id is not set here, so it
        /// keeps its default value.
        /// </summary>
        public MultiTenantProjectImportResult(IEnumerable<ProjectImportResult> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            Items = results.ToList();
        }

        [DataMember]
        public List<ProjectImportResult> Items { get; set; }
    }

    [DataContract]
    public sealed class MultiTenantAdminImportResult : MultiTenantImportResult
    {
        public MultiTenantAdminImportResult()
        {
        }

        /// <summary>
        /// Unlike the project form, this constructor gives the result a fresh Id.
        /// </summary>
        public MultiTenantAdminImportResult(IEnumerable<AdminImportResult> results)
        {
            Id = Guid.NewGuid();
            Items = results.ToList();
        }

        [DataMember]
        public List<AdminImportResult> Items { get; set; }
    }
}
