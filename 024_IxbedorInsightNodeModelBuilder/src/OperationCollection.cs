using Microsoft.Cci;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	#region OperationCollection

	/// <summary>
	/// Represents a strongly thyped list of <see cref="IOperation"/> that can be accessed by index.Provide methods to 
	/// expend adding members feature.
	/// </summary>
	internal sealed class OperationCollection : CciList<IOperation>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="OperationCollection"/> class. 
		/// </summary>
		public OperationCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="OperationCollection"/> class that contains 
		/// the elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public OperationCollection(IEnumerable<IOperation> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates <see cref="Microsoft.Cci.MutableCodeModel.Operation"/> and add the created operation to the end of
		/// the list.
		/// </summary>
		/// <param name="code">
		/// Specifies the operations on the execution stack.
		/// </param>
		/// <param name="value">
		/// Specifies the operand of the operation.
		/// </param>
		/// <param name="offset">
		/// Offset in bytes into the method body IL of where this operation occurs. 
		/// </param>
		/// <param name="location">
		/// Provides a location on the code.
		/// </param>
		/// <returns>
		/// The created <see cref="Microsoft.Cci.MutableCodeModel.Operation"/>.
		/// </returns>
		public Microsoft.Cci.MutableCodeModel.Operation Add(OperationCode code, Object value = null, UInt32 offset = 0U, ILocation location = null)
		{
			// Offset defaults to 0 and location to null, so callers that care about IL offsets
			// must pass them. The operation is returned so the caller can keep a reference to it.
			Microsoft.Cci.MutableCodeModel.Operation operation = new Microsoft.Cci.MutableCodeModel.Operation
			{
				OperationCode = code,
				Value = value,
				Offset = offset,
				Location = location
			};
			// This resolves to List's Add of a single IOperation, not back to this overload.
			Add(operation);
			return operation;
		}

		#endregion
	}

	#endregion
}
