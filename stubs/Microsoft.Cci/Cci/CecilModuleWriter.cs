// Part of the Microsoft.Cci stand-in: what CCI's PeWriter does for a mutable assembly, done with
// Mono.Cecil: types (nested ones inside their containers), fields (constants too), methods with
// their IL, properties and custom attributes, then the PE image written to a stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using TypeAttributes = Mono.Cecil.TypeAttributes;
using FieldAttributes = Mono.Cecil.FieldAttributes;
using MethodAttributes = Mono.Cecil.MethodAttributes;
using MethodImplAttributes = Mono.Cecil.MethodImplAttributes;
using PropertyAttributes = Mono.Cecil.PropertyAttributes;
using ParameterAttributes = Mono.Cecil.ParameterAttributes;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Cecil = Mono.Cecil;
using CecilOpCode = Mono.Cecil.Cil.OpCode;
using CecilOpCodes = Mono.Cecil.Cil.OpCodes;
using Mutable = Microsoft.Cci.MutableCodeModel;

namespace Microsoft.Cci
{
	internal sealed class CecilModuleWriter
	{
		private const string ModuleTypeName = "<Module>";

		private static readonly Dictionary<ushort, CecilOpCode> OpCodesByValue = typeof(CecilOpCodes)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Where(field => field.FieldType == typeof(CecilOpCode))
			.Select(field => (CecilOpCode)field.GetValue(null))
			.GroupBy(code => (ushort)code.Value)
			.ToDictionary(group => group.Key, group => group.First());

		private readonly Mutable.Assembly assembly;
		private readonly Dictionary<ITypeDefinition, TypeDefinition> types = new Dictionary<ITypeDefinition, TypeDefinition>();
		private readonly Dictionary<IFieldDefinition, Cecil.FieldDefinition> fields = new Dictionary<IFieldDefinition, Cecil.FieldDefinition>();
		private readonly Dictionary<IMethodDefinition, Cecil.MethodDefinition> methods = new Dictionary<IMethodDefinition, Cecil.MethodDefinition>();
		private ModuleDefinition module;

		public CecilModuleWriter(Mutable.Assembly assembly)
		{
			this.assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
		}

		/// <summary>
		/// Unlike CCI's PeWriter, this writes no entry point, no assembly-level custom attributes
		/// and no resources.
		/// </summary>
		public void Write(Stream stream)
		{
			var name = assembly.Name?.Value ?? throw new InvalidOperationException("The assembly has no name.");
			var moduleName = assembly.ModuleName?.Value ?? name;
			var kind = assembly.Kind == ModuleKind.ConsoleApplication ? Cecil.ModuleKind.Console
				: assembly.Kind == ModuleKind.WindowsApplication ? Cecil.ModuleKind.Windows
				: Cecil.ModuleKind.Dll;
			// The metadata always targets the .NET 4 runtime, whatever target runtime version the
			// assembly itself carries; CCI's writer takes that version from the module.
			var definition = AssemblyDefinition.CreateAssembly(
				new AssemblyNameDefinition(name, assembly.Version ?? new Version(0, 0, 0, 0)) { Culture = assembly.Culture ?? string.Empty },
				kind == Cecil.ModuleKind.Dll && !moduleName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? moduleName + ".dll" : moduleName,
				new ModuleParameters { Kind = kind, Runtime = TargetRuntime.Net_4_0, AssemblyResolver = new LoadedAssemblyResolver() });
			module = definition.MainModule;

			var modelTypes = assembly.AllTypes.OfType<Mutable.NamedTypeDefinition>()
				.Where(type => !(type is Mutable.NamespaceTypeDefinition && type.Name?.Value == ModuleTypeName))
				.ToList();

			// Types first (containers before what they hold), so every signature can refer to them.
			foreach (var type in modelTypes)
			{
				DefineType(type);
			}

			foreach (var type in modelTypes)
			{
				DefineMembers(type);
			}

			foreach (var type in modelTypes)
			{
				WriteBodiesAndAttributes(type);
			}

			definition.Write(stream);
		}

		#region Types

