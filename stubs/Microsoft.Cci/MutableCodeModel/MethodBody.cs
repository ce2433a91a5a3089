// Stand-in for Microsoft.Cci.MutableCodeModel.MethodBody (CCI MutableMetadataModel): the IL of a
// method being built, as operations (branch operands are IL offsets), locals and max stack.
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class MethodBody : IMethodBody
	{
		public MethodBody()
		{
			Operations = new List<IOperation>();
			LocalVariables = new List<ILocalDefinition>();
		}

		public IMethodDefinition MethodDefinition { get; set; }

		public List<IOperation> Operations { get; set; }

		public List<ILocalDefinition> LocalVariables { get; set; }

		public ushort MaxStack { get; set; }

		public bool LocalsAreZeroed { get; set; } = true;

		IEnumerable<IOperation> IMethodBody.Operations => Operations;

		IEnumerable<ILocalDefinition> IMethodBody.LocalVariables => LocalVariables;
	}
}
