using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
    /// <summary>
    /// Source text templates of the generated row mapper classes (BaseCodeGenerator,
    /// BaseFieldsMappingDelegatesGenerator); placeholders are written "&lt;Name&gt;".
    /// </summary>
    public static class CodeTemplate
    {
        /// <summary>
        /// Namespaces the generated classes import.
        /// </summary>
        public static readonly IEnumerable<string> RecordMapperClassUsings = new[]
        {
            "System",
            "System.Collections.Generic",
            "System.Linq",
            "IxbeDor.Insight.Common",
            "IxbeDor.Insight.Common.TypeUtils",
            "IxbeDor.Insight.Common.TypeUtils.KPITypes",
            "IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation",
            "IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation",
            "IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions"
        };

        /// <summary>
        /// A class deriving from BaseEventMapperGeneratedClass: MapData fills the record values
        /// (&lt;DataSize&gt; slots) from the query row realEventData.
        /// </summary>
        public static string DataRowMapperClassCodeTemplate()
        {
            return
@"<Using>
namespace <Namespace>
{
    public class <ClassName> : BaseEventMapperGeneratedClass
    {
        private static readonly Guid _recordId = <RealEventTypeId>;
        <Field>

        public <ClassName>()
        {
            <Init>
        }

        public override Guid RecordId
        {
            get { return _recordId; }
        }

        public override object MapData(object[] realEventData)
        {
            object[] data = new object[<DataSize>];
<DataDefenitionCode>
            return data;
        }

<EventMappingFunctions>
    }
}
";
        }

        /// <summary>
        /// A function returning one field of the query row.
        /// </summary>
        public static string GetFieldValueFunctionName(ElementMapper mapper)
        {
            return "FieldValue" + Index(mapper.IndexInQuery);
        }

        public static string GetFieldValueWithOffsetFunctionTemplate(int fieldIndex)
        {
            return string.Format(
@"        private static object <FunctionName>(object[] data)
        {{
            return data[{0}];
        }}

", fieldIndex);
        }

        /// <summary>
        /// A function computing a derived (transformed) record value from the query row; its
        /// result is the value itself, not an Operand.
        /// </summary>
        public static string TranfromationDelegateFunctionName(ElementMapper mapper)
        {
            return "Transformation" + Index(mapper.IndexInRecord);
        }

        public const string TransformationDelegateFunctionTemplate =
@"        private object <FunctionName>(object[] data)
        {
            DateTime moment = DateTime.Now;
            <AddExpressions>
            object __value = <Expressions>;
            Operand __operand = __value as Operand;
            return __operand != null ? __operand.Value : __value;
        }

";

        private static string Index(int index)
        {
            return index < 0 ? "_" + (-index) : index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
