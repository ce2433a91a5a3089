// Stand-in for Microsoft.Cci.MutableCodeModel.CustomAttribute (CCI MutableMetadataModel): a custom
// attribute: constructor and positional arguments.
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class CustomAttribute : ICustomAttribute
	{
		public CustomAttribute()
		{
			Arguments = new List<IMetadataExpression>();
		}

		public IMethodReference Constructor { get; set; }

		public List<IMetadataExpression> Arguments { get; set; }

		IEnumerable<IMetadataExpression> ICustomAttribute.Arguments => Arguments;
	}
}
