/*
 * An immutable description of one R function call: the function id, the column and types that
 * receive its result, the data columns it reads and the constant values passed to it.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.R
{
    public sealed class RFunctionMapping
    {
        public RFunctionMapping(ObjectId functionId, string resultColumnDbName, MetadataType resultDimensionType,
            MetadataType derivedFieldType, IEnumerable<string> dataArgumentColumnNames, IEnumerable<object> valueArguments)
        {
            // Only the result column name is validated, and an empty name also raises
            // ArgumentNullException. The two argument sequences are handed to ToReadOnlyList
            // unchecked.
            if (string.IsNullOrEmpty(resultColumnDbName))
            {
                throw new ArgumentNullException(nameof(resultColumnDbName));
            }

            FunctionId = functionId;
            ResultColumnDbName = resultColumnDbName;
            ResultDimensionType = resultDimensionType;
            DerivedFieldType = derivedFieldType;
            DataArgumentColumnDbNames = dataArgumentColumnNames.ToReadOnlyList();
            ValueArguments = valueArguments.ToReadOnlyList();
        }

        public ObjectId FunctionId { get; }

        public string ResultColumnDbName { get; }

        public MetadataType ResultDimensionType { get; }

        public MetadataType DerivedFieldType { get; }

        public IReadOnlyList<string> DataArgumentColumnDbNames { get; }

        public IReadOnlyList<object> ValueArguments { get; }
    }
}
