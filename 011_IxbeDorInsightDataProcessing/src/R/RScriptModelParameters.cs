using System;

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// Inputs of an R model generation: the variable holding the model and what the stored model
    /// is recorded with.
    /// </summary>
    internal sealed class RScriptModelParameters
    {
        public RScriptModelParameters(string variableName, ObjectId modelId)
        {
            if (string.IsNullOrEmpty(variableName))
            {
                throw new ArgumentNullException(nameof(variableName));
            }

            VariableName = variableName;
            ModelId = modelId;
        }

        /// <summary>
        /// Name of the R variable the script leaves the model in.
        /// </summary>
        public string VariableName { get; }

        public ObjectId ModelId { get; }

        /// <summary>
        /// The range of the data the model was generated from.
        /// </summary>
        public DateTimeRange DateTimeRange { get; set; }

        public DateTime GenerationTime { get; set; }

        public string UserName { get; set; }
    }
}