		private TypeDefinition DefineType(Mutable.NamedTypeDefinition type)
		{
			if (types.TryGetValue(type, out var existing))
			{
				return existing;
			}

			// Every type is written with auto layout and ANSI strings and without generic
			// parameters, whereas CCI's writer takes the layout, the string format and the generic
			// parameters from the type definition.
			var attributes = TypeAttributes.AutoLayout | TypeAttributes.AnsiClass;
			if (!type.IsClass && !type.IsValueType) attributes |= TypeAttributes.Interface | TypeAttributes.Abstract;
			if (type.IsSealed) attributes |= TypeAttributes.Sealed;
			if (type.IsAbstract) attributes |= TypeAttributes.Abstract;
			if (type.IsStatic) attributes |= TypeAttributes.Abstract | TypeAttributes.Sealed;

			TypeDefinition result;
			if (type is Mutable.NestedTypeDefinition nested)
			{
				attributes |= GetNestedVisibility(nested.Visibility);
				var container = nested.ContainingTypeDefinition as Mutable.NamedTypeDefinition
					?? throw new NotSupportedException("The container of nested type " + type + " is not being built.");
				var containerDefinition = DefineType(container);
				result = new TypeDefinition(string.Empty, type.Name.Value, attributes);
				types.Add(type, result);
				containerDefinition.NestedTypes.Add(result);
			}
			else
			{
				var namespaceType = (Mutable.NamespaceTypeDefinition)type;
				attributes |= namespaceType.IsPublic ? TypeAttributes.Public : TypeAttributes.NotPublic;
				result = new TypeDefinition(TypeHelper.GetNamespaceName(namespaceType.ContainingUnitNamespace), type.Name.Value, attributes);
				types.Add(type, result);
				module.Types.Add(result);
			}

			return result;
		}

		private static TypeAttributes GetNestedVisibility(TypeMemberVisibility visibility)
		{
			switch (visibility)
			{
				case TypeMemberVisibility.Public: return TypeAttributes.NestedPublic;
				case TypeMemberVisibility.Assembly: return TypeAttributes.NestedAssembly;
				case TypeMemberVisibility.Family: return TypeAttributes.NestedFamily;
				case TypeMemberVisibility.FamilyAndAssembly: return TypeAttributes.NestedFamANDAssem;
				case TypeMemberVisibility.FamilyOrAssembly: return TypeAttributes.NestedFamORAssem;
				default: return TypeAttributes.NestedPrivate;
			}
		}

		private void DefineMembers(Mutable.NamedTypeDefinition type)
		{
			var definition = types[type];
			// Only the base class is set here. Implemented interfaces, events and explicit method
			// overrides are not written, though CCI's writer emits them.
			var baseClass = type.BaseClasses.FirstOrDefault();
			definition.BaseType = baseClass == null ? null : Import(baseClass);

			foreach (var field in type.Fields.OfType<Mutable.FieldDefinition>())
			{
				definition.Fields.Add(DefineField(field));
			}

			foreach (var method in type.Methods.OfType<Mutable.MethodDefinition>())
			{
				if (!methods.ContainsKey(method))
				{
					definition.Methods.Add(DefineMethod(method));
				}
			}

			foreach (var property in type.Properties.OfType<Mutable.PropertyDefinition>())
			{
				var result = new Cecil.PropertyDefinition(property.Name.Value, PropertyAttributes.None, Import(property.Type));
				result.GetMethod = GetDefinedMethod(property.Getter);
				result.SetMethod = GetDefinedMethod(property.Setter);
				result.HasThis = !((result.GetMethod ?? result.SetMethod)?.IsStatic ?? false);
				definition.Properties.Add(result);
			}
		}

		private Cecil.MethodDefinition GetDefinedMethod(IMethodReference method)
		{
			if (method == null)
			{
				return null;
			}

			if (method.ResolvedMethod is Mutable.MethodDefinition definition && methods.TryGetValue(definition, out var result))
			{
				return result;
			}

			throw new NotSupportedException("Accessor " + method.Name?.Value + " is not a method of its type.");
		}

		private Cecil.FieldDefinition DefineField(Mutable.FieldDefinition field)
		{
			var attributes = GetFieldVisibility(field.Visibility);
			if (field.IsStatic) attributes |= FieldAttributes.Static;
			// Of the field flags, only visibility, static, init-only and literal are set.
			// Special-name and runtime-special flags, field offsets, marshalling and the field's
			// custom attributes are not written, unlike CCI's writer.
			if (field.IsReadOnly && !field.IsCompileTimeConstant) attributes |= FieldAttributes.InitOnly;
			if (field.IsCompileTimeConstant) attributes |= FieldAttributes.Literal | FieldAttributes.Static | FieldAttributes.HasDefault;

			var result = new Cecil.FieldDefinition(field.Name.Value, attributes, Import(field.Type));
			if (field.IsCompileTimeConstant)
			{
				result.Constant = field.CompileTimeValue?.Value;
			}

			fields.Add(field, result);
			return result;
		}

