/*
 * Generates CIL instance methods that read and write single bits of an integer flag field on one
 * containing type, and resolves members of System.Nullable<T> bound to given instantiations. The
 * two public Get*Method calls create a getter or setter the first time a flag field is named and
 * return the cached definition afterwards, keyed by the field's name. Methods exposes everything
 * created so far, so a caller can attach the generated methods to the containing type once all
 * flag fields have been requested. The Nullable<T> definition is found once in the constructor and
 * shared by the three Nullable lookups.
 */
using Microsoft.Cci;
using Microsoft.Cci.Immutable;
using Microsoft.Cci.MutableCodeModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node.ModelBuilder
{
    internal sealed class BitOptimizationBuilder
    {
        /// <summary>
        /// Prefixed to the flag field's name to form the generated method name, so each flag field
        /// gets its own GetBit_/SetBit_ pair.
        /// </summary>
        const string GetBitFlagMethodName = "GetBit_";
        const string SetBitFlagMethodName = "SetBit_";
        /// <summary>
        /// Namespace/TypeName for Nullable(T) type.
        /// </summary>
        const string NullableTypeName = "System.Nullable";
        const string GetHasValueMethod = "get_HasValue";
        const string GetValueMethod = "get_Value";

        public BitOptimizationBuilder(BuilderContext context, ITypeDefinition containingType)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (containingType == null)
            {
                throw new ArgumentNullException("containingType");
            }

            this.Context = context;
            this.ContainingType = containingType;
            this.GetterMethods = new Dictionary<string, IMethodDefinition>();
            this.SetterMethods = new Dictionary<string, IMethodDefinition>();

            var nullableAssembly = context.Host.LoadAssembly(context.Host.CoreAssemblySymbolicIdentity);
            // The generic parameter count of 1 selects the open Nullable`1 definition in the core
            // assembly, which the Nullable lookups later bind to concrete instantiations.
            this.NullableType = UnitHelper.FindType(context.Host.NameTable, nullableAssembly, NullableTypeName, 1);
        }

        BuilderContext Context { get; set; }
        ITypeDefinition ContainingType { get; set; }
        IDictionary<string, IMethodDefinition> GetterMethods { get; set; }
        IDictionary<string, IMethodDefinition> SetterMethods { get; set; }

        /// <summary>
        /// Concat is lazy, so enumerating this after more Get*Method calls also yields the methods
        /// those calls created.
        /// </summary>
        public IEnumerable<IMethodDefinition> Methods { get
            {
                return GetterMethods.Values.Concat(SetterMethods.Values);
            } }

        /// <summary>
        /// Gets or creates a method containing bit flags getter implementation.
        /// </summary>
        public IMethodDefinition GetBoolGetterMethod(IFieldReference flagField)
        {
            if (flagField == null)
            {
                throw new ArgumentNullException("flagField");
            }

            IMethodDefinition method;
            // The cache is keyed only by the field's name, so asking again for the same flag field
            // returns the same definition rather than adding a second method with the same name.
            if (!GetterMethods.TryGetValue(flagField.Name.Value, out method))
            {
                method = CreateGetterBoolMethod(flagField);
                GetterMethods.Add(flagField.Name.Value, method);
            }
            return method;
        }

        /// <summary>
        /// Creates a method containing bit flags getter implementation.
        /// </summary>
        private IMethodDefinition CreateGetterBoolMethod(IFieldReference flagField)
        {
            if (flagField == null)
            {
                throw new ArgumentNullException("flagField");
            }

            var method = new MethodDefinition();
            method.Name = Context.Host.NameTable.GetNameFor(GetBitFlagMethodName + flagField.Name.Value);
            method.CallingConvention = CallingConvention.HasThis;
            method.IsSpecialName = false;
            method.IsRuntimeSpecial = false;
            // HasThis makes argument 0 the instance, so the body's Ldarg_0 loads the object that
            // owns the flag field and Ldarg_1 is the index parameter.
            method.IsCil = true;
            method.IsHiddenBySignature = true;
            method.IsAggressivelyInlined = this.Context.IsAggressiveInlining;
            method.Visibility = TypeMemberVisibility.Public;
            method.Type = Context.Host.PlatformType.SystemBoolean;
            method.InternFactory = Context.Host.InternFactory;
            method.ContainingTypeDefinition = ContainingType;
            // The index is used as a bit mask, not a bit position: passing 4 tests bit 2.
            method.Parameters = new ParameterDefinitionCollection
            {
                {
                    Context.Host.PlatformType.SystemInt32,
                    Context.Host.NameTable.GetNameFor("index")
                }
            };
            method.Body = new MethodBody
            {
                MaxStack = 8,
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    // (flags & index) != 0
                    { OperationCode.Ldarg_0, null },
                    { OperationCode.Ldfld, flagField },
                    { OperationCode.Ldarg_1, null },
                    { OperationCode.And, null },
                    { OperationCode.Ldc_I4_0, null },
                    { OperationCode.Ceq, null },
                    { OperationCode.Ldc_I4_0, null },
                    { OperationCode.Ceq, null },

                    // return
                    { OperationCode.Ret, null },
                }
            };
            return method;
        }

        /// <summary>
        /// Gets or creates a method containing bit flags setter implementation.
        /// </summary>
        public IMethodDefinition GetBoolSetterMethod(IFieldReference flagField)
        {
            if (flagField == null)
            {
                throw new ArgumentNullException("flagField");
            }

            IMethodDefinition method;
            // Same caching by field name as the getter, kept in a separate dictionary so a field
            // can have both a getter and a setter under one key.
            if (!SetterMethods.TryGetValue(flagField.Name.Value, out method))
            {
                method = CreateSetterBoolMethod(flagField);
                SetterMethods.Add(flagField.Name.Value, method);
            }
            return method;
        }

        /// <summary>
        /// Creates a method containing bit flags setter implementation.
        /// </summary>
        private IMethodDefinition CreateSetterBoolMethod(IFieldReference flagField)
        {
            if (flagField == null)
            {
                throw new ArgumentNullException("flagField");
            }

            var method = new MethodDefinition();
            method.Name = Context.Host.NameTable.GetNameFor(SetBitFlagMethodName + flagField.Name.Value);
            method.CallingConvention = CallingConvention.HasThis;
            method.IsSpecialName = false;
            method.IsRuntimeSpecial = false;
            method.IsCil = true;
            method.IsHiddenBySignature = true;
            // Uses the same builder-wide inlining setting as the getter, so both accessors of a
            // flag behave alike.
            method.IsAggressivelyInlined = this.Context.IsAggressiveInlining;
            method.Visibility = TypeMemberVisibility.Public;
            method.Type = Context.Host.PlatformType.SystemVoid;
            method.InternFactory = Context.Host.InternFactory;
            method.ContainingTypeDefinition = ContainingType;
            method.Parameters = new ParameterDefinitionCollection
            {
                {
                    Context.Host.PlatformType.SystemInt32,
                    Context.Host.NameTable.GetNameFor("index")
                },
                {
                    Context.Host.PlatformType.SystemBoolean,
                    Context.Host.NameTable.GetNameFor("val")
                },
            };
            method.Body = new MethodBody
            {
                MaxStack = 8,
                MethodDefinition = method,
                Operations = new OperationCollection
                {
                    // if (val) goto set
                    { OperationCode.Ldarg_0, null },
                    { OperationCode.Ldarg_2, null },
                    { OperationCode.Brtrue_S, 15u },

                    // flags & ~index
                    { OperationCode.Ldarg_0, null },
                    { OperationCode.Ldfld, flagField }, // load flags
                    { OperationCode.Ldarg_1, null },
                    { OperationCode.Not, null },
                    { OperationCode.And, null },
                    { OperationCode.Br_S, 23u },

                    // flags | index
                    { OperationCode.Ldarg_0, null },
                    { OperationCode.Ldfld, flagField }, // load flags
                    { OperationCode.Ldarg_1, null },
                    { OperationCode.Or, null },

                    // Set Flags:
                    { OperationCode.Stfld, flagField }, // store flags

                    { OperationCode.Ret, null },
                }
            };
            return method;
        }

        /// <summary>
        /// Reference to Nullable(T) type.
        /// </summary>
        INamedTypeDefinition NullableType { get; set; }
        
        public ISpecializedMethodReference GetNullableConstructor(ITypeReference nullableType)
        {
            // Searches the open Nullable<T> members for the constructor and binds it to the given
            // instantiation, so the returned reference targets, for example, Nullable<int> rather
            // than Nullable<T>.
            var ctor = NullableType.Methods.FirstOrDefault(m => m.Name == Context.Host.NameTable.Ctor);
            return new SpecializedMethodReference(nullableType, ctor, this.Context.Host.InternFactory);
        }

        public IMethodReference GetNullableHasValueMethod(ITypeReference nullableType)
        {
            // The local named ctor holds the get_HasValue accessor here, found by its metadata
            // name on the open definition.
            var ctor = NullableType.Methods.FirstOrDefault(
                m => m.Name == Context.Host.NameTable.GetNameFor(GetHasValueMethod));

            return new SpecializedMethodReference(
                nullableType,
                ctor, 
                this.Context.Host.InternFactory);
        }

        public ISpecializedMethodReference GetNullableValueMethod(ITypeReference nullableType)
        {
            // Looks up the get_Value accessor the same way and specializes it to the caller's
            // Nullable instantiation.
            var ctor = NullableType.Methods.FirstOrDefault(
                m => m.Name == Context.Host.NameTable.GetNameFor(GetValueMethod));

            return new SpecializedMethodReference(
                nullableType,
                ctor,
                this.Context.Host.InternFactory);
        }
    }
}
