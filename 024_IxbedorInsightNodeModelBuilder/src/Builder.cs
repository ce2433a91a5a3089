/*
 * Builds a .NET class library in memory with the Microsoft CCI mutable code model and writes it as
 * a PE image to a caller's stream. Each object plan in a ServerPlan becomes a sealed public class
 * whose fields, properties, constructors and custom attributes come from an ObjectPlanDescriptor.
 * Control runs from Build to CreateAssembly, then per plan to CreateTypeDefinition, PopulateType
 * and BuildModelCtor, with property accessors emitted as hand-written IL. Type, field and property
 * definitions are obtained through BuilderContext and PlanContext lookups that receive a creation
 * delegate, and the IL refers to whatever definition those lookups return. Attribute factories
 * encode plan, dimension, metric and process metadata as constructor arguments on the generated
 * members.
 */
using Ixbedor.Insight.Node;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using IxbeDor.Insight.DataProcessing;
using System.Diagnostics;
using Microsoft.Cci;
using Microsoft.Cci.Immutable;
using Microsoft.Cci.MutableCodeModel;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.Node.Model;
using MutableCodeModel = Microsoft.Cci.MutableCodeModel;
using Assembly = System.Reflection.Assembly;
using MethodReference = Microsoft.Cci.MethodReference;
using MethodBody = Microsoft.Cci.MutableCodeModel.MethodBody;
using AssemblyReference = Microsoft.Cci.Immutable.AssemblyReference;
using NamespaceTypeReference = Microsoft.Cci.Immutable.NamespaceTypeReference;
using GenericTypeInstanceReference = Microsoft.Cci.Immutable.GenericTypeInstanceReference;
using NestedUnitNamespaceReference = Microsoft.Cci.Immutable.NestedUnitNamespaceReference;
using RootUnitNamespaceReference = Microsoft.Cci.Immutable.RootUnitNamespaceReference;

namespace Ixbedor.Insight.Node.ModelBuilder
{
    /// <summary>
    /// Holds no state except the lazily read default version, so separate builds share nothing
    /// else. Every method takes the host or context it works on as an argument.
    /// </summary>
    public static class Builder
    {
        #region Private Constants

        /// <summary>
        /// "&lt;Module&gt;" is the name of the global module type that a PE image carries.
        /// CreateAssembly adds it to AllTypes before any plan type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ModuleTypeName = "<Module>";

        /// <summary>
        /// CreateGuid uses this simple name to build a reference to Guid in the namespace that
        /// contains System.Object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string GuidName = "Guid";

        /// <summary>
        /// The simple interface name without any arity suffix. CreateIReadOnlyCollectionType passes
        /// the generic parameter count of 1 separately.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ReadOnlyCollectionInterfaceName = "IReadOnlyCollection";

        /// <summary>
        /// Prepended to the property name to form the getter name, so a property "Amount" gets the
        /// accessor get_Amount.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyGetterNamePrefix = "get_";

        /// <summary>
        /// Prepended to the property name to form the setter name, matching the get_ convention
        /// used for getters.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertySetterNamePrefix = "set_";

        #endregion

        #region Constructors

        /// <summary>
        /// The static constructor only wraps the version lookup in a Lazy. The builder's assembly
        /// version is therefore read on the first build that passes no explicit version, and at
        /// most once.
        /// </summary>
        static Builder()
        {
            // The default version is the version of the assembly that contains Builder itself, not
            // of any model or plan assembly.
            DefaultAssemblyVersion = Lazy.Create(() => typeof(Builder).Assembly.GetName().Version);
        }

        #endregion

        #region Private Static Properties

        private static Lazy<Version> DefaultAssemblyVersion { get; set; }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Public entry point. The whole assembly is built as an argument expression before
        /// WritePeToStream starts, so a failure during construction happens before anything is
        /// written to the stream. A null version falls back to the builder's own version, and
        /// useBitOptimization is handed on to the descriptor builder. The host is disposed when
        /// writing ends, whether or not it succeeds.
        /// </summary>
        public static void Build(ServerPlan serverPlan, string assemblyName, Stream stream, ProjectContainer projects, Version version = null, bool useBitOptimization = false)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            using (var host = new PeReader.DefaultHost())
            {
                // One host serves as name table, intern factory and assembly loader both while
                // definitions are created and while they are written. Names and interned types are
                // therefore valid for the writer.
                PeWriter.WritePeToStream(CreateAssembly(serverPlan, assemblyName, projects, host, version, useBitOptimization), host, stream);
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Creates the assembly shell, then a &lt;Module&gt; type and a root namespace named after
        /// the assembly. It then creates a BuilderContext and adds a reference to the model
        /// assembly. Finally it turns each plan into a type tree and flattens that tree into
        /// AllTypes.
        /// </summary>
        private static MutableCodeModel.Assembly CreateAssembly(ServerPlan serverPlan, string assemblyName, ProjectContainer projects,
            MetadataReaderHost host, Version version, bool useBitOptimization)
        {
            if (serverPlan == null) throw new ArgumentNullException("serverPlan");
            // An empty assemblyName is rejected with ArgumentNullException as well, not
            // ArgumentException.
            if (String.IsNullOrEmpty(assemblyName)) throw new ArgumentNullException("assemblyName");
            if (host == null) throw new ArgumentNullException("host");

            var assembly = new MutableCodeModel.Assembly();
            // Assembly and module share one interned name. The same string is used again for the
            // root namespace below, so an assembly named "Sales" gets its generated classes in
            // namespace Sales.
            assembly.Name = assembly.ModuleName = host.NameTable.GetNameFor(assemblyName);
            // An explicit version wins. Otherwise the first read of the lazy value fetches this
            // builder's own assembly version.
            assembly.Version = version ?? DefaultAssemblyVersion.Value;
            // The output is a class library with no entry point.
            assembly.Kind = ModuleKind.DynamicallyLinkedLibrary;

            // The module type is static, belongs to the unit's root namespace and has no members.
            // It only satisfies the module's need for a global type.
            var moduleType = new NamespaceTypeDefinition
            {
                Name = host.NameTable.GetNameFor(ModuleTypeName),
                ContainingUnitNamespace = assembly.UnitNamespaceRoot,
                IsClass = true,
                IsStatic = true,
                InternFactory = host.InternFactory,
            };
            // Added before any plan type, so it occupies the first slot of AllTypes.
            assembly.AllTypes.Add(moduleType);

            // Generated top-level classes attach to this namespace through context.Namespace in
            // BuildModelType. It is never added to the assembly directly.
            var rootNamespace = new NestedUnitNamespace
            {
                Name = host.NameTable.GetNameFor(assemblyName),
                ContainingUnitNamespace = assembly.UnitNamespaceRoot
            };

            // The context is built from the host and the project container, and it then exposes
            // the model assembly, the metadata lookup and the attribute type references. Assembly
            // and Namespace are set here so that later steps can use them.
            var context = new BuilderContext(host, projects)
            {
                Assembly = assembly,
                Namespace = rootNamespace
            };

            // The attribute constructors emitted later live in the model assembly, so the output
            // declares a reference to it with the identity the context resolved.
            var modelAssemblyReference = new MutableCodeModel.AssemblyReference()
            {
                AssemblyIdentity = context.ModelAssembly.AssemblyIdentity,
                ContainingAssembly = assembly,
                Host = context.Host
            };

            assembly.AssemblyReferences.Add(modelAssemblyReference);


            // Each plan's descriptor names its members with its own generator; plan type names come from the plan keys.
            foreach (var objectPlan in serverPlan.Plans)
            {
                // The metadata is fetched by the plan's source and object id. The descriptor
                // builder needs it for member shapes such as dimensions and metrics.
                var metadata = context.Metadata[objectPlan.SourceId, objectPlan.ObjectId];
                var planDescriptor = NodeModelDescriptorBuilder.CreateObjectPlanDescriptor(objectPlan, metadata, useBitOptimization);
                // Returns the plan's type with its nested types already attached and all members
                // generated.
                var typeDefinition = CreateTypeDefinition(context, planDescriptor);
                // AddTypeToAssembly walks the nested types too, so each plan contributes its whole
                // type tree to AllTypes.
                AddTypeToAssembly(assembly, typeDefinition);
            }

            return assembly;
        }

        /// <summary>
        /// AllTypes holds every type of the module, nested ones included, so the tree is flattened
        /// here. The walk is depth-first pre-order, so a container always comes before its nested
        /// types: A with nested B, which has nested C, is added as A, B, C.
        /// </summary>
        private static void AddTypeToAssembly(MutableCodeModel.Assembly assembly, INamedTypeDefinition typeDefinition)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            if (typeDefinition == null) throw new ArgumentNullException("typeDefinition");

            assembly.AllTypes.Add(typeDefinition);

            // Guards types whose NestedTypes list was never assigned. BuildNestedType sets none of
            // its own.
            if (typeDefinition.NestedTypes != null)
            {
                foreach (var nested in typeDefinition.NestedTypes)
                {
                    AddTypeToAssembly(assembly, nested);
                }
            }
        }

