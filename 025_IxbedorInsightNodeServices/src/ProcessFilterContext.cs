/*
 * Gives process filters typed access to a model's dimensions. ProcessFilterContext exposes an
 * object id, its dimensions and two calls that forward to abstract Core hooks;
 * RowContainerProcessFilterContext implements those hooks for a RowContainer, taking runtime types
 * from dimension metadata and selectors from ObjectAccessor with the container's optimizations.
 * RowContainerProcessFilterCollection holds filters that a row must all pass.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataProcessing;
	using Ixbedor.Insight.Node.Services.Optimizations;

	internal abstract class ProcessFilterContext<TModel> {
		protected abstract Type GetDimensionTypeCore(DimensionMetadata dimension);
		protected abstract Func<TModel, TValue> CreateSelectorCore<TValue>(DimensionMetadata dimension);

		protected ProcessFilterContext(ObjectId objectId, IEnumerable<DimensionMetadata> dimensions) {
			this.ObjectId = objectId;
			this.Dimensions = dimensions.ToReadOnlyList();
		}
		public ObjectId ObjectId { get; }
		public IReadOnlyCollection<DimensionMetadata> Dimensions { get; }
		public Type GetDimensionType(DimensionMetadata dimension) {
			return this.GetDimensionTypeCore(dimension);
		}
		public Func<TModel, TValue> CreateSelector<TValue>(DimensionMetadata dimension) {
			return this.CreateSelectorCore<TValue>(dimension);
		}
	}

	internal sealed class RowContainerProcessFilterCollection<TModel> : ReadOnlyCollection<RowContainerProcessFilter<TModel>> {
		public RowContainerProcessFilterCollection(IList<RowContainerProcessFilter<TModel>> list)
			: base(list) {
			// IsEmpty is computed once; since ReadOnlyCollection wraps the list, items added to it
			// later don't change this flag.
			this.IsEmpty = !list.Any();
		}
		public Boolean IsEmpty { get; }
		/// <summary>
		/// Logical AND that stops at the first failing filter; with no filters every row passes.
		/// </summary>
		public Boolean SatisfyAll(TModel row) {
			for (Int32 i = 0; i < this.Items.Count; i++) {
				if (!this.Items[i].IsSatisfy(row)) {
					return false;
				}
			}

			return true;
		}
	}
	internal sealed class RowContainerProcessFilterContext<TModel> : ProcessFilterContext<TModel> {
		private RowContainerProcessFilterContext(ObjectId objectId, FieldModelMetadataCollection fieldMetadatas, OptimizationContext optimizations)
			: base(objectId, fieldMetadatas.Select(item => item.Metadata)) {
			this.Optimizations = optimizations;
			this.FieldMetadatas = fieldMetadatas;
		}
		private OptimizationContext Optimizations { get; }
		private FieldModelMetadataCollection FieldMetadatas { get; }

		public static ProcessFilterContext<TModel> Create(RowContainer<TModel> rowContainer) {
			if (rowContainer == null) {
				throw new ArgumentNullException(nameof(rowContainer));
			}

			return new RowContainerProcessFilterContext<TModel>(rowContainer.Metadata.ObjectId, rowContainer.Metadata.Dimensions, rowContainer.Optimizations);
		}
		protected override Type GetDimensionTypeCore(DimensionMetadata dimension) {
			if (dimension == null) {
				throw new ArgumentNullException(nameof(dimension));
			}

			// The type comes from the dimension's declared type, not from TModel.
			return dimension.Type.GetRuntimeType();
		}
		protected override Func<TModel, TValue> CreateSelectorCore<TValue>(DimensionMetadata dimension) {
			if (dimension == null) {
				throw new ArgumentNullException(nameof(dimension));
			}

			// The field is found by dimension.Key in this container's fields, so the dimension
			// must come from the same container's metadata.
			return ObjectAccessor<TModel>.GetSelector<TValue>(this.FieldMetadatas[dimension.Key], this.Optimizations);
		}
	}
}
