/*
 * Loads and saves R model data as byte arrays per project and model id; saving records the date
 * range, generation time and user, and the generation date reads back as nullable.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.R
{
	internal interface IRModelDataSerializer
	{
		byte[] LoadModel(Project project, ObjectId modelId, LogWriter log = null);
		void SaveModel(Project project, ObjectId modelId, byte[] modelData, DateTimeRange dateTimeRange, DateTime generationTime, string userName, LogWriter log = null);
		DateTime? GetModelGenerationDate(Project project, ObjectId modelId, LogWriter log = null);
	}
}