        /// <summary>
        /// Emits the class-level plan attribute with the plan key and a completeness flag. The
        /// parameter types passed to CallCtor and the argument list must agree in count, order and
        /// type. Otherwise the attribute names a constructor signature that the model attribute
        /// class may not have.
        /// </summary>
        private static ICustomAttribute CreateObjectPlanAttribute(BuilderContext context, string planKey, bool isComplete)
        {
            if (context == null) throw new ArgumentNullException("context");

            // The constructor reference is built with the signature (string, bool), and the
            // arguments follow in that same order.
            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context,
                                           context.ModelObjectPlanAttributeType, false,
                                           context.Host.PlatformType.SystemString,
                                           context.Host.PlatformType.SystemBoolean),
                Arguments = new MetadataExpressionCollection
                                {
                                    { context.Host.PlatformType.SystemString, planKey },
                                    { context.Host.PlatformType.SystemBoolean, isComplete }
                                }
            };
        }

        /// <summary>
        /// Marks a property as a row time field. isCustom is true when the property is a time field
        /// only because the plan lists its dimension in TimeFields, and false when the descriptor
        /// itself flags IsRowTime. See the call in GetPropertyAttributes.
        /// </summary>
        private static ICustomAttribute CreateRowTimeAttribute(BuilderContext context, bool isCustom)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelRowTimeAttributeType, false, context.Host.PlatformType.SystemBoolean),
                Arguments = new MetadataExpressionCollection
                {
                    { context.Host.PlatformType.SystemBoolean, isCustom }
                }
            };
        }

        /// <summary>
        /// Picks one of three constructor forms by priority. An explicit DimensionType wins, a
        /// positive DictionarySize comes next, and then the ASCII flag, which counts only for
        /// string or text dimensions. When none applies it returns null, and the caller then adds
        /// no attribute. Example: DimensionType null, DictionarySize 256 and IsAsciiString true
        /// gives the Int32 form with 256, and the ASCII flag is ignored.
        /// </summary>
        private static ICustomAttribute CreateDimensionOptimizationAttribute(BuilderContext context,
            DimensionOptimizationPlan optimization,
            MetadataType dimensionType)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (optimization == null) throw new ArgumentNullException("optimization");
            if (dimensionType == null) throw new ArgumentNullException("dimensionType");

            // DimensionType is unwrapped with .Value and passed as a System.TypeCode enum
            // argument.
            if (optimization.DimensionType != null)
            {
                return new MutableCodeModel.CustomAttribute
                {
                    Constructor = CallCtor(context, context.ModelDimensionOptimizationAttributeType, false, context.SystemTypeCode),
                    Arguments = new MetadataExpressionCollection
                    {
                        { context.SystemTypeCode, optimization.DimensionType.Value }
                    }
                };
            }

            // A size of zero or less falls through to the ASCII check.
            if (optimization.DictionarySize > 0)
            {
                return new MutableCodeModel.CustomAttribute
                {
                    Constructor = CallCtor(context, context.ModelDimensionOptimizationAttributeType, false, context.Host.PlatformType.SystemInt32),
                    Arguments = new MetadataExpressionCollection
                    {
                        { context.Host.PlatformType.SystemInt32, optimization.DictionarySize }
                    }
                };
            }

            // The ASCII flag is ignored for non-string dimension types, even when set.
            if (optimization.IsAsciiString && dimensionType.IsStringOrText())
            {
                return new MutableCodeModel.CustomAttribute
                {
                    Constructor = CallCtor(context, context.ModelDimensionOptimizationAttributeType, false, context.Host.PlatformType.SystemBoolean),
                    Arguments = new MetadataExpressionCollection
                    {
                        { context.Host.PlatformType.SystemBoolean, true }
                    }
                };
            }

            // No optimization applies. GetPropertyAttributes checks for null before adding the
            // result.
            return null;
        }
        /// <summary>
        /// Builds a metric aggregation attribute whose constructor has one or two AggregationKind
        /// parameters. Both the signature and the arguments are taken from the same list, so they
        /// cannot get out of step. Example: Aggregation Sum with a ByTimeAggregation gives the
        /// two-parameter form with Sum first.
        /// </summary>
        private static ICustomAttribute CreateMetricAggregationAttribute(BuilderContext context,MetricObjectMetadata metric)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (metric == null)
                throw new ArgumentNullException("metric");
            // The list holds both the parameter types and the values. The capacity of 2 covers the
            // optional by-time aggregation.
            var constructorTypes = new List<MetadataConstant>(2)
                                                {
                                                    new MetadataConstant
                                                        {
                                                            Type = context.DataProcessingAggregationKindType,
                                                            Value = metric.Aggregation
                                                        }
                                                };

            // The by-time aggregation is appended only when present, so its absence selects the
            // single-parameter constructor.
            if (metric.ByTimeAggregation != null)
                constructorTypes.Add(
                    new MetadataConstant
                        {
                            Type = context.DataProcessingAggregationKindType,
                            Value = metric.ByTimeAggregation
                        });
          

            // Select takes each constant's Type for the signature, and the Cast reuses the same
            // constants as arguments, in the same order.
            return new MutableCodeModel.CustomAttribute
                       {
                           Constructor = CallCtor(context, context.ModelMetricAggregationAttributeType, false,
                                                  constructorTypes.Select(item => item.Type).ToArray()),
                           Arguments = constructorTypes.Cast<IMetadataExpression>().ToList()
                       };
        }

        /// <summary>
        /// Emits the dimension attribute with its position, key, name, purpose, type kind,
        /// nullability, optional length, translation and filter references, and the key and
        /// editable flags. The two forms differ only by an Int32 length after the nullability flag:
        /// 13 constructor parameters with a length and 12 without. index is the property's
        /// constructor position taken from IndexedValueProperties.
        /// </summary>
        private static ICustomAttribute CreateDimensionAttribute(BuilderContext context, DimensionMetadata dimension,
            DimensionPlan dimensionPlan, int index)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (dimension == null)
                throw new ArgumentNullException("dimension");

            // A missing translation yields null for both id and name, so the two always appear
            // together or not at all. The same holds for the filter below.
            var translationId = dimension.Translation == null ? null : dimension.Translation.Id.ToString();
            var translationName = dimension.Translation == null ? null : dimension.Translation.Name;

            var filterId = dimension.Filter == null ? null : dimension.Filter.Id.ToString();
            var filterName = dimension.Filter == null ? null : dimension.Filter.Name;

            // A property with no dimension plan is treated as having the empty optimization.
            var optimization = dimensionPlan == null ? DimensionOptimizationPlan.Empty : dimensionPlan.Optimization;

            // The flag is true only when the metadata type is nullable and the optimization does
            // not force non-null. A null optimization forces nothing. Example: a nullable metadata
            // type with IsNotNullable set gives false.
            var isNullable = dimension.Type.IsNullable && (optimization == null || !optimization.IsNotNullable);

            // A known length selects the 13-parameter constructor, which inserts the length right
            // after isNullable.
            if (dimension.Type.Length != null)
            {
                return new MutableCodeModel.CustomAttribute
                {
                    Constructor = CallCtor(context, context.ModelDimensionAttributeType, false,
                        context.Host.PlatformType.SystemInt32,
                        context.Host.PlatformType.SystemString,
                        context.Host.PlatformType.SystemString,
                        context.DataDefsDimensionPurposeType,
                        context.CommonTypeKindType,
                        context.Host.PlatformType.SystemBoolean,
                        context.Host.PlatformType.SystemInt32,
                        context.Host.PlatformType.SystemString,
                        context.Host.PlatformType.SystemString,
                        context.Host.PlatformType.SystemString,
                        context.Host.PlatformType.SystemString,
                        context.Host.PlatformType.SystemBoolean,
                        context.Host.PlatformType.SystemBoolean),
                    Arguments = new MetadataExpressionCollection
                    {
                        { context.Host.PlatformType.SystemInt32, index },
                        { context.Host.PlatformType.SystemString, dimension.Key },
                        { context.Host.PlatformType.SystemString, dimension.Name },
                        { context.DataDefsDimensionPurposeType, dimension.Kind },
                        { context.CommonTypeKindType, dimension.Type.Kind },
                        { context.Host.PlatformType.SystemBoolean, isNullable },
                        { context.Host.PlatformType.SystemInt32, dimension.Type.Length.Value },

                        { context.Host.PlatformType.SystemString, translationId },
                        { context.Host.PlatformType.SystemString, translationName },

                        { context.Host.PlatformType.SystemString, filterId },
                        { context.Host.PlatformType.SystemString, filterName },

                        { context.Host.PlatformType.SystemBoolean, dimension.IsKey },
                        { context.Host.PlatformType.SystemBoolean, dimension.IsEditable }
                    }
                };
            }

            // Without a length, the 12-parameter form is used. Its arguments match the list above
            // minus the length.
            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelDimensionAttributeType, false,
                    context.Host.PlatformType.SystemInt32,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.DataDefsDimensionPurposeType,
                    context.CommonTypeKindType,
                    context.Host.PlatformType.SystemBoolean,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemBoolean,
                    context.Host.PlatformType.SystemBoolean),
                Arguments = new MetadataExpressionCollection
                {
                    { context.Host.PlatformType.SystemInt32, index },
                    { context.Host.PlatformType.SystemString, dimension.Key },                    
                    { context.Host.PlatformType.SystemString, dimension.Name },                    
                    { context.DataDefsDimensionPurposeType, dimension.Kind },
                    { context.CommonTypeKindType, dimension.Type.Kind },
                    { context.Host.PlatformType.SystemBoolean, isNullable },

                    { context.Host.PlatformType.SystemString, translationId },
                    { context.Host.PlatformType.SystemString, translationName },

                    { context.Host.PlatformType.SystemString, filterId },
                    { context.Host.PlatformType.SystemString, filterName },

                    { context.Host.PlatformType.SystemBoolean, dimension.IsKey },
                    { context.Host.PlatformType.SystemBoolean, dimension.IsEditable }
                }
            };
        }

        /// <summary>
        /// Records a process property that a dimension is bound to as three strings: the process
        /// object id, the process name and the property name. GetPropertyAttributes calls it only
        /// for processes linked to the class.
        /// </summary>
        private static ICustomAttribute CreateDimensionProcessPropertyAttributeAttribute(BuilderContext context,ObjectReference processProperty)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelDimensionProcessPropertyAttributeType, false,
                                           context.Host.PlatformType.SystemString,
                                           context.Host.PlatformType.SystemString,
                                           context.Host.PlatformType.SystemString),
                Arguments = new MetadataExpressionCollection
                                {
                                    { context.Host.PlatformType.SystemString, processProperty.ObjectId.Id.ToString() },
                                    { context.Host.PlatformType.SystemString, processProperty.ObjectId.Name },
                                    { context.Host.PlatformType.SystemString, processProperty.Name }
                                }
            };
        }

        /// <summary>
        /// Encodes an ObjectId as its Guid in string form, its name and its ObjectType enum. The
        /// Guid travels as a string because custom attribute arguments are limited to primitives,
        /// strings, Type, enums and arrays of these.
        /// </summary>
        private static ICustomAttribute CreateObjectIdAttribute(BuilderContext context, ObjectId objectId)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelObjectIdAttributeType, false,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.DataProcessingObjectTypeType),
                Arguments = new MetadataExpressionCollection
                {
                    { context.Host.PlatformType.SystemString, objectId.Id.ToString() },
                    { context.Host.PlatformType.SystemString, objectId.Name },
                    { context.DataProcessingObjectTypeType, objectId.ObjectType }
                }
            };
        }

        /// <summary>
        /// Attaches the database name to a class or property. A null name is passed through as a
        /// null string argument.
        /// </summary>
        private static ICustomAttribute CreateDbNameAttribute(BuilderContext context, string name)
        {
            if (context == null) throw new ArgumentNullException("context");

            var stringType = context.Host.PlatformType.SystemString;

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelDbNameAttributeType, false, stringType),
                Arguments = new MetadataExpressionCollection { { stringType, name } }
            };
        }

        /// <summary>
        /// Same three-argument shape as the object id attribute but with a different attribute
        /// type. BuildModelType adds one per linked process.
        /// </summary>
        private static ICustomAttribute CreateLinkedProcessAttribute(BuilderContext context, ObjectId processId)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelLinkedProcessAttributeType, false,
                    context.Host.PlatformType.SystemString,
                    context.Host.PlatformType.SystemString,
                    context.DataProcessingObjectTypeType),
                Arguments = new MetadataExpressionCollection
                {
                    { context.Host.PlatformType.SystemString, processId.Id.ToString() },
                    { context.Host.PlatformType.SystemString, processId.Name },
                    { context.DataProcessingObjectTypeType, processId.ObjectType }
                }
            };
        }

        /// <summary>
        /// Links a process class to one of its nested step types. MetadataTypeOf encodes the nested
        /// type as a System.Type argument.
        /// </summary>
        private static ICustomAttribute CreateProcessStepModelTypeAttribute(BuilderContext context, ITypeReference processStepModelType)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (processStepModelType == null) throw new ArgumentNullException("processStepModelType");

            var typeType = context.Host.PlatformType.SystemType;
            var processStepAsType = new MetadataTypeOf { TypeToGet = processStepModelType };

            // The argument collection holds the single typeof expression, matching the one
            // System.Type parameter.
            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelProcessStepModelAttributeType, false, typeType),
                Arguments = new MetadataExpressionCollection(Sequence.Single(processStepAsType))
            };
        }

        /// <summary>
        /// A marker attribute with no arguments, placed on properties whose descriptor kind is
        /// ProcessPathCollection.
        /// </summary>
        private static ICustomAttribute CreateProcessPathAttribute(BuilderContext context)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelProcessPathAttributeType, false)
            };
        }

        /// <summary>
        /// A marker attribute with no arguments, placed on properties whose descriptor kind is
        /// ProcessStepCollection.
        /// </summary>
        private static ICustomAttribute CreateProcessStepAttribute(BuilderContext context)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelProcessStepsAttributeType, false)
            };
        }

        /// <summary>
        /// Every generated getter carries this attribute, so debuggers step over the accessor code.
        /// Setters do not get it.
        /// </summary>
        private static ICustomAttribute CreateDebuggerStepThroughAttribute(BuilderContext context)
        {
            if (context == null) throw new ArgumentNullException("context");

            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.SystemDiagnosticsDebuggerStepThroughAttributeType, false)
            };
        }

        /// <summary>
        /// Encodes the pool's metric kind and calculation interval. A missing interval stops the
        /// build with InvalidOperationException naming the object, rather than emitting an
        /// attribute without it. A null context is caught later, by CallCtor.
        /// </summary>
        private static ICustomAttribute CreateMetricPoolAttribute(BuilderContext context, MetricPoolObjectMetadata metadata)
        {
            if (metadata == null) throw new ArgumentNullException("metadata");
            if (metadata.CalculationInterval == null) throw new InvalidOperationException(String.Format("Metadata {0} contains an empty calculation interval.", metadata.ObjectId));
            
            return new MutableCodeModel.CustomAttribute
            {
                Constructor = CallCtor(context, context.ModelMetricPoolAttributeType, false,
                    context.DataProcessingMetricKindType,
                    context.DataProcessingFrequencyType),
                Arguments = new MetadataExpressionCollection
                {
                    { context.DataProcessingMetricKindType, metadata.MetricKind },
                    { context.DataProcessingFrequencyType, metadata.CalculationInterval.Value }
                }
            };
        }

        /// <summary>
        /// Builds a reference to a constructor of type with the given parameter types and void
        /// return. The instance form uses .ctor with HasThis, and the static form uses .cctor.
        /// Every call in this class uses the instance form. Example: CallCtor(context,
        /// SystemObject) with no parameter types gives object::.ctor(), which the generated
        /// constructors call first.
        /// </summary>
        private static MethodReference CallCtor(BuilderContext context, ITypeReference type, bool @static = false,  params ITypeReference[] parameterTypes)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (type == null) throw new ArgumentNullException("type");

            var callingConvention = @static ? CallingConvention.Default : CallingConvention.HasThis;
            var name = @static ? context.Host.NameTable.Cctor : context.Host.NameTable.Ctor;
            return new MethodReference(context.Host,
                type,
                callingConvention,
                context.Host.PlatformType.SystemVoid,
                name, 0, parameterTypes);
        }

        /// <summary>
        /// Produces byte[] as a single-dimensional, zero-based vector of UInt8, interned with the
        /// host's factory.
        /// </summary>
        internal static ITypeReference CreateBinary(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return new MutableCodeModel.VectorTypeReference
            {
                ElementType = host.PlatformType.SystemUInt8,
                InternFactory = host.InternFactory
            };
        }

        /// <summary>
        /// The primitive helpers below check the host and then return its platform type for the
        /// given kind.
        /// </summary>
        internal static INamespaceTypeReference CreateBool(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return host.PlatformType.SystemBoolean;
        }

        internal static INamespaceTypeReference CreateDateTime(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return host.PlatformType.SystemDateTime;
        }

        /// <summary>
        /// "Float" maps to the 64-bit floating-point type, that is double, not single.
        /// </summary>
        internal static INamespaceTypeReference CreateFloat(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return host.PlatformType.SystemFloat64;
        }

        /// <summary>
        /// Guid is built by name as a non-generic, non-enum value type in the namespace that holds
        /// System.Object. Because its containing namespace comes from the host's platform, the
        /// reference resolves to the same core library as the other platform types.
        /// </summary>
        internal static INamespaceTypeReference CreateGuid(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            var name = host.NameTable.GetNameFor(GuidName);
            var ns = host.PlatformType.SystemObject.ContainingUnitNamespace;
            return new NamespaceTypeReference(host, ns, name, 0, false, true, true, PrimitiveTypeCode.NotPrimitive);
        }

        internal static INamespaceTypeReference CreateInt(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return host.PlatformType.SystemInt32;
        }

        internal static INamespaceTypeReference CreateString(IMetadataHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            return host.PlatformType.SystemString;
        }

        /// <summary>
        /// Rejects reference types, because Nullable&lt;T&gt; accepts only value types. Example:
        /// Int32 yields Nullable&lt;Int32&gt;, while String throws ArgumentException.
        /// </summary>
        internal static IGenericTypeInstanceReference CreateNullable(IMetadataHost host, ITypeReference underlying)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (underlying == null) throw new ArgumentNullException("underlying");
            if (!underlying.IsValueType) throw new ArgumentException("!IsValueType", "underlying");

            return new GenericTypeInstanceReference(host.PlatformType.SystemNullable, Sequence.Single<ITypeReference>(underlying), host.InternFactory);
        }

        /// <summary>
        /// Finds the assembly that defines IReadOnlyCollection&lt;&gt; in the process running the
        /// builder, through reflection. It references the interface there with one generic
        /// parameter and instantiates it with underlying. The generated reference therefore points
        /// to whichever assembly hosts the interface for this builder.
        /// </summary>
        internal static IGenericTypeInstanceReference CreateIReadOnlyCollectionType(IMetadataReaderHost host, ITypeReference underlying)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (underlying == null) throw new ArgumentNullException("underlying");

            var readOnlyCollectionType = typeof(IReadOnlyCollection<>);

            var readOnlyCollectionAssembly = OpenAssemly(host,  readOnlyCollectionType.Assembly);
            var abstractReadOnlyCollection = CreateTypeReference(host,
                readOnlyCollectionAssembly,
                1,
                false,
                false,
                readOnlyCollectionType.Namespace,
                ReadOnlyCollectionInterfaceName);
            return new GenericTypeInstanceReference(abstractReadOnlyCollection, Sequence.Single<ITypeReference>(underlying), host.InternFactory);
        }

        /// <summary>
        /// Converts both reflection types with CreateTypeReference and instantiates a
        /// single-parameter generic. It supports only one type argument.
        /// </summary>
        internal static IGenericTypeInstanceReference CreateGeneric(IMetadataReaderHost host, Type genericType,  Type underlyingType)
        {
            var generic = CreateTypeReference(host, genericType);
            var underlying = CreateTypeReference(host, underlyingType);
            return CreateGeneric(host, generic, underlying);
        }

        internal static IGenericTypeInstanceReference CreateGeneric(IMetadataReaderHost host, INamespaceTypeReference generic, ITypeReference underlying)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (generic == null) throw new ArgumentNullException("generic");
            if (underlying == null) throw new ArgumentNullException("underlying");

            return new GenericTypeInstanceReference(generic, Sequence.Single<ITypeReference>(underlying), host.InternFactory);
        }

        /// <summary>
        /// Loads the assembly that defines type through the host and looks the type up by its full
        /// name with no generic parameters.
        /// </summary>
        internal static INamedTypeDefinition GetTypeDefinition(IMetadataReaderHost host, Type type)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (type == null) throw new ArgumentNullException("type");
            var typeAssembly = Assembly.GetAssembly(type);
            var typeAssemblyIdentity = Microsoft.Cci.UnitHelper.GetAssemblyIdentity(typeAssembly.GetName(), host);
            //workaround to ensure identityequality of this identity and the one in the assembly
            typeAssemblyIdentity = new AssemblyIdentity(typeAssemblyIdentity, typeAssembly.Location);
            var assemblyReference = host.LoadAssembly(typeAssemblyIdentity);
            return Microsoft.Cci.UnitHelper.FindType(host.NameTable, assemblyReference, type.FullName, 0);
        }

        /// <summary>
        /// Builds an assembly identity from the reflection name (simple name, culture, version and
        /// public key token) plus the file location, and wraps it in a reference.
        /// </summary>
        internal static IAssemblyReference OpenAssemly(IMetadataReaderHost host, Assembly assembly)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (assembly == null) throw new ArgumentNullException("assembly");

            var asemblyName = assembly.GetName();
            var typeAssemblyIdentity = new AssemblyIdentity(host.NameTable.GetNameFor(asemblyName.Name),
                asemblyName.CultureName,
                asemblyName.Version,
                asemblyName.GetPublicKeyToken(),
                assembly.Location);
            return new AssemblyReference(host, typeAssemblyIdentity, false, false);           
        }
        
        /// <summary>
        /// Carries the reflection type's namespace, name, enum flag and value-type flag into a
        /// metadata reference. A type in the global namespace has an empty Namespace, so it throws
        /// ArgumentNullException in the core overload.
        /// </summary>
        internal static INamespaceTypeReference CreateTypeReference(IMetadataReaderHost host, Type type)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (type == null) throw new ArgumentNullException("type");

            var parentAssembly = OpenAssemly(host, type.Assembly);
            // The generic parameter count is taken from GetGenericArguments, which for an open
            // generic definition gives its type parameters.
            var genericParameterCount = (ushort)((type.IsGenericType) ? type.GetGenericArguments().Length : 0);

            return CreateTypeReference(host,
                parentAssembly,
                genericParameterCount,
                type.IsEnum,
                type.IsValueType,
                type.Namespace,
                type.Name);
        }

        /// <summary>
        /// Shortcut for a non-generic reference type.
        /// </summary>
        internal static INamespaceTypeReference CreateTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            string @namespace,
            string name)
        {
            return CreateTypeReference(host, assembly, 0, @namespace, name);
        }

        /// <summary>
        /// Shortcut for a reference type with the given generic parameter count.
        /// </summary>
        internal static INamespaceTypeReference CreateTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            ushort genericParameterCount,
            string @namespace,
            string name)
        {
            return CreateTypeReference(host, assembly, genericParameterCount, false, false, @namespace, name);
        }

        /// <summary>
        /// Shortcut for a non-generic value type.
        /// </summary>
        internal static INamespaceTypeReference CreateValueTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            string @namespace,
            string name)
        {
            return CreateValueTypeReference(host, assembly, 0, @namespace, name);
        }

        /// <summary>
        /// Marks the reference as a value type but not an enum.
        /// </summary>
        internal static INamespaceTypeReference CreateValueTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            ushort genericParameterCount,
            string @namespace,
            string name)
        {
            return CreateTypeReference(host, assembly, genericParameterCount, false, true, @namespace, name);
        }

        /// <summary>
        /// Enums are value types, so both flags are set.
        /// </summary>
        internal static INamespaceTypeReference CreateEnumTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            string @namespace,
            string name)
        {
            return CreateTypeReference(host, assembly, 0, true, true, @namespace, name);
        }

        /// <summary>
        /// Core overload that all the other reference helpers reach. The whole dotted namespace
        /// string becomes one nested namespace name under the assembly's root. For example,
        /// "System.Collections.Generic" is a single name there, not a chain of three namespaces.
        /// </summary>
        internal static INamespaceTypeReference CreateTypeReference(IMetadataReaderHost host,
            IAssemblyReference assembly,
            ushort genericParameterCount,
            bool isEnum,
            bool isValueType,
            string @namespace,
            string name)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (assembly == null) throw new ArgumentNullException("assembly");
            // An empty namespace is rejected here, which rules out global-namespace types for
            // every overload.
            if (String.IsNullOrEmpty(@namespace)) throw new ArgumentNullException("@namespace");
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            var parentNamespace = new NestedUnitNamespaceReference(new RootUnitNamespaceReference(assembly), host.NameTable.GetNameFor(@namespace));
            var typeName = host.NameTable.GetNameFor(name);
            return new NamespaceTypeReference(host, parentNamespace, typeName, genericParameterCount, isEnum, isValueType, true, PrimitiveTypeCode.NotPrimitive);
        }

        /// <summary>
        /// Maps a field type descriptor to a metadata type by ValueType: a type code, a reflection
        /// type, byte[], a read-only int collection, or a read-only collection of a nested plan
        /// type. Any other value throws ArgumentOutOfRangeException. Nullable wrapping is applied
        /// last, so a nullable Int32 type code yields Nullable&lt;Int32&gt;.
        /// </summary>
        private static ITypeReference GetTypeReferenceFromTypeDescriptor(BuilderContext context, FieldTypeDescriptor typeDescriptor)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (typeDescriptor == null) throw new ArgumentNullException("typeDescriptor");

            ITypeReference descriptorType;
            switch (typeDescriptor.ValueType)
            {
                case ValueType.FromTypeCode:
                    descriptorType = context.GetTypeReferenceFromTypeCode(typeDescriptor.TypeCode);
                    break;
                case ValueType.FromSystemType:
                    descriptorType = CreateTypeReference(context.Host, typeDescriptor.SystemType);
                    break;
                case ValueType.ByteArrayType:
                    descriptorType = context.ByteArrayType;
                    break;
                case ValueType.ReadOnlyCollectionIntType:
                    descriptorType = context.ReadOnlyCollectionIntType;
                    break;
                case ValueType.ProcessStepCollectionType:
                    // The element type goes through the same descriptor lookup that
                    // CreateTypeDefinition uses, so the collection refers to the definition that
                    // is also attached as a nested class.
                    var nestedDescriptor = GetTypeDefinitionFromPlanDescriptor(context, typeDescriptor.UserType);
                    descriptorType = context.GetIReadOnlyCollectionType(nestedDescriptor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("typeDescriptor");
            }

            // Wrapping uses the context's GetNullableType, not CreateNullable, and is applied to
            // whichever branch produced the type.
            return typeDescriptor.IsNullable
                ? context.GetNullableType(descriptorType)
                : descriptorType;
        }

        /// <summary>
        /// Resolves the containing descriptor first, recursing up the chain, so a nested type is
        /// created with its container already in hand. Descriptors without a container become
        /// namespace-level classes. Example: a step descriptor contained in a process descriptor
        /// first obtains the process class, then the step class as a type nested in it.
        /// </summary>
        private static NamedTypeDefinition GetTypeDefinitionFromPlanDescriptor(
            BuilderContext context, ObjectPlanDescriptor descriptor)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (descriptor == null) throw new ArgumentNullException("descriptor");

            if (descriptor.ContainingDescriptor != null)
            {
                var containingType = GetTypeDefinitionFromPlanDescriptor(context, descriptor.ContainingDescriptor);
                return context.GetTypeDefinition(
                    descriptor,
                    planDescriptor => BuildNestedType(context, planDescriptor, containingType));
            }

            return context.GetTypeDefinition(
                descriptor,
                planDescriptor => BuildModelType(context, planDescriptor));
        }
        
        /// <summary>
        /// Creates the shell of a top-level class: public, sealed, derived from object, and
        /// carrying plan, object id and database name attributes. Its member lists start empty and
        /// are filled by PopulateType. isComplete compares dimension counts. A plan using 5 of the
        /// 7 dimensions the metadata declares is marked incomplete.
        /// </summary>
        private static NamespaceTypeDefinition BuildModelType(BuilderContext context, ObjectPlanDescriptor planDescriptor)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");
            var metadata = context.Metadata.GetMetadata(planDescriptor.SourceId, planDescriptor.ObjectId);
            var isComplete = planDescriptor.Plan.Dimensions.Count == metadata.Dimensions.Count;

            var @class = new NamespaceTypeDefinition
            {
                IsClass = true,
                IsPublic = true,
                IsSealed = true,
                InternFactory = context.Host.InternFactory,
                Name = context.Host.NameTable.GetNameFor(planDescriptor.Name),
                ContainingUnitNamespace = context.Namespace,
                Attributes = new List<ICustomAttribute>
                {
                    CreateObjectPlanAttribute(context, planDescriptor.PlanKey, isComplete),
                    CreateObjectIdAttribute(context, planDescriptor.ObjectId),
                    CreateDbNameAttribute(context, planDescriptor.DbName)
                },
                BaseClasses = new List<ITypeReference> { context.Host.PlatformType.SystemObject },
                Fields = new List<IFieldDefinition>(),
                Properties = new List<IPropertyDefinition>(),
                Methods = new List<IMethodDefinition>(),
                NestedTypes = new List<INestedTypeDefinition>()
            };

            // Adds one LinkedProcess attribute for each linked process of the plan, in the
            // descriptor's order.
            @class.Attributes.AddRange(
                planDescriptor.LinkedProcesses.Select(
                    item => CreateLinkedProcessAttribute(context, item)));
             
            // The cast is guarded by the object type, so only metric pools receive the pool
            // attribute. That attribute then requires a calculation interval.
            if (metadata.ObjectId.ObjectType == ObjectType.MetricPool)
            {
                var metricPool = (MetricPoolObjectMetadata) metadata;
                @class.Attributes.Add(CreateMetricPoolAttribute(context, metricPool));
            }


            return @class;
        }

        /// <summary>
        /// Creates a nested class with the same plan, id and database name attributes as a
        /// top-level class. It gets no linked process or metric pool attributes and no NestedTypes
        /// list of its own.
        /// </summary>
        private static NestedTypeDefinition BuildNestedType(
            BuilderContext context, ObjectPlanDescriptor planDescriptor, ITypeDefinition containingTypeDefinition)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");
            if (containingTypeDefinition == null) throw new ArgumentNullException("containingTypeDefinition");

            var metadata = context.Metadata.GetMetadata(planDescriptor.SourceId, planDescriptor.ObjectId);
            var isComplete = planDescriptor.Plan.Dimensions.Count == metadata.Dimensions.Count;

            var @class = new NestedTypeDefinition
            {
                IsClass = true,
                Visibility = TypeMemberVisibility.Public,
                IsSealed = true,
                InternFactory = context.Host.InternFactory,
                Name = context.Host.NameTable.GetNameFor(planDescriptor.Name),
                ContainingTypeDefinition = containingTypeDefinition,
                Attributes = new List<ICustomAttribute>
                {
                    CreateObjectPlanAttribute(context, planDescriptor.PlanKey, isComplete),
                    CreateObjectIdAttribute(context, planDescriptor.ObjectId),
                    CreateDbNameAttribute(context, planDescriptor.DbName)
                },
                BaseClasses = new List<ITypeReference> { context.Host.PlatformType.SystemObject },
                Fields = new List<IFieldDefinition>(),
                Properties = new List<IPropertyDefinition>(),
                Methods = new List<IMethodDefinition>()
            };

            return @class;
        }

        /// <summary>
        /// Routes field creation through the plan context. PopulateType, the accessor bodies and
        /// the constructor IL all ask for the same descriptor here and use the definition this
        /// returns.
        /// </summary>
        private static FieldDefinition GetFieldDefinition(PlanContext planContext, ObjectPlanFieldDescriptor descriptor)
        {
            return planContext.GetFieldDefinition(
                descriptor, fieldDescriptor => CreateFieldDefinition(planContext, fieldDescriptor));
        }

        /// <summary>
        /// Same pattern for properties. The constructor IL calls it again to reach a property's
        /// setter.
        /// </summary>
        private static PropertyDefinition GetPropertyDefinition(PlanContext planContext, ObjectPlanPropertyDescriptor descriptor)
        {
            return planContext.GetPropertyDefinition(descriptor, propertyDescriptor => CreatePropertyDefinition(planContext, propertyDescriptor));
        }
        
        /// <summary>
        /// Obtains the plan's class, then recursively builds each nested descriptor, attaches it
        /// and, for process objects, adds one ProcessStepModel attribute per nested type. Members
        /// are generated only after that, so nested classes are complete before the parent's
        /// properties and constructor are emitted. A nested result that is not an
        /// INestedTypeDefinition stops the build with InvalidOperationException.
        /// </summary>
        private static NamedTypeDefinition CreateTypeDefinition(BuilderContext context, ObjectPlanDescriptor planDescriptor)
        {
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");

            var objectType = GetTypeDefinitionFromPlanDescriptor(context, planDescriptor);

            foreach (var nestedDescriptor in planDescriptor.NestedDescriptors)
            {
                var nestedTypeDefinition = CreateTypeDefinition(context, nestedDescriptor) as INestedTypeDefinition;
                if (nestedTypeDefinition == null)
                    throw new InvalidOperationException(
                        "TypeDefinition for nestedDescriptor should implement INestedTypeDefinition");
                
                objectType.NestedTypes.Add(nestedTypeDefinition);

                // Only Process objects link their nested types as step models. Other object types
                // keep nested types without that attribute.
                if (planDescriptor.ObjectId.ObjectType == ObjectType.Process)
                {
                    var processStepsAttribute = CreateProcessStepModelTypeAttribute(context, nestedTypeDefinition);
                    objectType.Attributes.Add(processStepsAttribute);
                }
            }
            
            PopulateType(context, objectType, planDescriptor);

            return objectType;
        }
        
        /// <summary>
        /// Empties the member lists and then adds fields in Fields order and properties together
        /// with their accessor methods. It then appends bit-helper methods and finally the
        /// constructors. Bit-helper methods are read only after all properties, because getter and
        /// setter bodies request them while being built, so reading the list earlier could miss
        /// some.
        /// </summary>
        private static void PopulateType(BuilderContext context, NamedTypeDefinition type, ObjectPlanDescriptor planDescriptor)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");

            // Clearing first keeps a repeated population from adding members twice.
            type.Fields.Clear();
            type.Properties.Clear();
            type.Methods.Clear();
            // NestedClasses should not be cleared.

            var planContext = new PlanContext(context, planDescriptor, type);
            
            foreach (var fieldDescriptor in planDescriptor.Fields.Values)
            {
                var fieldDefinition = GetFieldDefinition(planContext, fieldDescriptor);
                type.Fields.Add(fieldDefinition);
            }

            foreach (var propertyDescriptor in planDescriptor.Properties.Values)
            {
                var propertyDefinition = GetPropertyDefinition(planContext, propertyDescriptor);
                type.Properties.Add(propertyDefinition);
                // Accessors must also appear in Methods to be emitted as methods of the type.
                // ResolvedMethod yields the definition that CreatePropertyDefinition built.
                if (propertyDefinition.Getter != null) type.Methods.Add(propertyDefinition.Getter.ResolvedMethod);
                if (propertyDefinition.Setter != null) type.Methods.Add(propertyDefinition.Setter.ResolvedMethod);
            }

            type.Methods.AddRange(planContext.BitHelper.Methods);

            // The constructors come last because their IL stores into fields and calls setters
            // created above.
            BuildModelCtor(planContext, type, planDescriptor);
        }
        
        /// <summary>
        /// Creates a field from its descriptor. Name, type, read-only and static flags are copied,
        /// and visibility is mapped by the context. Fields of kind MetadataKey become literal
        /// constants.
        /// </summary>
        private static FieldDefinition CreateFieldDefinition(PlanContext planContext, ObjectPlanFieldDescriptor fieldDescriptor)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (fieldDescriptor == null) throw new ArgumentNullException("fieldDescriptor");

            var context = planContext.BuilderContext;
            
            var field = new FieldDefinition
            {
                Name = context.Host.NameTable.GetNameFor(fieldDescriptor.Name),
                Type = GetTypeReferenceFromTypeDescriptor(context, fieldDescriptor.TypeDescriptor),
                IsReadOnly = fieldDescriptor.IsReadOnly,
                IsStatic = fieldDescriptor.IsStatic,
                Visibility = context.GetVisibility(fieldDescriptor.Visibility),
                InternFactory = context.Host.InternFactory,
                ContainingTypeDefinition = planContext.ContainingType
            };

            // A metadata key field becomes a compile-time constant whose value is the dimension's
            // metadata key.
            if (fieldDescriptor.DescriptorKind == DescriptorKind.MetadataKey)
            {
                field.IsCompileTimeConstant = true;
                field.CompileTimeValue
                    = new MetadataConstant { Value = fieldDescriptor.Metadata.Key };
            }

            return field;
        }

        /// <summary>
        /// Emits a public instance constructor taking one parameter per indexed value property and
        /// a private static constructor. The instance constructor calls object's constructor,
        /// stores each argument, and then optionally parses a full-path argument. The static
        /// constructor fills the static fields of ObjectId properties.
        /// </summary>
        private static void BuildModelCtor(PlanContext planContext,
            NamedTypeDefinition containingType,
            ObjectPlanDescriptor planDescriptor)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (containingType == null) throw new ArgumentNullException("containingType");
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");

            var context = planContext.BuilderContext;
            var host = context.Host;

            var ctor = new MethodDefinition
            {
                Name = host.NameTable.Ctor,
                CallingConvention = CallingConvention.HasThis,
                IsSpecialName = true,
                IsRuntimeSpecial = true,
                IsCil = true,
                IsHiddenBySignature = true,
                IsAggressivelyInlined = context.IsAggressiveInlining,
                Visibility = TypeMemberVisibility.Public,
                Type = host.PlatformType.SystemVoid,
                InternFactory = context.Host.InternFactory,
                ContainingTypeDefinition = containingType
            };

            // One parameter per entry of IndexedValueProperties, named by the property's
            // constructor parameter name and indexed by the entry's value. The body later picks
            // ctor.Parameters[value] by list position, so the values must run 0..n-1 in
            // enumeration order. Example: {"Region": 0, "Sales": 1} gives ctor(region, sales).
            ctor.Parameters = new ParameterDefinitionCollection
            {
                planDescriptor.IndexedValueProperties.Select(item => new{item, property = planDescriptor.Properties[item.Key]})
                .Select(d => new ParameterDefinition
                {
                    Name = host.NameTable.GetNameFor(d.property.ConstructorParameterName),
                    Type = GetTypeReferenceFromTypeDescriptor(context, d.property.TypeDescriptor),
                    Index = (ushort) d.item.Value,
                    ContainingSignature = ctor
                })
            };

            // Argument 0 of an instance constructor is this, so parameter index i is loaded as
            // argument i+1. The first three use short opcodes. From index 3 on, Ldarg_S takes the
            // parameter definition. Example: index 2 gives Ldarg_3, and index 3 gives Ldarg_S with
            // the fourth parameter.
            Func<int,IParameterDefinition,Operation> ldarg = (index, param) =>
                {                    
                    switch (index)
                    {
                        case 0:
                            return new Operation { OperationCode = OperationCode.Ldarg_1 };
                        case 1:
                            return new Operation { OperationCode = OperationCode.Ldarg_2 };
                        case 2:
                            return new Operation { OperationCode = OperationCode.Ldarg_3 };
                        default:
                            return new Operation {OperationCode = OperationCode.Ldarg_S, Value = param};
                    }
                };

            // Emits the store that consumes this and the value left on the stack. Bit-packed
            // properties must go through their setter so the bits and null flag are set. Plain
            // properties store straight into their backing field with Stfld.
            Func<ObjectPlanPropertyDescriptor, Operation> getvalue =
                property => (property.IsBitNullable || property.IsBitBoolean)
                    ? new Operation { OperationCode = OperationCode.Call, Value = GetPropertyDefinition(planContext, property).Setter }
                    : new Operation { OperationCode = OperationCode.Stfld, Value = GetFieldDefinition(planContext, property.FieldDescriptor) };

            // When FullPathFields is set, the source argument is parsed into a process step
            // sequence, converted with AsReadOnly, and stored into the result property. This
            // yields operations only when the source key is among the indexed value properties.
            // Stack trace: this, argument, sequence from the parse call, read-only collection,
            // then store.
            Func<IEnumerable<IOperation>> processFields = () => planDescriptor.FullPathFields == null
                ? Enumerable.Empty<Operation>()
                : from source in planDescriptor.IndexedValueProperties
                  where source.Key == planDescriptor.FullPathFields.SourceField
                  let property = planDescriptor.Properties.FirstOrDefault(p => p.Key == planDescriptor.FullPathFields.ResultField)
                  from operation in new OperationCollection
                                        {
                                            { OperationCode.Ldarg_0},
                                            ldarg(source.Value, ctor.Parameters[source.Value]),
                                            { OperationCode.Call, context.ProcessStepSequenceParseMethod },
                                            { OperationCode.Callvirt, context.ProcessStepSequenceAsReadOnlyMethod },
                                            getvalue(property.Value),                                            
                                        }
                  select operation;

            // The body calls object's constructor, then runs one Ldarg_0/ldarg/store triple per
            // indexed property, then the optional full-path operations, then Ret.
            ctor.Body = new MethodBody
            {
                MaxStack = 8,
                MethodDefinition = ctor,
                Operations = new OperationCollection
                {                    
                    { OperationCode.Ldarg_0 },
                    { OperationCode.Call,  CallCtor(context, host.PlatformType.SystemObject) },
                    planDescriptor.IndexedValueProperties.Select(item => new{item, property = planDescriptor.Properties[item.Key]})
                    .Select(d => new OperationCollection
                        {
                            { OperationCode.Ldarg_0 },
                            ldarg(d.item.Value, ctor.Parameters[d.item.Value]),
                            getvalue(d.property)
                        }).SelectMany(operation => operation),
                    processFields().Select(operation => operation),
                    { OperationCode.Ret }
                }
            };

            // Added after PopulateType's members, so the constructors follow fields, accessors and
            // bit-helper methods in Methods.
            containingType.Methods.Add(ctor);
            
            // The static constructor is private and static with the default calling convention. It
            // is added even when no ObjectId property exists, in which case its body is only Ret.
            var cctor = new MethodDefinition
            {
                Name = host.NameTable.Cctor,
                CallingConvention = CallingConvention.Default,
                IsSpecialName = true,
                IsRuntimeSpecial = true,
                IsCil = true,
                IsHiddenBySignature = true,
                IsStatic = true,
                IsAggressivelyInlined = context.IsAggressiveInlining,
                Visibility = TypeMemberVisibility.Private,
                Type = host.PlatformType.SystemVoid,
                InternFactory = context.Host.InternFactory,
                ContainingTypeDefinition = containingType
            };

            // Chooses the shortest constant opcode. Values 0 to 8 have dedicated forms, and
            // anything else, negatives included, uses Ldc_I4 with the value. Example: an
            // ObjectType whose numeric value is 3 gives Ldc_I4_3, and 12 gives Ldc_I4 12.
            Func<int,Operation> ldc_i4 = value => {
                switch (value) {
                    case 0:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_0 };
                    case 1:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_1 };
                    case 2:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_2 };
                    case 3:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_3 };
                    case 4:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_4 };
                    case 5:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_5 };
                    case 6:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_6 };
                    case 7:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_7 };
                    case 8:
                        return new Operation { OperationCode = OperationCode.Ldc_I4_8 };
                    default:
                        return new Operation { OperationCode = OperationCode.Ldc_I4, Value = value };
                }
            };

            // For each ObjectId property, the body pushes the Guid text and creates a Guid from
            // it. It then pushes the name and the ObjectType as an int, creates an ObjectId from
            // those three values, and stores it in the property's static field with Stsfld. The
            // field must therefore be static.
            cctor.Body = new MethodBody
            {
                MaxStack = 8,
                MethodDefinition = cctor,
                Operations = new OperationCollection
                {                    
                    planDescriptor.Properties.Values.Where(d => d.DescriptorKind == DescriptorKind.ObjectId)
                        .Select(item => new OperationCollection()
                        {
                            { OperationCode.Ldstr, item.ObjectId.Id.ToString() },
                            { OperationCode.Newobj, CallCtor(context, context.SystemGuid, false,context.Host.PlatformType.SystemString)},
                            { OperationCode.Ldstr, item.ObjectId.Name },                            
                            ldc_i4((int)item.ObjectId.ObjectType),
                            { OperationCode.Newobj, CallCtor(context, context.DataProcessingObjectIdType, false,context.SystemGuid, context.Host.PlatformType.SystemString, context.DataProcessingObjectTypeType) },
                            { OperationCode.Stsfld, GetFieldDefinition(planContext, item.FieldDescriptor) },
                        }).SelectMany(operation => operation),
                    { OperationCode.Ret }
                }
                
            };
                // The static constructor is appended after the instance constructor.
                containingType.Methods.Add(cctor);
        }
        
        /// <summary>
        /// Creates a public property with a getter and, unless it is a plain read-only property, a
        /// private setter. Bit-packed properties always get a setter, even when read-only, because
        /// the constructor assigns them through it. Example: a read-only bit boolean still receives
        /// set_Name. A read-only plain property gets none and is assigned by Stfld.
        /// </summary>
        private static PropertyDefinition CreatePropertyDefinition(PlanContext planContext, ObjectPlanPropertyDescriptor propertyDescriptor)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");

            var context = planContext.BuilderContext;
            var type = GetTypeReferenceFromTypeDescriptor(context, propertyDescriptor.TypeDescriptor);
            var containingType = planContext.ContainingType;
            var propertyName = propertyDescriptor.Name;
            var propertyIsVirtual = propertyDescriptor.IsVirtual;
            var propertyIsStatic = propertyDescriptor.IsStatic;

            // Virtual getters are also new-slot and sealed, so they start a new slot that cannot
            // be overridden. Static properties use the default calling convention with no this.
            var getter = new MethodDefinition
            {
                Name = context.Host.NameTable.GetNameFor(PropertyGetterNamePrefix + propertyName),
                Parameters = new List<IParameterDefinition>(),
                CallingConvention = propertyIsStatic ? CallingConvention.Default : CallingConvention.HasThis,
                IsSpecialName = true,
                IsCil = true,
                IsHiddenBySignature = true,
                IsVirtual = propertyIsVirtual,
                IsNewSlot = propertyIsVirtual,
                IsSealed = propertyIsVirtual,
                IsStatic = propertyIsStatic,
                IsAggressivelyInlined = context.IsAggressiveInlining,
                Visibility = TypeMemberVisibility.Public,
                Type = type,
                InternFactory = context.Host.InternFactory,
                ContainingTypeDefinition = containingType,
                Attributes = new List<ICustomAttribute>(1) { CreateDebuggerStepThroughAttribute(context) }
            };

            getter.Body = CreateGetterBody(planContext, propertyDescriptor, getter);

            MethodDefinition setter = null;
            // Skips the setter only when the property is read-only and neither bit-nullable nor
            // bit-boolean.
            if (!(propertyDescriptor.IsReadOnly && !propertyDescriptor.IsBitNullable && !propertyDescriptor.IsBitBoolean))
            {
                setter = new MethodDefinition
                {
                    Name = context.Host.NameTable.GetNameFor(PropertySetterNamePrefix + propertyName),
                    Parameters = new List<IParameterDefinition>(),
                    CallingConvention = propertyIsStatic ? CallingConvention.Default : CallingConvention.HasThis,
                    IsSpecialName = true,
                    IsCil = true,
                    IsHiddenBySignature = true,
                    IsVirtual = propertyIsVirtual,
                    IsNewSlot = propertyIsVirtual,
                    IsSealed = propertyIsVirtual,
                    IsStatic = propertyIsStatic,
                    IsAggressivelyInlined = context.IsAggressiveInlining,
                    Visibility = TypeMemberVisibility.Private,
                    Type = context.Host.PlatformType.SystemVoid,
                    InternFactory = context.Host.InternFactory,
                    ContainingTypeDefinition = containingType,
                    Attributes = new List<ICustomAttribute>()
                };
                // The setter's single parameter is named "value" and has the property's type.
                var parameter = new ParameterDefinition
                {
                    Type = type,
                    Name = context.Host.NameTable.value,
                    ContainingSignature = setter
                };
                setter.Parameters.Add(parameter);
                
                setter.Body = CreateSetterBody(planContext, propertyDescriptor, setter);
            }

            // Attributes depend on the descriptor kind and on the plan the context was created
            // for.
            var attributes = GetPropertyAttributes(planContext, propertyDescriptor, planContext.ObjectPlan);
            // Accessors lists the getter and, when present, the setter, with nulls dropped by
            // GetAccessors.
            var result = new PropertyDefinition
            {
                Name = context.Host.NameTable.GetNameFor(propertyName),
                Type = type,
                Parameters = new List<IParameterDefinition>(),
                Visibility = TypeMemberVisibility.Public,
                Getter = getter,
                Setter = setter,
                Accessors = GetAccessors(getter, setter),
                ContainingTypeDefinition = containingType,
                Attributes = new List<ICustomAttribute>(attributes)
            };

            return result;
        }

        /// <summary>
        /// Filters out the missing setter so Accessors holds only real methods.
        /// </summary>
        private static List<IMethodReference> GetAccessors(params IMethodReference[] methods)
        {
            return methods.Where(method => method != null).ToList();
        }

        /// <summary>
        /// Bit-nullable properties need a null-flag check. The bit-boolean case is handled inside
        /// each of the two bodies.
        /// </summary>
        private static MethodBody CreateGetterBody(PlanContext planContext,
            ObjectPlanPropertyDescriptor propertyDescriptor, MethodDefinition method)
        {
            return !propertyDescriptor.IsBitNullable
                ? FieldGetterBody(planContext, propertyDescriptor, method)
                : FieldNullableGetterBody(planContext, propertyDescriptor, method);
        }

        /// <summary>
        /// Mirrors CreateGetterBody: a plain or bit-boolean store, or a store that also records the
        /// null flag.
        /// </summary>
        private static MethodBody CreateSetterBody(PlanContext planContext, ObjectPlanPropertyDescriptor propertyDescriptor, MethodDefinition method)
        {
            return !propertyDescriptor.IsBitNullable
                ? FieldSetterBody(planContext, propertyDescriptor, method)
                : FieldNullableSetterBody(planContext, propertyDescriptor, method);
        }

        /// <summary>
        /// A bit-boolean property calls the bit helper's getter with this and its bit index.
        /// Otherwise the field is loaded, instance or static, passed through a local and returned.
        /// </summary>
        private static MethodBody FieldGetterBody(
            PlanContext planContext, ObjectPlanPropertyDescriptor propertyDescriptor, IMethodDefinition method)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");
            if (method == null) throw new ArgumentNullException("method");

            var field = GetFieldDefinition(planContext, propertyDescriptor.FieldDescriptor);

            if (propertyDescriptor.IsBitBoolean)
            {
                // The helper getter reads one bit from the field that packs the booleans. The
                // index selects the bit.
                var bitGetterMethod = planContext.BitHelper.GetBoolGetterMethod(field);
                return new MethodBody
                {
                    LocalVariables = new LocalDefinitionCollection { { field.Type, method } },
                    MaxStack = 8,
                    MethodDefinition = method,
                    Operations = new OperationCollection
                    {
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, propertyDescriptor.BitBooleanIndex },
                        { OperationCode.Call, bitGetterMethod },
                        { OperationCode.Ret }
                    }
                };
            }
            
            // The query over a one-element range yields one Ldarg_0 for an instance field and
            // nothing for a static field. Ldfld or Ldsfld is then chosen to match.
            return new MethodBody
            {
                LocalVariables = new LocalDefinitionCollection { { field.Type, method } }, // Set local for value type
                MaxStack = 1, // MaxStack value is the maximum number of items that are pushed onto the execution stack at any one time
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    from dummy in Enumerable.Range(0, 1)
                    where !field.IsStatic
                    select new Operation {OperationCode = OperationCode.Ldarg_0},
                    { field.IsStatic ? OperationCode.Ldsfld : OperationCode.Ldfld, field},
                    { OperationCode.Stloc_0 },
                    { OperationCode.Ldloc_0 },
                    { OperationCode.Ret }                    
                }
            };
        }

        /// <summary>
        /// The store mirrors the getter. Example: for an instance field the sequence is Ldarg_0
        /// (this), Ldarg_1 (value), Stfld. For a static field there is no this, so the value is
        /// argument 0 and the sequence is Ldarg_0, Stsfld.
        /// </summary>
        private static MethodBody FieldSetterBody(PlanContext planContext,
            ObjectPlanPropertyDescriptor propertyDescriptor,
            IMethodDefinition method)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");
            if (method == null) throw new ArgumentNullException("method");
            
            var field = GetFieldDefinition(planContext, propertyDescriptor.FieldDescriptor);
            
            if (propertyDescriptor.IsBitBoolean)
            {
                // The helper setter receives this, the bit index and the new value, and updates
                // that bit in the packed field.
                var bitSetterMethod = planContext.BitHelper.GetBoolSetterMethod(field);
                var index = propertyDescriptor.BitBooleanIndex;
                return new MethodBody
                {
                    LocalVariables = new LocalDefinitionCollection { { field.Type, method } },
                    MaxStack = 8,
                    MethodDefinition = method,
                    Operations = new OperationCollection
                    {
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, index },                        
                        { OperationCode.Ldarg,  method.Parameters.First() },
                        { OperationCode.Call, bitSetterMethod },
                        { OperationCode.Ret }
                    }
                };
            }

            return new MethodBody
            {
                LocalVariables = new LocalDefinitionCollection { { field.Type, method } }, // Set local for value type
                MaxStack = 8,
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    from dummy in Enumerable.Range(0, 1)
                    where !field.IsStatic
                    select new Operation { OperationCode = OperationCode.Ldarg_0 },
                    { field.IsStatic ? OperationCode.Ldarg_0 : OperationCode.Ldarg_1 },
                    { field.IsStatic ? OperationCode.Stsfld : OperationCode.Stfld, field},
                    { OperationCode.Ret }
                }
            };
        }

        /// <summary>
        /// Reads the null-flag bit at BitNullableIndex, which the setter writes from HasValue. When
        /// the flag is set, the value (a bit or a field) is wrapped with the Nullable constructor.
        /// Otherwise initobj on the local yields an empty Nullable. A property marked bit-nullable
        /// without a BitNullableField throws ArgumentException.
        /// </summary>
        private static MethodBody FieldNullableGetterBody(
            PlanContext planContext,
            ObjectPlanPropertyDescriptor propertyDescriptor,
            IMethodDefinition method)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");
            if (method == null) throw new ArgumentNullException("method");
            if (propertyDescriptor.BitNullableField == null) throw new ArgumentException("propertyDescriptor.BitNullableField == null");
            
            var field = GetFieldDefinition(planContext, propertyDescriptor.FieldDescriptor);
            var bitHelper = planContext.BitHelper;
            var type = GetTypeReferenceFromTypeDescriptor(planContext.BuilderContext, propertyDescriptor.TypeDescriptor);
            var ctor = bitHelper.GetNullableConstructor(type);
            var locals = new LocalDefinitionCollection { { type, method } };
            var bitNullableField = GetFieldDefinition(planContext, propertyDescriptor.BitNullableField);
            var bitNullableMethod = bitHelper.GetBoolGetterMethod(bitNullableField);

            // For a bit-boolean, both the value and its null flag live in packed bits, read at
            // BitBooleanIndex and BitNullableIndex.
            if (propertyDescriptor.IsBitBoolean)
            {
                var bitMethod = bitHelper.GetBoolGetterMethod(field);
                // The Brfalse_S operand is a fixed literal rather than a label, so it must land on
                // the Ldloca_S that starts the empty-value path. Changing any operation before
                // that point means recomputing it.
                return new MethodBody
                {
                    LocalVariables = locals,
                    MaxStack = 8,
                    MethodDefinition = method,
                    Operations = new OperationCollection
                    {
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, propertyDescriptor.BitNullableIndex },
                        { OperationCode.Call, bitNullableMethod },
                        { OperationCode.Brfalse_S, 30u },
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, propertyDescriptor.BitBooleanIndex },
                        { OperationCode.Call, bitMethod },
                        { OperationCode.Newobj, ctor },
                        { OperationCode.Ret },
                        { OperationCode.Ldloca_S, locals.First() },
                        { OperationCode.Initobj, type },
                        { OperationCode.Ldloc_0 },
                        { OperationCode.Ret },
                    }
                };
            }

            // The plain-field variant. Its branch literal differs from the bit-boolean one because
            // a different sequence of operations precedes the empty-value path.
            return new MethodBody
            {
                LocalVariables = locals,
                MaxStack = 8,
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    { OperationCode.Ldarg_0 },
                    { OperationCode.Ldc_I4, propertyDescriptor.BitNullableIndex },
                    { OperationCode.Call, bitNullableMethod },
                    { OperationCode.Brfalse_S, 25u },
                    { OperationCode.Ldarg_0 },
                    { OperationCode.Ldfld,  field },
                    { OperationCode.Newobj, ctor },
                    { OperationCode.Ret },
                    { OperationCode.Ldloca_S, locals.First() },
                    { OperationCode.Initobj, type },
                    { OperationCode.Ldloc_0 },
                    { OperationCode.Ret }
                }
            };
        }

        /// <summary>
        /// Stores HasValue into the null-flag bit, then, only when it is true, unwraps the argument
        /// with Value and stores it as a bit or into the field. Assigning null leaves the old
        /// stored value as it is. The getter ignores it because the flag is now false.
        /// </summary>
        private static MethodBody FieldNullableSetterBody(
            PlanContext planContext,
            ObjectPlanPropertyDescriptor propertyDescriptor,
            IMethodDefinition method)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");
            if (method == null) throw new ArgumentNullException("method");
            if (propertyDescriptor.BitNullableField == null) throw new ArgumentException("propertyDescriptor.BitNullableField == null");
            
            var field = GetFieldDefinition(planContext, propertyDescriptor.FieldDescriptor);
            var bitHelper = planContext.BitHelper;
            var context = planContext.BuilderContext;
            var type = GetTypeReferenceFromTypeDescriptor(context, propertyDescriptor.TypeDescriptor);
            var bitNullableField = GetFieldDefinition(planContext, propertyDescriptor.BitNullableField);
            var bitNullableMethod = bitHelper.GetBoolSetterMethod(bitNullableField);
            var hasValueMethod = bitHelper.GetNullableHasValueMethod(type);
            var getValueMethod = bitHelper.GetNullableValueMethod(type);

            // Bit-boolean variant: the unwrapped value goes to the bit helper's setter at
            // BitBooleanIndex instead of a field.
            if (propertyDescriptor.IsBitBoolean)
            {
                var bitMethod = bitHelper.GetBoolSetterMethod(field);
                // The bool local holds HasValue, so it is computed once and used both as the flag
                // value and as the branch condition.
                return new MethodBody
                {
                    LocalVariables = new LocalDefinitionCollection { { context.TypeKindBool, method } },
                    MaxStack = 8,
                    MethodDefinition = method,
                    Operations = new OperationCollection
                    {
                        { OperationCode.Ldarga_S, method.Parameters.First()},
                        { OperationCode.Call, hasValueMethod},
                        { OperationCode.Stloc_0},
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, propertyDescriptor.BitNullableIndex },
                        { OperationCode.Ldloc_0},
                        { OperationCode.Call, bitNullableMethod },
                        { OperationCode.Ldloc_0},
                        { OperationCode.Brfalse_S, 41u },
                        { OperationCode.Ldarg_0 },
                        { OperationCode.Ldc_I4, propertyDescriptor.BitBooleanIndex },
                        { OperationCode.Ldarga_S, method.Parameters.First()},
                        { OperationCode.Call, getValueMethod},
                        { OperationCode.Call, bitMethod },
                        { OperationCode.Ret }
                    }
                };
            }

            // Plain-field variant. Its branch literal is tied to this sequence the same way as in
            // the getter.
            return new MethodBody
            {
                LocalVariables = new LocalDefinitionCollection { { context.TypeKindBool, method } },
                MaxStack = 8,
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    { OperationCode.Ldarga_S, method.Parameters.First()},
                    { OperationCode.Call, hasValueMethod},
                    { OperationCode.Stloc_0},
                    { OperationCode.Ldarg_0 },
                    { OperationCode.Ldc_I4, propertyDescriptor.BitNullableIndex },
                    { OperationCode.Ldloc_0},
                    { OperationCode.Call, bitNullableMethod },
                    { OperationCode.Ldloc_0},
                    { OperationCode.Brfalse_S, 36u },
                    { OperationCode.Ldarg_0 },
                    { OperationCode.Ldarga_S, method.Parameters.First()},
                    { OperationCode.Call, getValueMethod},
                    { OperationCode.Stfld, field},
                    { OperationCode.Ret }
                }
            };
        }
        
        /// <summary>
        /// ObjectId properties get no attributes, and process path or step collections get a single
        /// marker. Every other property is treated as a dimension. It gets a dimension attribute
        /// and its database name, then optionally row time and optimization attributes, then metric
        /// attributes for Value dimensions, and finally process property links.
        /// </summary>
        private static IEnumerable<ICustomAttribute> GetPropertyAttributes(PlanContext planContext, ObjectPlanPropertyDescriptor propertyDescriptor, ObjectPlanDescriptor planDescriptor)
        {
            if (planContext == null) throw new ArgumentNullException("planContext");
            if (propertyDescriptor == null) throw new ArgumentNullException("propertyDescriptor");
            if (planDescriptor == null) throw new ArgumentNullException("planDescriptor");

            var context = planContext.BuilderContext;

            if (propertyDescriptor.DescriptorKind == DescriptorKind.ObjectId)
                return Enumerable.Empty<ICustomAttribute>();

            if (propertyDescriptor.DescriptorKind == DescriptorKind.ProcessPathCollection)
                return Sequence.Single<ICustomAttribute>(CreateProcessPathAttribute(context));

            if (propertyDescriptor.DescriptorKind == DescriptorKind.ProcessStepCollection)
                return Sequence.Single<ICustomAttribute>(CreateProcessStepAttribute(context));
            

            var dimension = propertyDescriptor.Metadata;
            var dimensionPlan = propertyDescriptor.DimensionPlan;

            // The dimension index is looked up by the property's Name in IndexedValueProperties,
            // while the constructor code uses that dictionary's keys to index Properties.
            // Dimension properties must therefore appear there under a key equal to their name.
            var attributes = new List<ICustomAttribute>
            {
                CreateDimensionAttribute(
                    context,
                    dimension,
                    propertyDescriptor.DimensionPlan,
                    planDescriptor.IndexedValueProperties[propertyDescriptor.Name]),

                CreateDbNameAttribute(context, dimension.DbName)
            };

            // Example: a property whose descriptor sets IsRowTime gets isCustom false. A property
            // that is a time field only because the plan's TimeFields contains its dimension key
            // gets isCustom true.
            if (propertyDescriptor.IsRowTime || (dimensionPlan != null
                && planDescriptor.Plan.TimeFields.Contains(dimensionPlan.Key)))
                attributes.Add(CreateRowTimeAttribute(context, propertyDescriptor.IsRowTime == false));

            // The empty optimization is skipped by reference comparison. A non-empty plan may
            // still yield null from CreateDimensionOptimizationAttribute, so that result is
            // checked too.
            if (dimensionPlan != null && dimensionPlan.Optimization != DimensionOptimizationPlan.Empty)
            {
                var optimizationAttribute
                    = CreateDimensionOptimizationAttribute(context, dimensionPlan.Optimization, dimension.Type);
                if (optimizationAttribute != null)
                    attributes.Add(optimizationAttribute);
            }

            // Value dimensions also carry their metric's object id and aggregation, so the
            // descriptor must supply a Metric for them.
            if (dimension.Kind == DimensionPurpose.Value)
            {
                attributes.Add(CreateObjectIdAttribute(context, propertyDescriptor.Metric.ObjectId));
                attributes.Add(CreateMetricAggregationAttribute(context, propertyDescriptor.Metric));
            }

            // Only process properties whose process object is among the class's linked processes
            // become attributes. Others on the dimension are ignored.
            var linkedProcessAttributes = from processProperty in dimension.ProcessProperties
                                          where planDescriptor.LinkedProcesses.Contains(processProperty.ObjectId)
                                          select CreateDimensionProcessPropertyAttributeAttribute(context, processProperty);
            attributes.AddRange(linkedProcessAttributes);
            
            return attributes;
        }

        #endregion
    }
}
