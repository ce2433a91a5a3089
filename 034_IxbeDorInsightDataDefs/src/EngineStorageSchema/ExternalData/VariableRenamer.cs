/*
 * Makes the names introduced by new-variable operands unique during a visit by appending a number
 * to a name already seen. Every name, whether original or generated, stays in the instance's set,
 * so one instance keeps checking names across everything it visits.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// The renamer class.
    /// </summary>
    public class VariableRenamer : DataDefs.KPITypeData.StatementVisitors.StatementVisitorBase
    {
        public override void Visit(DataDefs.KPITypeData.Statements.Operands.NewVariableOperand newVariableOperand)
        {
            if (_variableNames.Contains(newVariableOperand.Name))
            {
                newVariableOperand.Name = GenerateName(newVariableOperand.Name);
            }
            _variableNames.Add(newVariableOperand.Name);
        }

        /// <summary>
        /// Tries suffixes 1, 2, … until one is free. For example, with "x" and "x1" taken, "x"
        /// becomes "x2".
        /// </summary>
        private string GenerateName(string name)
        {
            string generatedName;
            int number = 1;
            do
            {
                generatedName = name + number++;
            }
            while (_variableNames.Contains(generatedName));
            return generatedName;
        }

        private HashSet<string> _variableNames = new HashSet<string>();
    }
}
