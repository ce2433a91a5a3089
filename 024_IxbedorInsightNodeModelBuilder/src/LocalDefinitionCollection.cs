using Microsoft.Cci;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	#region LocalDefinitionCollection

	/// <summary>
	/// Represents a strongly thyped list of <see cref="ILocalDefinition"/> that can be accessed by index.Provide methods to 
	/// expend adding members feature.
	/// </summary>
	internal sealed class LocalDefinitionCollection : CciList<ILocalDefinition>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalDefinitionCollection"/> class. 
		/// </summary>
		public LocalDefinitionCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalDefinitionCollection"/> class that contains 
		/// the elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public LocalDefinitionCollection(IEnumerable<ILocalDefinition> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates <see cref="Microsoft.Cci.MutableCodeModel.LocalDefinition"/> and add the created local definition to the end of
		/// the list.
		/// </summary>
		/// <param name="type">
		/// Specifies type of the local definition.
		/// </param>
		/// <param name="method">
		/// Determines the method that the <see cref="ILocalDefinition"/> belongs to.
		/// </param>
		/// <returns>
		/// The created <see cref="Microsoft.Cci.MutableCodeModel.LocalDefinition"/>.
		/// </returns>
		public Microsoft.Cci.MutableCodeModel.LocalDefinition Add(ITypeReference type, IMethodDefinition method = null)
		{
			// The method defaults to null, so the local is not tied to a method unless the caller
			// supplies one.
			Microsoft.Cci.MutableCodeModel.LocalDefinition localDefinition = new Microsoft.Cci.MutableCodeModel.LocalDefinition
			{
				Type = type,
				MethodDefinition = method
			};
			Add(localDefinition);
			return localDefinition;
		}

		#endregion
	}

	#endregion
}