		private static FieldAttributes GetFieldVisibility(TypeMemberVisibility visibility)
		{
			switch (visibility)
			{
				case TypeMemberVisibility.Public: return FieldAttributes.Public;
				case TypeMemberVisibility.Assembly: return FieldAttributes.Assembly;
				case TypeMemberVisibility.Family: return FieldAttributes.Family;
				case TypeMemberVisibility.FamilyAndAssembly: return FieldAttributes.FamANDAssem;
				case TypeMemberVisibility.FamilyOrAssembly: return FieldAttributes.FamORAssem;
				default: return FieldAttributes.Private;
			}
		}

		private static MethodAttributes GetMethodVisibility(TypeMemberVisibility visibility)
		{
			switch (visibility)
			{
				case TypeMemberVisibility.Public: return MethodAttributes.Public;
				case TypeMemberVisibility.Assembly: return MethodAttributes.Assembly;
				case TypeMemberVisibility.Family: return MethodAttributes.Family;
				case TypeMemberVisibility.FamilyAndAssembly: return MethodAttributes.FamANDAssem;
				case TypeMemberVisibility.FamilyOrAssembly: return MethodAttributes.FamORAssem;
				default: return MethodAttributes.Private;
			}
		}

		private Cecil.MethodDefinition DefineMethod(Mutable.MethodDefinition method)
		{
			var attributes = GetMethodVisibility(method.Visibility);
			if (method.IsStatic) attributes |= MethodAttributes.Static;
			if (method.IsVirtual) attributes |= MethodAttributes.Virtual;
			if (method.IsNewSlot) attributes |= MethodAttributes.NewSlot;
			if (method.IsSealed) attributes |= MethodAttributes.Final;
			if (method.IsAbstract) attributes |= MethodAttributes.Abstract;
			if (method.IsSpecialName) attributes |= MethodAttributes.SpecialName;
			if (method.IsRuntimeSpecial) attributes |= MethodAttributes.RTSpecialName;
			if (method.IsHiddenBySignature) attributes |= MethodAttributes.HideBySig;

			var result = new Cecil.MethodDefinition(method.Name.Value, attributes, Import(method.Type ?? throw new InvalidOperationException("Method " + method + " has no return type.")));
			result.ImplAttributes = MethodImplAttributes.Managed | (method.IsCil ? MethodImplAttributes.IL : MethodImplAttributes.Runtime);
			if (method.IsAggressivelyInlined) result.ImplAttributes |= MethodImplAttributes.AggressiveInlining;
			result.HasThis = !method.IsStatic;

			// Every parameter gets no flags, no default value and no custom attributes. The method
			// gets no generic parameters and no return-value attributes; CCI's writer keeps all of
			// these.
			foreach (var parameter in method.Parameters)
			{
				result.Parameters.Add(new Cecil.ParameterDefinition(parameter.Name?.Value, ParameterAttributes.None, Import(parameter.Type)));
			}

			methods.Add(method, result);
			return result;
		}

		#endregion

		#region Bodies and attributes

		private void WriteBodiesAndAttributes(Mutable.NamedTypeDefinition type)
		{
			var definition = types[type];
			AddAttributes(definition.CustomAttributes, type.Attributes);

			foreach (var method in type.Methods.OfType<Mutable.MethodDefinition>())
			{
				var result = methods[method];
				AddAttributes(result.CustomAttributes, method.Attributes);
				if (method.Body != null && result.Body.Instructions.Count == 0)
				{
					WriteBody(method, result);
				}
			}

			foreach (var property in type.Properties.OfType<Mutable.PropertyDefinition>())
			{
				var result = definition.Properties.First(item => item.Name == property.Name.Value);
				AddAttributes(result.CustomAttributes, property.Attributes);
			}
		}

