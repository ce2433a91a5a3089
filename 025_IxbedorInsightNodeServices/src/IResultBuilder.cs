/*
 * Declares a builder whose only operation produces a result table.
 */
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services {
	internal interface IResultBuilder {
		ResultTable Calculate(System.Threading.CancellationToken cancellationToken = default);
	}
}
