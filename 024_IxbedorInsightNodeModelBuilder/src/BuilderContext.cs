using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.Node.Model;
using Microsoft.Cci;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	using Assembly = Microsoft.Cci.MutableCodeModel.Assembly;

	#region BuilderContext

	/// <summary>
	/// Provides the basic context that applies to entire mapping process.
	/// </summary>
	internal sealed class BuilderContext
	{
		#region Private Constants

		/// <summary>Parse</summary>
		private const String ProcessStepSequenceParseMethodName = nameof(ProcessStepSequence.Parse);

		/// <summary>AsReadOnly</summary>
		private const String ProcessStepSequenceAsReadOnlyMethodName = nameof(ProcessStepSequence.AsReadOnly);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="BuilderContext"/> class.
		/// </summary>
		/// <param name="host">
		/// Provides an host enviroment relevant to the execution. 
		/// </param>
		/// <param name="projects">
		/// Provides information about assemblies that earlier generated from object plan.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="host"/> is a null reference.
		/// </exception>
		public BuilderContext(MetadataReaderHost host, ProjectContainer projects)
		{
			// Only host is checked; projects is read by MetadataService on demand, so a
			// null container is not rejected at this point.
			if (host == null)
				throw new ArgumentNullException(nameof(host));

			// This is fixed to true on every context, because the setter is private and nothing
			// else in the class assigns it.
			IsAggressiveInlining = true;
			Host = host;
			Metadata = new MetadataService(sourceId => projects[sourceId]);

			// The attribute types referenced below belong to the assembly that holds
			// ObjectPlanAttribute, and this reference identifies that assembly.
			ModelAssembly = Builder.OpenAssemly(Host, typeof(ObjectPlanAttribute).Assembly);

			// These caches start empty and are filled on demand by GetNullableType and
			// GetIReadOnlyCollectionType. They must exist before the TypeKindNullable lines below
			// run.
			SystemNullableTypes = new Dictionary<ITypeReference, IGenericTypeInstanceReference>();
			ReadOnlyCollectionTypes = new Dictionary<ITypeReference, IGenericTypeInstanceReference>();
			// This is the complete set of supported type codes. Any other code, for example
			// TypeCode.Empty, makes GetTypeReferenceFromTypeCode throw
			// ArgumentOutOfRangeException.
			SystemTypeCodeTypes = new Dictionary<TypeCode, ITypeReference>
			{
				{ TypeCode.Boolean, Host.PlatformType.SystemBoolean },
				{ TypeCode.Byte, Host.PlatformType.SystemUInt8 },
				{ TypeCode.SByte, Host.PlatformType.SystemInt8 },
				{ TypeCode.Int16, Host.PlatformType.SystemInt16 },
				{ TypeCode.UInt16, Host.PlatformType.SystemUInt16 },
				{ TypeCode.Int32, Host.PlatformType.SystemInt32 },
				{ TypeCode.UInt32, Host.PlatformType.SystemUInt32 },
				{ TypeCode.Int64, Host.PlatformType.SystemInt64 },
				{ TypeCode.UInt64, Host.PlatformType.SystemUInt64 },
				{ TypeCode.Double, Host.PlatformType.SystemFloat64 },
				{ TypeCode.Single, Host.PlatformType.SystemFloat32 },
				{ TypeCode.Decimal, Host.PlatformType.SystemDecimal },
				{ TypeCode.DateTime, Host.PlatformType.SystemDateTime },
				{ TypeCode.String, Host.PlatformType.SystemString },
				{ TypeCode.Char, Host.PlatformType.SystemChar },
				{ TypeCode.Object, Host.PlatformType.SystemObject },
				{ TypeCode.DBNull, Host.PlatformType.SystemDBNull }
			};

			#region Attribute Types

			ModelObjectPlanAttributeType = Builder.CreateTypeReference(Host, typeof(ObjectPlanAttribute));
			ModelDbNameAttributeType = Builder.CreateTypeReference(Host, typeof(DbNameAttribute));
			ModelDimensionAttributeType = Builder.CreateTypeReference(Host, typeof(DimensionAttribute));
			ModelDimensionOptimizationAttributeType = Builder.CreateTypeReference(Host, typeof(DimensionOptimizationAttribute));
			ModelDimensionProcessPropertyAttributeType = Builder.CreateTypeReference(Host, typeof(DimensionProcessPropertyAttribute));
			ModelObjectIdAttributeType = Builder.CreateTypeReference(Host, typeof(ObjectIdAttribute));
			ModelLinkedProcessAttributeType = Builder.CreateTypeReference(Host, typeof(LinkedProcessAttribute));
			ModelRowTimeAttributeType = Builder.CreateTypeReference(Host, typeof(RowTimeAttribute));
			ModelMetricPoolAttributeType = Builder.CreateTypeReference(Host, typeof(MetricPoolAttribute));
			ModelMetricAggregationAttributeType = Builder.CreateTypeReference(Host, typeof(MetricAggregationAttribute));
			ModelProcessStepModelAttributeType = Builder.CreateTypeReference(Host, typeof(ProcessStepModelTypeAttribute));
			ModelProcessPathAttributeType = Builder.CreateTypeReference(Host, typeof(ProcessPathAttribute));
			ModelProcessStepsAttributeType = Builder.CreateTypeReference(Host, typeof(ProcessStepsAttribute));

			#endregion

			#region Common

			CommonTypeKindType = Builder.CreateTypeReference(Host, typeof(ETypeKind));

			#endregion

			#region TypeKind Types

			TypeKindBinary = Builder.CreateBinary(Host);
			TypeKindBool = Builder.CreateBool(Host);
			TypeKindDateTime = Builder.CreateDateTime(Host);
			TypeKindFloat = Builder.CreateFloat(Host);
			TypeKindGuid = Builder.CreateGuid(Host);
			TypeKindInt = Builder.CreateInt(Host);
			TypeKindString = Builder.CreateString(Host);
			TypeKindText = Builder.CreateString(Host);
			// These go through GetNullableType rather than the builder directly, so later requests
			// for the same underlying reference get the cached instance. They depend on the
			// TypeKind lines above having run first.
			TypeKindNullableBool = GetNullableType(TypeKindBool);
			TypeKindNullableDateTime = GetNullableType(TypeKindDateTime);
			TypeKindNullableFloat = GetNullableType(TypeKindFloat);
			TypeKindNullableGuid = GetNullableType(TypeKindGuid);
			TypeKindNullableInt = GetNullableType(TypeKindInt);

			#endregion

			#region DataDefs

			DataDefsDimensionPurposeType = Builder.CreateTypeReference(Host, typeof(DimensionPurpose));

			#endregion

			#region DataProcessing

			DataProcessingObjectIdType = Builder.CreateTypeReference(Host, typeof(ObjectId));
			DataProcessingObjectTypeType = Builder.CreateTypeReference(Host, typeof(ObjectType));
			DataProcessingMetricKindType = Builder.CreateTypeReference(Host, typeof(MetricKind));
			DataProcessingAggregationKindType = Builder.CreateTypeReference(Host, typeof(AggregationKind));
			DataProcessingFrequencyType = Builder.CreateTypeReference(Host, typeof(Frequency));

			#endregion

			ByteArrayType = Builder.CreateBinary(Host);

			#region System

			SystemGuid = Builder.CreateTypeReference(Host, typeof(Guid));
			SystemTypeCode = Builder.CreateTypeReference(Host, typeof(TypeCode));
			SystemArgumentExceptionType = Builder.CreateTypeReference(Host, typeof(ArgumentException));
			SystemArgumentNullExceptionType = Builder.CreateTypeReference(Host, typeof(ArgumentNullException));
			SystemArgumentOutOfRangeExceptionType = Builder.CreateTypeReference(Host, typeof(ArgumentOutOfRangeException));
			SystemReflectionDefaultMemberAttributeType = Builder.CreateTypeReference(Host, typeof(DefaultMemberAttribute));
			SystemDiagnosticsDebuggerStepThroughAttributeType = Builder.CreateTypeReference(Host, typeof(DebuggerStepThroughAttribute));

			#endregion

			// TypeKindString must already be assigned here, because it is the parameter type used
			// to pick the Parse overload that takes one string.
			INamedTypeDefinition processStepSequenceTypeDef = Builder.GetTypeDefinition(Host, typeof(ProcessStepSequence));
			ProcessStepSequenceParseMethod = TypeHelper.GetMethod(processStepSequenceTypeDef, Host.NameTable.GetNameFor(ProcessStepSequenceParseMethodName), TypeKindString);
			ProcessStepSequenceAsReadOnlyMethod = TypeHelper.GetMethod(processStepSequenceTypeDef, Host.NameTable.GetNameFor(ProcessStepSequenceAsReadOnlyMethodName));
			// This type is taken from the return type of AsReadOnly, so it always follows that
			// method's signature rather than being built separately.
			ReadOnlyCollectionIntType = ProcessStepSequenceAsReadOnlyMethod.Type;

			// This cache is filled only through GetTypeDefinition.
			InnerTypes = new Dictionary<ObjectPlanDescriptor, NamedTypeDefinition>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// true if inline code aggresively.
		/// Otherwise, false.
		/// </summary>
		public Boolean IsAggressiveInlining
		{
			get;
			private set;
		}

		/// <summary>
		/// Provides the context information about host environment.
		/// </summary>
		public MetadataReaderHost Host
		{
			get;
			private set;
		}

		/// <summary>
		/// Provides information about assembly that will hold object model.
		/// </summary>
		public Assembly Assembly
		{
			get;
			set;
		}

		/// <summary>
		/// Provides information about namespace that will hold object model.
		/// </summary>
		public NestedUnitNamespace Namespace
		{
			get;
			set;
		}

		/// <summary>
		/// Provides metadata services provider.
		/// </summary>
		public MetadataService Metadata
		{
			get;
			set;
		}

		#endregion

		#region System Types

		private IDictionary<ITypeReference, IGenericTypeInstanceReference> SystemNullableTypes
		{
			get;
			set;
		}

		private IDictionary<ITypeReference, IGenericTypeInstanceReference> ReadOnlyCollectionTypes
		{
			get;
			set;
		}

		private IReadOnlyDictionary<TypeCode, ITypeReference> SystemTypeCodeTypes
		{
			get;
			set;
		}

		#endregion

		#region ModelAssembly Types

		public IAssemblyReference ModelAssembly
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelObjectPlanAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelDbNameAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelDimensionAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelDimensionOptimizationAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelDimensionProcessPropertyAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelObjectIdAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelLinkedProcessAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelRowTimeAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelMetricPoolAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelMetricAggregationAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelSizeAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelProcessStepModelAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelProcessPathAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference ModelProcessStepsAttributeType
		{
			get;
			private set;
		}

        #endregion

		#region Common Types

		public INamespaceTypeReference CommonTypeKindType
		{
			get;
			private set;
		}

		#endregion

		#region TypeKind Types

		public ITypeReference TypeKindBinary
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindBool
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindDateTime
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindInt
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindFloat
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindGuid
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindString
		{
			get;
			private set;
		}

		public INamespaceTypeReference TypeKindText
		{
			get;
			private set;
		}

		public IGenericTypeInstanceReference TypeKindNullableBool
		{
			get;
			private set;
		}

		public IGenericTypeInstanceReference TypeKindNullableDateTime
		{
			get;
			private set;
		}

		public IGenericTypeInstanceReference TypeKindNullableInt
		{
			get;
			private set;
		}

		public IGenericTypeInstanceReference TypeKindNullableFloat
		{
			get;
			private set;
		}

		public IGenericTypeInstanceReference TypeKindNullableGuid
		{
			get;
			private set;
		}

		#endregion

		#region DataDefs Types

		public INamespaceTypeReference DataDefsDimensionPurposeType
		{
			get;
			private set;
		}

		#endregion

		#region DataProcessing Types

		public INamespaceTypeReference DataProcessingObjectIdType
		{
			get;
			private set;
		}

		public INamespaceTypeReference DataProcessingObjectTypeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference DataProcessingMetricKindType
		{
			get;
			private set;
		}

		public INamespaceTypeReference DataProcessingAggregationKindType
		{
			get;
			private set;
		}

		public INamespaceTypeReference DataProcessingFrequencyType
		{
			get;
			private set;
		}

		#endregion

		public ITypeReference ByteArrayType
		{
			get;
			private set;
		}

		public ITypeReference ReadOnlyCollectionIntType
		{
			get;
			private set;
		}

		public ITypeReference ProcessStepNestedType
		{
			get;
			set;
		}

		public INamespaceTypeReference SystemGuid
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemTypeCode
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemArgumentExceptionType
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemArgumentNullExceptionType
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemArgumentOutOfRangeExceptionType
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemReflectionDefaultMemberAttributeType
		{
			get;
			private set;
		}

		public INamespaceTypeReference SystemDiagnosticsDebuggerStepThroughAttributeType
		{
			get;
			private set;
		}

		public IMethodDefinition ProcessStepSequenceParseMethod
		{
			get;
			private set;
		}

		public IMethodDefinition ProcessStepSequenceAsReadOnlyMethod
		{
			get;
			private set;
		}

		public IDictionary<ObjectPlanDescriptor, NamedTypeDefinition> InnerTypes
		{
			get;
			private set;
		}

		#region Public Methods

		/// <summary>
		/// Returns <see cref="Nullable{T}"/> type that is created based on the specifed <paramref name="type"/>.
		/// </summary>
		/// <param name="type">
		/// Type that the <see cref="Nullable{T}"/> type is based on.
		/// </param>
		/// <returns>
		/// <see cref="Nullable{T}"/> type that is created based on the specifed <paramref name="type"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="type"/> is a null reference.
		/// </exception>
		public IGenericTypeInstanceReference GetNullableType(ITypeReference type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			IGenericTypeInstanceReference nullableType;
			// On a miss the reference is created once and stored. Later calls with an equal key
			// return that same instance. No locking is done around the check and the insert.
			if (!SystemNullableTypes.TryGetValue(type, out nullableType))
			{
				nullableType = Builder.CreateNullable(Host, type);
				SystemNullableTypes.Add(type, nullableType);
			}

			return nullableType;
		}

		/// <summary>
		/// Returns <see cref="IReadOnlyCollection{T}"/> type that is created based on the specifed <paramref name="type"/>.
		/// </summary>
		/// <param name="type">
		/// Type that the <see cref="IReadOnlyCollection{T}"/> type is based on.
		/// </param>
		/// <returns>
		/// <see cref="IReadOnlyCollection{T}"/> type that is created based on the specifed <paramref name="type"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="type"/> is a null reference.
		/// </exception>
		public IGenericTypeInstanceReference GetIReadOnlyCollectionType(ITypeReference type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			IGenericTypeInstanceReference readOnlyCollectionType;
			// This follows the same get-or-create pattern as GetNullableType, but uses a separate
			// cache.
			if (!ReadOnlyCollectionTypes.TryGetValue(type, out readOnlyCollectionType))
			{
				readOnlyCollectionType = Builder.CreateIReadOnlyCollectionType(Host, type);
				ReadOnlyCollectionTypes.Add(type, readOnlyCollectionType);
			}

			return readOnlyCollectionType;
		}

		/// <summary>
		/// Returns equvalent type that runtime code provides for specified type code.
		/// </summary>
		/// <param name="typeCode">
		/// Value that identifies type as <see cref="TypeCode"/>.
		/// </param>
		/// <returns>
		/// Equvalent type that runtime code provides for specified type code.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="typeCode"/> is out of range.
		/// </exception>
		public ITypeReference GetTypeReferenceFromTypeCode(TypeCode typeCode)
		{
			ITypeReference typeReference;
			// This lookup only succeeds for the codes seeded in the constructor. The exception
			// carries the code and an empty message.
			if (!SystemTypeCodeTypes.TryGetValue(typeCode, out typeReference))
			{
				throw new ArgumentOutOfRangeException(nameof(typeCode), typeCode, String.Empty);
			}

			return typeReference;
		}
		
		/// <summary>
		/// Returns type member visibility that runtime code provides for the specified descriptor visibility.
		/// </summary>
		/// <param name="descriptorVisibility">
		/// Value that determines accessibility of inner object plans.
		/// </param>
		/// <returns>
		/// Type member visibility provided by runtime code.
		/// </returns>
		public TypeMemberVisibility GetVisibility(DescriptorVisibility descriptorVisibility)
		{
			// This is a plain numeric cast with no range check. Each DescriptorVisibility value
			// must have the same number as the TypeMemberVisibility member it means.
			return (TypeMemberVisibility)descriptorVisibility;
		}

		/// <summary>
		/// Gets the specified object plan's value from cache or adds proper value if the object plan's value hasn't been created yet in context.  
		/// </summary>
		/// <param name="descriptor">
		/// The key of the value to get or add.
		/// </param>
		/// <param name="createType">
		/// Function that creates properties type definition, if it is necessary.
		/// </param>
		/// <returns>
		/// The value for the specified type.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="descriptor"/> is a null reference.
		/// -or-
		/// <paramref name="createType"/> is a null reference.
		/// </exception>
		public NamedTypeDefinition GetTypeDefinition(ObjectPlanDescriptor descriptor, Func<ObjectPlanDescriptor, NamedTypeDefinition> createType)
		{
			if (descriptor == null)
				throw new ArgumentNullException(nameof(descriptor));
			if (createType == null)
				throw new ArgumentNullException(nameof(createType));

			NamedTypeDefinition type;
			// The entry is stored only after createType returns. If createType asks for the same
			// descriptor again, it misses and builds a second type. A null result is cached like
			// any other value.
			if (!InnerTypes.TryGetValue(descriptor, out type))
			{
				type = createType(descriptor);
				InnerTypes[descriptor] = type;
			}

			return type;
		}

		#endregion
	}

	#endregion
}
