/*
 * Declares a two-way value mapping, with an untyped GetBack for callers that do not know the
 * generic types.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations {
	internal interface IValueTransformation {
		object GetBack(object key);
	}

	internal interface IValueTransformation<TInput, TOutput> : IValueTransformation {
		TOutput Get(TInput value);

		TInput GetBack(TOutput key);

		TOutput GetIndex(TOutput key);

		bool TryGetIndex(TInput value, out TOutput index);
	}
}
