/*
 * A contract for reading process values from caller-defined instance and step models, so process
 * code needs no fixed model type. The instance and step halves mirror each other, and the overload
 * is picked by argument type. Both type parameters are contravariant, so a selector for a base
 * model type also serves derived ones.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public interface IProcessDimensionSelectors<in TInstanceModel, in TStepModel>
	{
		Guid GetInstanceId(TInstanceModel instance);
		int GetOrdinal(TInstanceModel instance);
		bool GetIsReopened(TInstanceModel instance);
		IReadOnlyList<int> GetInstancePath(TInstanceModel instance);
		bool GetIsViolator(TInstanceModel instance);
		bool GetIsFinished(TInstanceModel instance);
		DateTime GetCreated(TInstanceModel instance);
		DateTime GetChanged(TInstanceModel instance);
		int GetCurrentStep(TInstanceModel instance);
		/// <summary>
		/// The Try methods follow the TryGet pattern: they look up by string key, return a bool and
		/// put the value in an out parameter.
		/// </summary>
		bool TryGetProperty(TInstanceModel instance, string key, out object value);
		bool TryGetAttribute(TInstanceModel instance, string key, out object value);
		bool TryGetTranslation(TInstanceModel instance, string key, out object value);

		Guid GetInstanceId(TStepModel step);
		string GetStepName(TStepModel step);
		string GetKey(TStepModel step);
		/// <summary>
		/// The previous step and previous time are nullable, so a step model can report having
		/// none.
		/// </summary>
		int? GetPreviousStep(TStepModel step);
		int GetOrdinal(TStepModel step);
		DateTime? GetPreviousTime(TStepModel step);
		bool GetIsViolator(TStepModel step);
		bool GetIsFinished(TStepModel step);
		DateTime GetCreated(TStepModel step);
		DateTime GetChanged(TStepModel step);
		int GetCurrentStep(TStepModel step);
		bool TryGetProperty(TStepModel step, string key, out object value);
		bool TryGetAttribute(TStepModel step, string key, out object value);
		bool TryGetTranslation(TStepModel step, string key, out object value);
	}
}
