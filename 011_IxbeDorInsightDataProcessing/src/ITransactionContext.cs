/*
 * A connection context extended with an IDbTransaction.
 */
using System.Data;

namespace IxbeDor.Insight.DataProcessing
{
	public interface ITransactionContext : IConnectionContext
	{
		IDbTransaction DbTransaction { get; }
	}
}
