using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  public sealed partial class RFunctionExpression
  {
    private const string FunctionName = "R_FUNCTION";

    /// <summary>
    /// Arguments are the data arguments followed by the value arguments; the data count marks
    /// where the values start.
    /// </summary>
    private RFunctionExpression(ObjectId objectId, ObjectId? modelId, IReadOnlyCollection<ObjectExpression> dataArguments, IReadOnlyCollection<ObjectExpression> valueArguments, MetadataType type)
        : base(FunctionName, dataArguments.Concat(valueArguments), type)
    {
      this.objectId = objectId;
      this.modelId = modelId;
      dataArgumentsCount = dataArguments.Count;
    }
  }
}
