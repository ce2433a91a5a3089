// Stand-in for Microsoft.Cci.MutableCodeModel.Operation (CCI MutableMetadataModel): one IL
// operation and its operand.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class Operation : IOperation
	{
		public OperationCode OperationCode { get; set; }

		public object Value { get; set; }

		public uint Offset { get; set; }

		public ILocation Location { get; set; }

		public override string ToString()
		{
			return OperationCode + (Value == null ? string.Empty : " " + Value);
		}
	}
}