		/// <summary>
		/// The body's exception-handling regions (try, catch, finally, filter) are not copied into
		/// the Cecil body, unlike CCI's writer, which emits them with the IL.
		/// </summary>
		private void WriteBody(Mutable.MethodDefinition method, Cecil.MethodDefinition result)
		{
			var body = result.Body;
			var locals = new Dictionary<ILocalDefinition, VariableDefinition>();
			foreach (var local in method.Body.LocalVariables)
			{
				var variable = new VariableDefinition(Import(local.Type));
				locals.Add(local, variable);
				body.Variables.Add(variable);
			}

			body.InitLocals = body.Variables.Count > 0;
			body.MaxStackSize = method.Body.MaxStack;

			// CCI gives branch targets as IL offsets of the operations as written, so the offsets are
			// laid out first from each operation's encoded size.
			var operations = method.Body.Operations.Where(operation => operation != null).ToList();
			var instructions = new List<Instruction>(operations.Count);
			var byOffset = new Dictionary<uint, Instruction>();
			uint offset = 0;
			foreach (var operation in operations)
			{
				if (!OpCodesByValue.TryGetValue((ushort)operation.OperationCode, out var code))
				{
					throw new NotSupportedException("Operation " + operation.OperationCode + " is not supported.");
				}

				var instruction = Instruction.Create(CecilOpCodes.Nop);
				instruction.OpCode = code;
				instructions.Add(instruction);
				byOffset[offset] = instruction;
				offset += (uint)GetSize(code);
			}

			var parameters = method.Parameters.ToList();
			for (var index = 0; index < operations.Count; index++)
			{
				instructions[index].Operand = GetOperand(operations[index], instructions[index].OpCode, byOffset, parameters, result, locals);
				body.Instructions.Add(instructions[index]);
			}
		}

		private static int GetSize(CecilOpCode code)
		{
			var size = code.Size;
			switch (code.OperandType)
			{
				case OperandType.InlineNone:
					return size;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
				case OperandType.ShortInlineArg:
					return size + 1;
				case OperandType.InlineVar:
				case OperandType.InlineArg:
					return size + 2;
				case OperandType.InlineI8:
				case OperandType.InlineR:
					return size + 8;
				default:
					return size + 4;
			}
		}

		private object GetOperand(IOperation operation, CecilOpCode code, IDictionary<uint, Instruction> byOffset,
			IList<IParameterDefinition> parameters, Cecil.MethodDefinition method, IDictionary<ILocalDefinition, VariableDefinition> locals)
		{
			var value = operation.Value;
			switch (code.OperandType)
			{
				case OperandType.InlineNone:
					return null;
				case OperandType.ShortInlineBrTarget:
				case OperandType.InlineBrTarget:
					var target = Convert.ToUInt32(value);
					if (!byOffset.TryGetValue(target, out var instruction))
					{
						throw new InvalidOperationException("Branch target " + target + " of " + method.FullName + " is not an operation's offset.");
					}

					return instruction;
				case OperandType.ShortInlineI:
					return code == CecilOpCodes.Ldc_I4_S ? (object)Convert.ToSByte(value) : Convert.ToByte(value);
				case OperandType.InlineI:
					return Convert.ToInt32(value);
				case OperandType.InlineI8:
					return Convert.ToInt64(value);
				case OperandType.ShortInlineR:
					return Convert.ToSingle(value);
				case OperandType.InlineR:
					return Convert.ToDouble(value);
				case OperandType.InlineString:
					return (string)value;
				case OperandType.ShortInlineArg:
				case OperandType.InlineArg:
					var parameter = value as IParameterDefinition;
					var index = parameter == null ? Convert.ToInt32(value) : parameters.IndexOf(parameter);
					if (index < 0)
					{
						index = parameter.Index;
					}

					return method.Parameters[index];
				case OperandType.ShortInlineVar:
				case OperandType.InlineVar:
					return value is ILocalDefinition local ? locals[local] : method.Body.Variables[Convert.ToInt32(value)];
				case OperandType.InlineField:
					return ImportField((IFieldReference)value);
				case OperandType.InlineMethod:
					return ImportMethod((IMethodReference)value);
				case OperandType.InlineType:
					return Import((ITypeReference)value);
				case OperandType.InlineTok:
					switch (value)
					{
						case ITypeReference type: return Import(type);
						case IFieldReference field: return ImportField(field);
						case IMethodReference reference: return ImportMethod(reference);
					}

					break;
			}

			throw new NotSupportedException("Operand of " + operation.OperationCode + " is not supported.");
		}

