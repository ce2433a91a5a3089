using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;
using Microsoft.Cci.MutableCodeModel;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	using Assembly = Microsoft.Cci.MutableCodeModel.Assembly;

	#region PlanContext

	/// <summary>
	/// Provides the context that applies to mapping of a single object plan.
	/// </summary>
	internal sealed class PlanContext
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="PlanContext"/> class.
		/// </summary>
		/// <param name="builderContext">
		/// Provides information about builder the last operation.
		/// </param>
		/// <param name="objectPlan">
		/// Provides information about object plan being created.
		/// </param>
		/// <param name="containingType">
		/// Provides type definition that describes a class of type object model.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="builderContext"/> is a null reference.
		/// -or-
		/// <paramref name="objectPlan"/> is a null reference.
		/// -or-
		/// <paramref name="containingType"/> is a null reference.
		/// </exception>
		public PlanContext(BuilderContext builderContext, ObjectPlanDescriptor objectPlan, NamedTypeDefinition containingType)
		{
			// All three inputs are required, so each is checked before any state is set.
			if (builderContext == null)
				throw new ArgumentNullException(nameof(builderContext));
			if (objectPlan == null)
				throw new ArgumentNullException(nameof(objectPlan));
			if (containingType == null)
				throw new ArgumentNullException(nameof(containingType));

			BuilderContext = builderContext;
			ObjectPlan = objectPlan;
			ContainingType = containingType;

			// These caches are per plan context, so definitions are shared only within one object
			// plan and never across plans.
			Fields = new Dictionary<ObjectPlanFieldDescriptor, FieldDefinition>();
			Properties = new Dictionary<ObjectPlanPropertyDescriptor, PropertyDefinition>();

			// The bit helper is built for this plan's containing type, which is why it needs
			// containingType and builderContext to be assigned first.
			BitHelper = new BitOptimizationBuilder(builderContext, containingType);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Provides information about helper class that contains static methods for decoding/coding values.
		/// </summary>
		public BitOptimizationBuilder BitHelper
		{
			get;
			private set;
		}

		/// <summary>
		/// Provides information about builder the last operation.
		/// </summary>
		public BuilderContext BuilderContext
		{
			get;
			private set;
		}

		/// <summary>
		/// Provides information about object plan being created.
		/// </summary>
		public ObjectPlanDescriptor ObjectPlan
		{
			get;
			private set;
		}

		/// <summary>
		/// Provides type definition that describes a class of type object model.
		/// </summary>
		public NamedTypeDefinition ContainingType
		{
			get;
			private set;
		}

		private IDictionary<ObjectPlanFieldDescriptor, FieldDefinition> Fields
		{
			get;
			set;
		}

		private IDictionary<ObjectPlanPropertyDescriptor, PropertyDefinition> Properties
		{
			get;
			set;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the specified object plan's field definition from cache or adds proper value if the object plan's value hasn't been created yet in context.  
		/// </summary>
		/// <param name="descriptor">
		/// The key of the value to get or add.
		/// </param>
		/// <param name="createField">
		/// Function that creates properties field definition, if it is necessary.
		/// </param>
		/// <returns>
		/// The <see cref="FieldDefinition"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="descriptor"/> is a null reference.
		/// -or-
		/// <paramref name="createField"/> is a null reference.
		/// </exception>
		public FieldDefinition GetFieldDefinition(ObjectPlanFieldDescriptor descriptor, Func<ObjectPlanFieldDescriptor, FieldDefinition> createField)
		{
			if (descriptor == null)
				throw new ArgumentNullException(nameof(descriptor));
			if (createField == null)
				throw new ArgumentNullException(nameof(createField));

			FieldDefinition fieldDefinition;
			// Creation happens only on a miss and the result is stored after createField returns.
			// A createField that asks for the same descriptor again would build a second
			// definition.
			if (!Fields.TryGetValue(descriptor, out fieldDefinition))
			{
				fieldDefinition = createField(descriptor);
				Fields[descriptor] = fieldDefinition;
			}

			return fieldDefinition;
		}

		/// <summary>
		/// Gets the specified object plan's property definition from cache or adds proper value if the object plan's value hasn't been created yet in context.  
		/// </summary>
		/// <param name="descriptor">
		/// The key of the value to get or add.
		/// </param>
		/// <param name="createProperty">
		/// Function that creates properties property definition, if it is necessary.
		/// </param>
		/// <returns>
		/// The <see cref="PropertyDefinition"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="descriptor"/> is a null reference.
		/// -or-
		/// <paramref name="createProperty"/> is a null reference.
		/// </exception>
		public PropertyDefinition GetPropertyDefinition(ObjectPlanPropertyDescriptor descriptor, Func<ObjectPlanPropertyDescriptor, PropertyDefinition> createProperty)
		{
			if (descriptor == null)
				throw new ArgumentNullException(nameof(descriptor));
			if (createProperty == null)
				throw new ArgumentNullException(nameof(createProperty));

			PropertyDefinition propertyDefinition;
			// This follows the same pattern as GetFieldDefinition. The stored result is returned
			// unchanged on later calls, including a null one.
			if (!Properties.TryGetValue(descriptor, out propertyDefinition))
			{
				propertyDefinition = createProperty(descriptor);
				Properties[descriptor] = propertyDefinition;
			}

			return propertyDefinition;
		}

		#endregion
	}

	#endregion
}
