// Part of the Microsoft.Cci stand-in: a method or constructor of a loaded assembly, backed by
// System.Reflection.MethodBase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Cci
{
	internal sealed class ReflectedMethodDefinition : IMethodDefinition
	{
		public ReflectedMethodDefinition(IMetadataHost host, MethodBase method)
		{
			Host = host ?? throw new ArgumentNullException(nameof(host));
			Method = method ?? throw new ArgumentNullException(nameof(method));
			Name = host.NameTable.GetNameFor(method.Name);
		}

		public IMetadataHost Host { get; }

		public MethodBase Method { get; }

		public IName Name { get; }

		public ITypeReference ContainingType => ReflectedTypeDefinition.Create(Host, Method.DeclaringType);

		public ITypeReference Type
		{
			get
			{
				var info = Method as MethodInfo;
				return info == null ? Host.PlatformType.SystemVoid : (ITypeReference)ReflectedTypeDefinition.Create(Host, info.ReturnType);
			}
		}

		public bool IsStatic => Method.IsStatic;

		public IEnumerable<IParameterDefinition> Parameters
		{
			get { return Method.GetParameters().Select(parameter => (IParameterDefinition)new ReflectedParameter(Host, parameter)).ToList(); }
		}

		public IMethodDefinition ResolvedMethod => this;

		public override string ToString()
		{
			return Method.DeclaringType + "." + Method.Name;
		}

		private sealed class ReflectedParameter : IParameterDefinition
		{
			public ReflectedParameter(IMetadataHost host, ParameterInfo parameter)
			{
				Name = host.NameTable.GetNameFor(parameter.Name);
				Type = ReflectedTypeDefinition.Create(host, parameter.ParameterType);
				Index = (ushort)parameter.Position;
			}

			public IName Name { get; }

			public ITypeReference Type { get; }

			public ushort Index { get; }
		}
	}
}
