using Microsoft.Cci;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	#region MetadataExpressionCollection

	/// <summary>
	/// Represents a strongly thyped list of <see cref="IMetadataExpression"/> that can be accessed by index.Provide methods to 
	/// expend adding metadata expression feature.
	/// </summary>
	internal sealed class MetadataExpressionCollection : CciList<IMetadataExpression>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataExpressionCollection"/> class. 
		/// </summary>
		public MetadataExpressionCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataExpressionCollection"/> class that contains 
		/// the elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public MetadataExpressionCollection(IEnumerable<IMetadataExpression> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates <see cref="MetadataConstant"/> and add the created constant to the end of the list.
		/// </summary>
		/// <param name="type">
		/// Specifies the type that the created constant based on.
		/// </param>
		/// <param name="value">
		/// Specifies value that created constant has.
		/// </param>
		/// <returns>
		/// The created constant.
		/// </returns>
		public MetadataConstant Add(ITypeReference type, Object value)
		{
			// The constant is appended and also returned, so the caller can adjust it afterwards.
			MetadataConstant constant = new MetadataConstant
			{
				Type = type,
				Value = value
			};
			Add(constant);
			return constant;
		}

		#endregion
	}

	#endregion

	#region MetadataNamedArgumentCollection

	/// <summary>
	/// Represents a strongly thyped list of <see cref="IMetadataNamedArgument"/> that can be accessed by index.Provide methods to 
	/// expend adding metadata named argument feature.
	/// </summary>
	internal sealed class MetadataNamedArgumentCollection : CciList<IMetadataNamedArgument>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataNamedArgumentCollection"/> class. 
		/// </summary>
		public MetadataNamedArgumentCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataNamedArgumentCollection"/> class that contains 
		/// the elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public MetadataNamedArgumentCollection(IEnumerable<IMetadataNamedArgument> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates <see cref="MetadataNamedArgument"/> and add the created named argument to the end of the list.
		/// </summary>
		/// <param name="type">
		/// Specifies the type that the created named argument based on.
		/// </param>
		/// <param name="name">
		/// Specifiers the name of the created named argument.
		/// </param>
		/// <param name="value">
		/// Specifies value that created named argument has.
		/// </param>
		/// <param name="field">
		/// true if the created named argument refers to a field.</br>
		/// Otherwise, false.
		/// </param>
		/// <returns>
		/// The created named argument.
		/// </returns>
		public MetadataNamedArgument Add(ITypeReference type, IName name, Object value, Boolean field = false)
		{
			// The same type is used for both the argument and its constant value, so value must
			// fit that type. field chooses between a field target and a property target.
			MetadataNamedArgument namedArgument = new MetadataNamedArgument
			{
				ArgumentName = name,
				ArgumentValue = new MetadataConstant
				{
					Type = type,
					Value = value
				},
				IsField = field,
				Type = type
			};
			Add(namedArgument);
			return namedArgument;
		}

		#endregion
	}

	#endregion
}
