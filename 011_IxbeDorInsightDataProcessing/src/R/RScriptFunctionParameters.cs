using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// Inputs of one R function calculated by a script: its code, argument values, optional stored
    /// model and where the result goes.
    /// </summary>
    internal sealed class RScriptFunctionParameters
    {
        public Guid FunctionId { get; set; }

        public string Script { get; set; }

        /// <summary>
        /// Value argument id mapped to the value it gets in the script.
        /// </summary>
        public ItemDictionary<string, object> ValueArguments { get; } = new ItemDictionary<string, object>();

        /// <summary>
        /// Name of the R variable the function reads its model from.
        /// </summary>
        public string ModelVariableName { get; set; }

        /// <summary>
        /// Name of the variable the model was saved from when it was generated.
        /// </summary>
        public string ModelSourceVariableName { get; set; }

        /// <summary>
        /// The stored model the function uses; null when it uses none.
        /// </summary>
        public ObjectId? ModelId { get; set; }

        public bool HasModel => ModelId != null;

        /// <summary>
        /// The R variable holding the function's output.
        /// </summary>
        public DimensionItem ResultVariable { get; set; }

        /// <summary>
        /// The column the result is written to.
        /// </summary>
        public SqlColumn ResultColumn { get; set; }

        /// <summary>
        /// The type the result must have at each stage.
        /// </summary>
        public IDictionary<RFunctionStage, MetadataType> ResultTypes { get; } = new Dictionary<RFunctionStage, MetadataType>();
    }
}
