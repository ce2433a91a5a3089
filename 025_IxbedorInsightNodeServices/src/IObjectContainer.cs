/*
 * Declares the operations shared by object containers: exposing plan and metadata, loading,
 * applying updates and row edits, and finding the last date under user filters. Every operation
 * takes an optional cancellation token.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
namespace Ixbedor.Insight.Node.Services {
	internal interface IObjectContainer {
		ObjectPlan Plan { get; }
		ModelMetadata Metadata { get; }

		void Load(System.Threading.CancellationToken cancellationToken = default);
		void Update(ObjectUpdate update, System.Threading.CancellationToken cancellationToken = default);
		void EditRows(EditRows edit, System.Threading.CancellationToken cancellationToken = default);
		DateTime? GetLastDate(ModelContainers containers, UserFilterValues filters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
	}
}