		/// <summary>
		/// Only positional constructor arguments are copied; named field and property arguments of
		/// an attribute are dropped, where CCI's writer writes them.
		/// </summary>
		private void AddAttributes(ICollection<Cecil.CustomAttribute> target, IEnumerable<ICustomAttribute> attributes)
		{
			if (attributes == null)
			{
				return;
			}

			foreach (var attribute in attributes.Where(item => item != null))
			{
				var constructor = ImportMethod(attribute.Constructor);
				var result = new Cecil.CustomAttribute(constructor);
				var arguments = (attribute.Arguments ?? Enumerable.Empty<IMetadataExpression>()).ToList();
				for (var index = 0; index < arguments.Count; index++)
				{
					// The blob is laid out by the constructor's parameter types, as the metadata
					// format defines it.
					var type = index < constructor.Parameters.Count ? constructor.Parameters[index].ParameterType : Import(arguments[index].Type);
					result.ConstructorArguments.Add(new CustomAttributeArgument(type, GetAttributeValue(type, arguments[index])));
				}

				target.Add(result);
			}
		}

		/// <summary>
		/// An argument that is neither a typeof nor a constant, such as an array, is written as
		/// null, where CCI's writer encodes its elements.
		/// </summary>
		private object GetAttributeValue(TypeReference type, IMetadataExpression expression)
		{
			if (expression is IMetadataTypeOf typeOf)
			{
				return Import(typeOf.TypeToGet);
			}

			var value = (expression as IMetadataConstant)?.Value;
			if (value == null)
			{
				return null;
			}

			var typeCode = GetPrimitiveTypeCode(type);
			if (typeCode == TypeCode.Empty && type.IsValueType)
			{
				// An enumeration: its value goes in as the underlying type.
				var definition = type.Resolve();
				var underlying = definition?.Fields.FirstOrDefault(field => !field.IsStatic)?.FieldType;
				typeCode = underlying == null ? TypeCode.Int32 : GetPrimitiveTypeCode(underlying);
			}

			if (typeCode == TypeCode.Empty || typeCode == TypeCode.Object)
			{
				return value;
			}

			return value is Enum ? Convert.ChangeType(Convert.ToInt64(value), typeCode) : Convert.ChangeType(value, typeCode);
		}

		private static TypeCode GetPrimitiveTypeCode(TypeReference type)
		{
			if (type.Namespace != "System" || type.DeclaringType != null)
			{
				return TypeCode.Empty;
			}

			switch (type.Name)
			{
				case "Boolean": return TypeCode.Boolean;
				case "Char": return TypeCode.Char;
				case "SByte": return TypeCode.SByte;
				case "Byte": return TypeCode.Byte;
				case "Int16": return TypeCode.Int16;
				case "UInt16": return TypeCode.UInt16;
				case "Int32": return TypeCode.Int32;
				case "UInt32": return TypeCode.UInt32;
				case "Int64": return TypeCode.Int64;
				case "UInt64": return TypeCode.UInt64;
				case "Single": return TypeCode.Single;
				case "Double": return TypeCode.Double;
				case "String": return TypeCode.String;
				case "Object": return TypeCode.Object;
				default: return TypeCode.Empty;
			}
		}

		#endregion

		#region References

		private TypeReference Import(ITypeReference type)
		{
			switch (type)
			{
				case null:
					throw new ArgumentNullException(nameof(type));
				case Mutable.NamedTypeDefinition definition:
					if (types.TryGetValue(definition, out var result))
					{
						return result;
					}

					throw new NotSupportedException("Type " + definition + " is not in the assembly being written.");
				case ReflectedTypeDefinition reflected:
					return module.ImportReference(reflected.Type);
				case INamespaceTypeReference namespaceType:
					return ImportNamespaceType(namespaceType);
				case IGenericTypeInstanceReference instance:
					var generic = new GenericInstanceType(Import(instance.GenericType));
					foreach (var argument in instance.GenericArguments)
					{
						generic.GenericArguments.Add(Import(argument));
					}

					return generic;
				// Any array reference becomes a single-dimension, zero-based vector whatever its
				// rank, where CCI's writer keeps the rank and bounds.
				case IArrayTypeReference array:
					return new ArrayType(Import(array.ElementType));
				default:
					throw new NotSupportedException("Type reference " + type.GetType().Name + " is not supported.");
			}
		}

