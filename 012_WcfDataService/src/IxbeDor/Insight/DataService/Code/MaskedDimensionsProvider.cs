/*
 * Reads and writes which maskable dimensions are enabled. Maskable dimensions are found by
 * scanning every RecordDocument for items with a mask function. Enabled state is a set of
 * dimension names kept in SolutionConfiguration, and a null set counts as empty. The update merges
 * the caller's states into that set and saves the configuration for the given user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataProcessing;
using WcfDataService;

namespace IxbeDor.Insight.DataService.Code
{
	/// <summary>
	/// Transfer object produced by GetAllMaskedDimensions and consumed by
	/// UpdateMaskedDimensionStates.
	/// </summary>
	[DataContract]
    public sealed class MaskedDimension
    {
	    [DataMember]
	    public ObjectReference DimensionReference { get; set; }

	    [DataMember]
		public string MaskFunction { get; set; }

	    [DataMember]
		public bool IsEnabled { get; set; }
    }

    public sealed class MaskedDimensionsProvider
    {
	    public ICollection<MaskedDimension> GetAllMaskedDimensions(IDocumentStorage storage)
	    {
	        if (storage == null)
	        {
	            throw new ArgumentNullException(nameof(storage));
	        }

            var solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            var enabled = new HashSet<string>(solutionConfiguration.Configuration.MaskedDimensions ?? new Collection<string>());
            return storage.GetAllDocuments<RecordDocument>()
                .SelectMany(item => item.Items, (item, dimension) => new { item, dimension})
                .Where(a => a.dimension.HasMaskFunction)
                .GroupBy(a => a.dimension.Id, a => a.dimension)
                .Select(group => new MaskedDimension
                {
                    DimensionReference = new ObjectReference(ObjectId.Record(Guid.Empty), group.Key),
                    MaskFunction = group.First().MaskFunction,
                    IsEnabled = enabled.Contains(group.Key)
                }).ToList();
        }

        public void UpdateMaskedDimensionStates(IDocumentStorage storage, User user, ICollection<MaskedDimension> dimensions)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            var solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            var enabled = new HashSet<string>(solutionConfiguration.Configuration.MaskedDimensions ?? new Collection<string>());
            // Removals run before additions, so a name listed as both disabled and enabled ends up
            // enabled; names not passed in keep their stored state.
            foreach (var item in dimensions.Where(item => !item.IsEnabled))
            {
                enabled.Remove(item.DimensionReference.Name);
            }

            foreach (var item in dimensions.Where(item => item.IsEnabled))
            {
                enabled.Add(item.DimensionReference.Name);
            }

            solutionConfiguration.Configuration.MaskedDimensions = new Collection<string>(enabled.ToList());
            storage.SaveDocument(solutionConfiguration, user);
        }
    }
}
