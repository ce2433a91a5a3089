using Microsoft.Cci;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	#region ParameterDefinitionCollection

	/// <summary>
	/// Represents a strongly thyped list of <see cref="IParameterDefinition"/> that can be accessed by index.Provide methods to 
	/// expend adding members feature.
	/// </summary>
	internal sealed class ParameterDefinitionCollection : CciList<IParameterDefinition>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterDefinitionCollection"/> class. 
		/// </summary>
		public ParameterDefinitionCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterDefinitionCollection"/> class that contains 
		/// the elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public ParameterDefinitionCollection(IEnumerable<IParameterDefinition> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates <see cref="Microsoft.Cci.MutableCodeModel.ParameterDefinition"/> and add the created parameter definition to the end of
		/// the list.
		/// </summary>
		/// <param name="type">
		/// Specifies type of parameter.
		/// </param>
		/// <param name="name">
		/// Specifies name of parameter.
		/// </param>
		/// <returns>
		/// The created <see cref="Microsoft.Cci.MutableCodeModel.ParameterDefinition"/>.
		/// </returns>
		public Microsoft.Cci.MutableCodeModel.ParameterDefinition Add(ITypeReference type, IName name = null)
		{
			// Index is taken from Count before the add, which makes it zero-based in insertion
			// order; the third parameter added gets 2. Removing or inserting items elsewhere
			// leaves the stored indexes out of step. The cast wraps above 65535.
			Microsoft.Cci.MutableCodeModel.ParameterDefinition parameter = new Microsoft.Cci.MutableCodeModel.ParameterDefinition
			{
				Type = type,
				Name = name,
				Index = (UInt16)Count
			};
			Add(parameter);
			return parameter;
		}

		#endregion
	}

	#endregion
}