		private TypeReference ImportNamespaceType(INamespaceTypeReference type)
		{
			var ns = TypeHelper.GetNamespaceName(type.ContainingUnitNamespace);
			var name = Immutable.NamespaceTypeReference.GetMangledName(type);
			var unit = TypeHelper.GetUnit(type.ContainingUnitNamespace);

			if (unit == assembly || unit is Mutable.Assembly)
			{
				var local = types.Values.FirstOrDefault(item => item.DeclaringType == null && item.Namespace == ns && item.Name == name);
				if (local != null)
				{
					return local;
				}
			}

			var identity = (unit as IAssemblyReference)?.AssemblyIdentity;
			if (identity != null)
			{
				// The type of a loaded assembly is imported through reflection, which gives Cecil its
				// exact scope, value-type flag and generic parameters.
				var reflectionAssembly = MetadataReaderHost.FindAssembly(identity);
				var reflectionType = reflectionAssembly.GetType(string.IsNullOrEmpty(ns) ? name : ns + "." + name, false);
				if (reflectionType != null)
				{
					return module.ImportReference(reflectionType);
				}

				var scope = new AssemblyNameReference(identity.Name.Value, identity.Version)
				{
					Culture = identity.Culture,
					PublicKeyToken = identity.PublicKeyToken.ToArray()
				};
				var reference = new TypeReference(ns, name, module, scope, type.IsValueType);
				for (var index = 0; index < type.GenericParameterCount; index++)
				{
					reference.GenericParameters.Add(new GenericParameter(reference));
				}

				return reference;
			}

			throw new NotSupportedException("Type " + ns + "." + name + " has no assembly.");
		}

		/// <summary>
		/// Only fields defined in the assembly being written resolve. A field of another assembly
		/// throws NotSupportedException here, where CCI's writer emits a member reference.
		/// </summary>
		private FieldReference ImportField(IFieldReference field)
		{
			if (field is IFieldDefinition definition && fields.TryGetValue(definition, out var result))
			{
				return result;
			}

			throw new NotSupportedException("Field " + field?.Name?.Value + " is not in the assembly being written.");
		}

		private Cecil.MethodReference ImportMethod(IMethodReference method)
		{
			switch (method)
			{
				case null:
					throw new ArgumentNullException(nameof(method));
				case Mutable.MethodDefinition definition:
					if (methods.TryGetValue(definition, out var defined))
					{
						return defined;
					}

					throw new NotSupportedException("Method " + definition + " is not in the assembly being written.");
				case ReflectedMethodDefinition reflected:
					return module.ImportReference(reflected.Method);
				case ISpecializedMethodReference specialized:
					// The generic definition's method, called on the given instance: its signature
					// stays in terms of the type's generic parameters.
					var open = ImportMethod(specialized.UnspecializedVersion ?? throw new InvalidOperationException("A specialized method reference has no method."));
					var closed = new Cecil.MethodReference(open.Name, open.ReturnType, Import(specialized.ContainingType))
					{
						HasThis = open.HasThis,
						ExplicitThis = open.ExplicitThis,
						CallingConvention = open.CallingConvention
					};
					foreach (var parameter in open.Parameters)
					{
						closed.Parameters.Add(new Cecil.ParameterDefinition(parameter.ParameterType));
					}

					return closed;
				case MethodReference reference:
					var result = new Cecil.MethodReference(reference.Name.Value, Import(reference.Type), Import(reference.ContainingType))
					{
						HasThis = (reference.CallingConvention & CallingConvention.HasThis) != 0,
						ExplicitThis = (reference.CallingConvention & CallingConvention.ExplicitThis) != 0
					};
					foreach (var parameterType in reference.ParameterTypes)
					{
						result.Parameters.Add(new Cecil.ParameterDefinition(Import(parameterType)));
					}

					return result;
				default:
					throw new NotSupportedException("Method reference " + method.GetType().Name + " is not supported.");
			}
		}

		#endregion

		/// <summary>
		/// Resolves referenced assemblies (for enumeration types in attribute blobs) from the
		/// assemblies loaded in the application domain, then from their folders.
		/// </summary>
		private sealed class LoadedAssemblyResolver : DefaultAssemblyResolver
		{
			public LoadedAssemblyResolver()
			{
				foreach (var directory in AppDomain.CurrentDomain.GetAssemblies()
					.Where(item => !item.IsDynamic && !string.IsNullOrEmpty(item.Location))
					.Select(item => Path.GetDirectoryName(item.Location))
					.Distinct())
				{
					AddSearchDirectory(directory);
				}
			}

			public override AssemblyDefinition Resolve(AssemblyNameReference name)
			{
				var loaded = AppDomain.CurrentDomain.GetAssemblies()
					.FirstOrDefault(item => !item.IsDynamic && !string.IsNullOrEmpty(item.Location) && item.GetName().Name == name.Name);
				return loaded != null ? AssemblyDefinition.ReadAssembly(loaded.Location, new ReaderParameters { AssemblyResolver = this }) : base.Resolve(name);
			}
		}
	}
}
