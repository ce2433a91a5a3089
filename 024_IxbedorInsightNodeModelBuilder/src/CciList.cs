using System;
using System.Collections.Generic;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	#region CciList<T>

	/// <summary>
	/// Represents a strongly thyped list of objects that can be accessed by index.Provide methods to 
	/// expend adding object feature.
	/// </summary>
	/// <typeparam name="T">
	/// The type of elements in the list.
	/// </typeparam>
	internal abstract class CciList<T> : List<T>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CciList{T}"/> class. 
		/// </summary>
		protected CciList()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="CciList{T}"/> class that contains the 
		/// elements copied from the specified collection. 
		/// </summary>
		/// <param name="collection">Source of elements.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		protected CciList(IEnumerable<T> collection)
			: base(collection)
		{ }

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds an elements of the specifed collection to the end of list.
		/// </summary>
		/// <param name="collection">
		/// Source of elements.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="collection"/> is a null reference.
		/// </exception>
		public void Add(IEnumerable<T> collection)
		{
			// This gives an Add overload that takes a sequence, alongside List's Add of a single
			// item. AddRange throws ArgumentNullException for a null sequence.
			base.AddRange(collection);
		}

		#endregion
	}

	#endregion
}
