using System;
using System.Linq.Expressions;
using System.Reflection;

using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	/// <summary>Вспомогательный класс для формирования доступа к элементам коллекции ItemCollection{T} по индексу посредством выражений- деревьев.</summary>
	public static class ItemCollectionAccessor
	{
		/// <summary>Тип коллекции ItemCollection{T}.</summary>
		private static readonly Type RowType = typeof(ItemCollection<object>);
		/// <summary>Выражение идентифицирующее параметр, в котором передается коллекция.</summary>
		public static readonly ParameterExpression Parameter = Expression.Parameter(RowType, "row");
		/// <summary>Вспомогательная информация, используемая для получения элементов коллекции по индексу.</summary>
		private static readonly PropertyInfo IndexProperty = RowType.GetProperty(ItemPropertyName);

		/// <summary>Имя свойства/индексатора для доступа к элементам коллекции ItemCollection{T}.</summary>
		private const string ItemPropertyName = "Item";
		/// <summary>Возвращает выражение для чтения элемента коллекции по указанному индексу.</summary>
		/// <param name="index">Индекс элемента.</param>
		/// <param name="castType">Тип данных для преобразования полученного значения.</param>
		/// <returns>Дерево выражений, возвращающее элемент коллекции по указанному индексу.</returns>
		public static Expression Value(int index, Type castType = null)
		{
			// Builds a call to the indexer of ItemCollection<object> bound to the shared
			// Parameter, so every lambda compiled from these trees must take that same parameter
			// object. The index is a constant, so the position is fixed per tree; a bad index only
			// fails when the compiled delegate runs.
			Expression result = Expression.MakeIndex(Parameter, IndexProperty, new[] { Expression.Constant(index, typeof(int)) });

			// Without castType the tree yields object; passing a value type here unboxes, and a
			// mismatch throws InvalidCastException at run time.
			if (castType != null)
				result = Expression.Convert(result, castType);

			return result;
		}
	}
}
