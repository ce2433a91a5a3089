using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// построитель дескриптора объекта
	/// </summary>
	public static class NodeModelDescriptorBuilder
	{
		/// <summary>
		/// Names of the two process collection properties. Each collection field name is the
		/// property name plus the matching prefix below, so a field and its property never share a
		/// name.
		/// </summary>
		private const string PathCollectionPropertyName = "ProcessPathCollection";

		private const string StepCollectionPropertyName = "ProcessStepCollection";

		private const string PathCollectionFieldPrefix = "<Path>";

		private const string StepCollectionFieldPrefix = "<Steps>";

		/// <summary>
		/// поддерживаемый тип процесса
		/// </summary>
		public const string StepsTypeName = "ProcessSteps";

		#region CreateObjectPlanDescriptor

		/// <summary>
		/// сгенерировать дескриптор объектов для ObjectPlan и соотв-его ObjectPlan
		/// </summary>
		/// <param name="plan">построение ObjectPlan</param>
		/// <param name="metadata">документ с данными</param>
		/// <param name="useBitOptimization">вкл/выкл битовую оптимизацию генерации моделей</param>
		public static ObjectPlanDescriptor CreateObjectPlanDescriptor(ObjectPlan plan, ObjectMetadata metadata, bool useBitOptimization)
		{
			// Parts are added in a fixed order: ObjectId, plan dimensions, then the part for the
			// object type. Fields and properties keep this order because they are only appended.
			// metadata is checked first; a null plan fails in the context constructor.
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			var context = new DescriptorBuilderContext(plan, useBitOptimization);
			// предварительные заготовки для дескриптора
			string name = context.GetPlanTypeName(context.Plan);
			string dbName = metadata.DbName;
			var timeDimension = metadata.Time;

			var modelDescriptor = new ModelDescriptor();

			modelDescriptor.AddObjectIdPropertyDescriptor(context.ObjectId, context)
				.AddPlanDimensionDescriptors(metadata, timeDimension, context);

			if (context.ObjectId.ObjectType == ObjectType.MetricPool)
			{
				// Throws InvalidCastException when the metadata for a MetricPool object is not
				// MetricPoolObjectMetadata. The Process branch below casts the same way.
				var metricPoolMetadata = (MetricPoolObjectMetadata)metadata;
				modelDescriptor.AddMetricPoolDescriptors(metricPoolMetadata, context);
			}
			else if (context.ObjectId.ObjectType == ObjectType.Process)
			{
				var processMetadata = (ProcessObjectMetadata)metadata;
				// The nested step descriptor must be added before AddProcessInstanceDescriptors.
				// AddStepCollectionPropertyDescriptor reads it from NestedDescriptors and throws
				// InvalidOperationException if it is absent.
				modelDescriptor.AddNestedStepObjectPlanDescriptor(processMetadata, context)
					.AddProcessInstanceDescriptors(context);
			}

			// Called for every object type. Non-process objects leave FullPathFields null and
			// NestedDescriptors empty.
			IEnumerable<ObjectId> linkedProcesses = plan.GetLinkedProcesses(metadata);

			return new ObjectPlanDescriptor(name, dbName, context.Plan, modelDescriptor.Fields, modelDescriptor.Properties, modelDescriptor.NestedDescriptors, modelDescriptor.FullPathFields, linkedProcesses);
		}

		/// <summary>
		/// сгенерировать дескриптор объекта для ObjectPlan шагов (если это объект-процесс)
		/// </summary>
		/// <param name="plan">построение ObjectPlan</param>
		/// <param name="metadata">документ с данными</param>
		/// <param name="useBitOptimization">вкл/выкл битовую оптимизацию генерации моделей</param>
		private static ObjectPlanDescriptor CreateProcessStepObjectPlanDescriptor(ObjectPlan plan, ProcessObjectMetadata metadata, bool useBitOptimization)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			// A new context gives the step type its own bit-flag allocation and name generator,
			// separate from the parent process type.
			var context = new DescriptorBuilderContext(plan, useBitOptimization);

			string name = context.GetName(StepsTypeName);
			string dbName = metadata.StepsDbName;
			var timeDimension = metadata.StepTime;

			var modelDescriptor = new ModelDescriptor();
			// Steps carry InstanceId next to the step attributes. CreateProcessStepsObjectPlans
			// adds the same key as a dimension.
			modelDescriptor.AddObjectIdPropertyDescriptor(context.ObjectId, context)
				.AddPlanDimensionDescriptors(metadata, timeDimension, context)
				.AddProcessAttributeDescriptor(ProcessMetadata.InstanceId, context)
				.AddProcessAttributeDescriptors(ProcessMetadata.StepAttributes, context);

			// The step type has no nested types, path link or linked processes.
			return new ObjectPlanDescriptor(name, dbName, context.Plan, modelDescriptor.Fields, modelDescriptor.Properties, null, null, null);
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода полей представляющих информацию об экземпляре процесса
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddProcessInstanceDescriptors(this ModelDescriptor modelDescriptor, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}

			// Instance fields end with the two collections. The step collection needs the nested
			// descriptor that was added earlier.
			modelDescriptor
				.AddProcessAttributeDescriptor(ProcessMetadata.InstanceId, context)
				.AddProcessAttributeDescriptors(ProcessMetadata.InstanceAttributes, context)
				.AddPathCollectionPropertyDescriptor(context)
				.AddStepCollectionPropertyDescriptor(context);

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода полей, представляющих метрики в коллекции метрик
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="metricPoolMetadata">документ-метаданные с данными коллекции метрик</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта с дополненными данными для генерации полей, представляющих отдельные метрики коллекции метрик</returns>
		private static ModelDescriptor AddMetricPoolDescriptors(this ModelDescriptor modelDescriptor, MetricPoolObjectMetadata metricPoolMetadata, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (metricPoolMetadata == null)
			{
				throw new ArgumentNullException(nameof(metricPoolMetadata));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// The pool's time value goes first and is marked as row time. The weights below pass
			// false.
			var valueDescriptor = ObjectPlanValueDescriptor.Create(context.ObjectId, metricPoolMetadata.Time, true, context.UseBitOptimization, null);
			modelDescriptor.AddValueDescriptor(valueDescriptor, context);

			// добавить вес
			foreach (var weight in metricPoolMetadata.Weights)
			{
				var weightValueDescriptor = ObjectPlanValueDescriptor.Create(context.ObjectId, weight, false, context.UseBitOptimization, null);
				modelDescriptor.AddValueDescriptor(weightValueDescriptor, context);
			}

			// добавить все значения метрик в документе метаданных
			foreach (var kvp in metricPoolMetadata.Metrics)
			{
				var valueDescriptorForMetricPool = ObjectPlanValueDescriptor.CreateValue(context.ObjectId, kvp.Value, context.UseBitOptimization);
				// Each metric adds its value and then an ObjectId field and property for that
				// metric's own ObjectId. For example, a pool with 3 metrics has 4 ObjectId
				// properties: its own plus 3.
				modelDescriptor.AddValueDescriptor(valueDescriptorForMetricPool, context).AddObjectIdPropertyDescriptor(kvp.Value.ObjectId, context);
			}

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода полей атрибутов и измерений
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="metadata">документ с данными</param> 
		/// <param name="timeDimension">rowTime dimension</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddPlanDimensionDescriptors(this ModelDescriptor modelDescriptor, ObjectMetadata metadata, DimensionMetadata timeDimension, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// Only dimensions listed in the plan get fields, in plan order. Every plan key must
			// exist in metadata.Dimensions.
			foreach (var dimensionPlan in context.Plan.Dimensions)
			{
				var dimensionMetadata = metadata.Dimensions[dimensionPlan.Key];
				// Row time is the dimension equal to the time dimension passed in: Time for
				// objects, StepTime for steps.
				bool isRowTime = timeDimension == dimensionMetadata;

				var valueDescriptor = ObjectPlanValueDescriptor.Create(context.ObjectId, dimensionMetadata, isRowTime, context.UseBitOptimization, dimensionPlan);
				modelDescriptor.AddValueDescriptor(valueDescriptor, context);
			}

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода полей атрибутов процесса
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="attribute">описатель атрибута процесса</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddProcessAttributeDescriptor(this ModelDescriptor modelDescriptor, ProcessAttributeItem attribute, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (attribute == null)
			{
				throw new ArgumentNullException(nameof(attribute));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// Attributes are wrapped as dimensions with the default purpose. GetDimensionPlan
			// matches only that purpose, so an attribute gets a DimensionPlan when its key is in
			// the plan, as the plans built below arrange.
			var dimensionMetadata = new DimensionMetadata(attribute.Key, attribute.Name, attribute.DbName, attribute.Type, default(DimensionPurpose), null, null, null);
			var valueDescriptor = ObjectPlanValueDescriptor.CreateProcessAttribute(context.ObjectId, dimensionMetadata, context.UseBitOptimization);
			modelDescriptor.AddValueDescriptor(valueDescriptor, context);

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода полей с атрибутами процесса
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="attributes">коллекция описателей атрибутов процесса</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddProcessAttributeDescriptors(this ModelDescriptor modelDescriptor, IEnumerable<ProcessAttributeItem> attributes, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (attributes == null)
			{
				throw new ArgumentNullException(nameof(attributes));
			}

			foreach (var processAttribute in attributes)
			{
				modelDescriptor.AddProcessAttributeDescriptor(processAttribute, context);
			}

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода поля со значением
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="descriptor">дескриптор значения</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddValueDescriptor(this ModelDescriptor modelDescriptor, ObjectPlanValueDescriptor descriptor, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (descriptor == null)
			{
				throw new ArgumentNullException(nameof(descriptor));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// Every value yields one property and one MetadataKey string field. It also gets
			// either its own value field or a position in a shared flags field. A bit-nullable
			// value additionally refers to a shared null-mask field.
			const DescriptorKind kind = DescriptorKind.Value;
			// These stay 0 and null unless the matching bit mode applies. They are meaningful only
			// together with IsBitBoolean and IsBitNullable.
			int flagIndex = 0;
			int nullableFlagIndex = 0;
			ObjectPlanFieldDescriptor bitNullableField = null;

			ObjectPlanFieldDescriptor fieldDescriptor;

			// если boolean без nullable можно битовую оптимизацию и не добавлять поле
			if (descriptor.IsBitBoolean)
			{
				var boolOptimization = context.GetBoolOptimization(descriptor);
				fieldDescriptor = boolOptimization.FlagField;

				// добавить в описатели поле флагов
				if (!modelDescriptor.Fields.Contains(fieldDescriptor))
				{
					modelDescriptor.Fields.Add(fieldDescriptor);
				}

				flagIndex = boolOptimization.FlagIndex;
			}
			else
			{
				string valueFieldName = context.GetValueFieldName(descriptor);
				fieldDescriptor = new ObjectPlanFieldDescriptor(descriptor, valueFieldName);
				// Values that are not bit-packed always get a new field of their own.
				modelDescriptor.Fields.Add(fieldDescriptor);
			}

			// для nullable - аналогично.
			// для nullable типов нужно битовая маска, который указывает, есть ли значение (установленый бит) или нет (0|null|false), 
			if (descriptor.IsBitNullable)
			{
				var nullOptimization = context.GetNullableOptimization(descriptor);
				bitNullableField = nullOptimization.FlagField;
				// Same rule for the shared null-mask field: it is added once.
				if (!modelDescriptor.Fields.Contains(bitNullableField))
				{
					modelDescriptor.Fields.Add(bitNullableField);
				}

				nullableFlagIndex = nullOptimization.FlagIndex;
			}

			// создать описатель свойства
			string valueOptimizationPropertyName = context.GetValuePropertyName(descriptor);
			string constructorParameterName = context.GetValueConstructorParameterName(descriptor);
			// The property exposes the nullable type even when presence is stored as a bit.
			var typeDescriptor = descriptor.TypeDescriptor.WithNullable(descriptor.IsNullable);
			var propertyDescriptor = new ObjectPlanPropertyDescriptor(kind, valueOptimizationPropertyName, typeDescriptor, descriptor.IsBitBoolean, descriptor.IsBitNullable)
			{
				FieldDescriptor = fieldDescriptor,
				IsRowTime = descriptor.IsRowTime,
				Metadata = descriptor.Metadata,
				DimensionPlan = context.GetDimensionPlan(descriptor.Metadata),
				ConstructorParameterName = constructorParameterName, // имя параметра конструктора
				BitBooleanIndex = flagIndex,
				BitNullableIndex = nullableFlagIndex,
				BitNullableField = bitNullableField,
				Metric = descriptor.Metric
			};
			modelDescriptor.Properties.Add(propertyDescriptor);

			// создать описатель поля MetadataKey
			string metadataKeyFieldName = context.GetMetadataKeyFieldName(descriptor);
			// Added for every value, bit-packed or not, after its property.
			var metadataKeyFieldDescriptor = new ObjectPlanFieldDescriptor(DescriptorKind.MetadataKey, metadataKeyFieldName)
			{
				Metadata = descriptor.Metadata,
				TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.String),
			};
			modelDescriptor.Fields.Add(metadataKeyFieldDescriptor);

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода поля с коллекцией путей (индексов вложенных типов)
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddPathCollectionPropertyDescriptor(this ModelDescriptor modelDescriptor, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// создать описатель поля коллекции 
			const DescriptorKind kind = DescriptorKind.ProcessPathCollection;
			// The prefix makes the backing field name differ from the property name generated
			// below.
			string fieldName = context.GetName(PathCollectionFieldPrefix + PathCollectionPropertyName);
			var fieldDescriptor = new ObjectPlanFieldDescriptor(kind, fieldName)
			{
				DescriptorKind = kind,
				TypeDescriptor = FieldTypeDescriptor.CreateReadOnlyCollectionIntType()
			};
			modelDescriptor.Fields.Add(fieldDescriptor);

			// создать описатель свойства коллекции
			string propertyName = context.GetName(PathCollectionPropertyName);
			var propertyDescriptor = new ObjectPlanPropertyDescriptor(kind, propertyName, FieldTypeDescriptor.CreateReadOnlyCollectionIntType(), false, false)
			{
				FieldDescriptor = fieldDescriptor
			};
			modelDescriptor.Properties.Add(propertyDescriptor);

			string processPath = ProcessMetadata.FullPath.Key;
			// Links the process full-path key to the path collection property. It is set only
			// here, so only process descriptors carry it.
			modelDescriptor.FullPathFields = new ObjectPlanFieldsLink(processPath, propertyDescriptor.Name);
			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода поля с коллекцией структур шагов процесса
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddStepCollectionPropertyDescriptor(this ModelDescriptor modelDescriptor, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// The first nested descriptor is taken as the step type. Only
			// AddNestedStepObjectPlanDescriptor adds to this list.
			var stepDescriptor = modelDescriptor.NestedDescriptors.FirstOrDefault();
			if (stepDescriptor == null)
			{
				throw new InvalidOperationException("to add step collection property nested type for steps should be already created");
			}

			// создать описатель поля коллекции 
			const DescriptorKind kind = DescriptorKind.ProcessStepCollection;
			string fieldName = context.GetName(StepCollectionFieldPrefix + StepCollectionPropertyName);
			// The collection element type is the nested step type, so the field and the property
			// both depend on the nested descriptor.
			var fieldDescriptor = new ObjectPlanFieldDescriptor(kind, fieldName)
			{
				DescriptorKind = kind,
				TypeDescriptor = FieldTypeDescriptor.CreateProcessStepCollectionType(stepDescriptor)
			};
			modelDescriptor.Fields.Add(fieldDescriptor);

			// создать описатель свойства коллекции
			string propertyName = context.GetName(StepCollectionPropertyName);
			var propertyDescriptor = new ObjectPlanPropertyDescriptor(kind,
				propertyName,
				FieldTypeDescriptor.CreateProcessStepCollectionType(stepDescriptor),
				false, false)
			{
				FieldDescriptor = fieldDescriptor,
				TypeDescriptor = FieldTypeDescriptor.CreateProcessStepCollectionType(stepDescriptor)
			};
			modelDescriptor.Properties.Add(propertyDescriptor);

			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор объекта данными для генерации кода вложенного для шагов объекта
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="metadata">Метаданные объекта-процесса</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddNestedStepObjectPlanDescriptor(this ModelDescriptor modelDescriptor, ProcessObjectMetadata metadata, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// The nested descriptor uses the same plan but the step DbName and StepTime from the
			// process metadata.
			var stepDescriptor = CreateProcessStepObjectPlanDescriptor(context.Plan, metadata, context.UseBitOptimization);
			modelDescriptor.NestedDescriptors.Add(stepDescriptor);
			return modelDescriptor;
		}

		/// <summary>
		/// дополнить дескриптор данными для генерации кода поля ObjectId
		/// </summary>
		/// <param name="modelDescriptor">дескриптор объекта, в который надо добавить описание дополнительных полей</param>
		/// <param name="objectId">ObjectId</param>
		/// <param name="context">контекст построения ObjectPlan</param>
		/// <returns>дескриптор объекта</returns>
		private static ModelDescriptor AddObjectIdPropertyDescriptor(this ModelDescriptor modelDescriptor, ObjectId objectId, DescriptorBuilderContext context)
		{
			if (modelDescriptor == null)
			{
				throw new ArgumentNullException(nameof(modelDescriptor));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			const DescriptorKind kind = DescriptorKind.ObjectId;
			string fieldName = context.GetObjectIdFieldName(objectId);
			// objectId is the plan's own or, for pool metrics, the metric's, so several ObjectId
			// fields can exist in one descriptor.
			var fieldDescriptor = new ObjectPlanFieldDescriptor(DescriptorKind.ObjectId, fieldName)
			{
				DescriptorKind = kind,
				TypeDescriptor = FieldTypeDescriptor.CreateFromSystemType(typeof(ObjectId))
			};
			modelDescriptor.Fields.Add(fieldDescriptor);

			string propertyName = context.GetObjectIdPropertyName(objectId);
			var propertyDescriptor = new ObjectPlanPropertyDescriptor(kind, propertyName, FieldTypeDescriptor.CreateFromSystemType(typeof(ObjectId)), false, false)
			{
				FieldDescriptor = fieldDescriptor,
				ObjectId = objectId
			};
			modelDescriptor.Properties.Add(propertyDescriptor);

			return modelDescriptor;
		}

		#endregion


		#region CreateObjectPlan

		/// <summary>
		/// создать ObjectPlan экземпляров процесса с измерениями для атрибутов экземпляра процесса
		/// </summary>
		/// <param name="plan">входной ObjectPlan в котором могут быть измерения атрибутов процесса</param>
		/// <returns>ObjectPlan c измерениями для атрибутов процесса</returns>
		public static IReadOnlyList<ObjectPlan> CreateProcessInstancesObjectPlans(ObjectPlan plan)
		{
			// Returns a single plan. Key, source, object id, date range, frequency, indexing depth
			// and time fields are copied from the input.
			if (plan == null)
			{
				throw new ArgumentNullException("plan");
			}

			var processPlan = new ObjectPlan(plan.Key, plan.SourceId, plan.ObjectId)
			{
				DateRange = plan.DateRange,
				Frequency = plan.Frequency,
				IndexingDepth = plan.IndexingDepth,
				TimeFields = { plan.TimeFields }
			};
			// Order: input dimensions, then instance attributes, then InstanceId.
			// AddPlanDimensionDescriptors creates fields in this order.
			processPlan.Dimensions.Add(plan.Dimensions);

			// добавить измерения для атрибутов
			processPlan.Dimensions.Add(ProcessMetadata.InstanceAttributes.Select(item => new DimensionPlan(item.Key)));
			processPlan.Dimensions.Add(new DimensionPlan(ProcessMetadata.InstanceId.Key));
			return new[] { processPlan };
		}

		/// <summary>
		/// создать ObjectPlan шагов процесса с измерениями для атрибутов шагов процесса
		/// </summary>
		/// <param name="plan">входной ObjectPlan в котором могут быть измерения атрибутов процесса</param>
		/// <returns>ObjectPlan c измерениями для атрибутов процесса</returns>
		public static IReadOnlyList<ObjectPlan> CreateProcessStepsObjectPlans(ObjectPlan plan)
		{
			if (plan == null)
			{
				throw new ArgumentNullException("plan");
			}

			// Steps are always indexed to depth 1, whatever the input plan's depth.
			var stepsPlan = new ObjectPlan(plan.Key, plan.SourceId, plan.ObjectId)
			{
				DateRange = plan.DateRange,
				Frequency = plan.Frequency,
				IndexingDepth = 1,
				TimeFields = { plan.TimeFields }
			};

			// включить фильтрацию шагов по ИД экземпляра процесса
			stepsPlan.Dimensions.Add(new DimensionPlan(ProcessMetadata.InstanceId.Key));
			// Here InstanceId precedes the input dimensions; in the instance plan it comes last.
			stepsPlan.Dimensions.Add(plan.Dimensions);
			stepsPlan.Dimensions.Add(ProcessMetadata.StepAttributes.Select(item => new DimensionPlan(item.Key)));
			stepsPlan.DataCollectionCapacity = plan.DataCollectionCapacity >> 32;
			return new[] { stepsPlan };
		}

		#endregion

		#region Nested type: DescriptorBuilderContext

		/// <summary>
		/// State for building one descriptor. The bit-optimization helper and name generator live
		/// here, so flags fields are shared only within a single context.
		/// </summary>
		private sealed class DescriptorBuilderContext
		{
			public DescriptorBuilderContext(ObjectPlan plan, bool useBitOptimization)
			{
				if (plan == null)
				{
					throw new ArgumentNullException("plan");
				}

				Plan = plan;
				UseBitOptimization = useBitOptimization;
				BitOptimizationHelper = new BitOptimizationHelper();
				NameGenerator = new NodeModelNameGenerator();
			}

			public ObjectPlan Plan { get; private set; }

			public bool UseBitOptimization { get; private set; }

			private BitOptimizationHelper BitOptimizationHelper { get; set; }

			private NodeModelNameGenerator NameGenerator { get; set; }

			/// <summary>
			/// Always the plan's ObjectId, never a metric's.
			/// </summary>
			public ObjectId ObjectId
			{
				get
				{
					return Plan.ObjectId;
				}
			}

			public string GetValueFieldName(ObjectPlanValueDescriptor descriptor)
			{
				return NameGenerator.GetValueFieldName(descriptor);
			}

			public BitOptimization GetBoolOptimization(ObjectPlanValueDescriptor descriptor)
			{
				return BitOptimizationHelper.GetBoolOptimization(descriptor);
			}

			public BitOptimization GetNullableOptimization(ObjectPlanValueDescriptor descriptor)
			{
				return BitOptimizationHelper.GetNullableOptimization(descriptor);
			}

			public string GetValuePropertyName(ObjectPlanValueDescriptor descriptor)
			{
				return NameGenerator.GetValuePropertyName(descriptor);
			}

			public string GetValueConstructorParameterName(ObjectPlanValueDescriptor descriptor)
			{
				return NameGenerator.GetValueConstructorParameterName(descriptor);
			}

			public string GetMetadataKeyFieldName(ObjectPlanValueDescriptor descriptor)
			{
				return NameGenerator.GetMetadataKeyFieldName(descriptor);
			}

			public string GetObjectIdFieldName(ObjectId objectId)
			{
				return NameGenerator.GetObjectIdFieldName(objectId);
			}

			public string GetObjectIdPropertyName(ObjectId objectId)
			{
				return NameGenerator.GetObjectIdPropertyName(objectId);
			}

			public string GetPlanTypeName(ObjectPlan plan)
			{
				return NameGenerator.GetPlanTypeName(plan);
			}

			public string GetName(string name)
			{
				return NameGenerator.GetName(name);
			}

			public DimensionPlan GetDimensionPlan(DimensionMetadata dimensionMetadata)
			{
				// Returns a plan only for non-null, default-purpose dimensions whose key is in the
				// plan. Every other case returns null.
				if (dimensionMetadata != null && dimensionMetadata.Kind == default(DimensionPurpose) && Plan.Dimensions.Contains(dimensionMetadata.Key))
				{
					return Plan.Dimensions[dimensionMetadata.Key];
				}

				return null;
			}
		}

		#endregion

		#region Nested type: ModelDescriptor

		/// <summary>
		/// Gathers the fields, properties and nested descriptors for one ObjectPlanDescriptor in
		/// insertion order.
		/// </summary>
		private sealed class ModelDescriptor
		{
			public ModelDescriptor()
			{
				Fields = new List<ObjectPlanFieldDescriptor>();
				Properties = new List<ObjectPlanPropertyDescriptor>();
				NestedDescriptors = new List<ObjectPlanDescriptor>();
			}

			public List<ObjectPlanFieldDescriptor> Fields { get; private set; }

			public List<ObjectPlanPropertyDescriptor> Properties { get; private set; }

			public IList<ObjectPlanDescriptor> NestedDescriptors { get; private set; }

			/// <summary>
			/// Stays null unless a path collection was added, which happens only for processes.
			/// </summary>
			public ObjectPlanFieldsLink FullPathFields { get; set; }
		}

		#endregion
	}
}
