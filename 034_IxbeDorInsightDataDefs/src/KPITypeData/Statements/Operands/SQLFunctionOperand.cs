/*
 * Models a call to a named SQL function whose arguments are each filled by a math expression.
 * Arguments holds the argument names and ArgumentsStatements holds one expression per name at the
 * same index. The constructors create an empty placeholder expression for each argument,
 * AddArgumentsStatements replaces chosen placeholders with expressions that wrap a given operand,
 * and Defined reports whether every argument expression is complete. Representation renders the
 * call signature from the argument names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
  [Serializable]
  [DataContract]
  public class SQLFunctionOperand : FunctionOperand
  {
    /// <summary>
    /// Throws if name is missing from definitions, and leaves the value type at its default.
    /// </summary>
    public SQLFunctionOperand(Dictionary<string, SQLFunctionDefinition> definitions, string name)
      : this(definitions[name].Arguments, default(ETypeKind))
    {
      Name = name;
    }

    public SQLFunctionOperand(IEnumerable<string> arguments, ETypeKind valueType)
    {
      foreach (var argument in arguments)
      {
        // A variadic argument such as "values..." is stored as the bare "..." marker.
        if (argument.EndsWith("..."))
        {
          Arguments.Add("...");
        }
        else
        {
          Arguments.Add(argument);
        }
      }

      ValueType = valueType;
      // Runs after Arguments is filled, because it creates one placeholder per argument.
      CreateStatements();
    }

    public SQLFunctionOperand()
    {
    }

    private void CreateStatements()
    {
      var ret = new List<BaseStatement>();
      foreach (string arg in Arguments)
        ret.Add(new MathExpression());
      ArgumentsStatements = ret;
    }

		public override object Clone() {
			// The constructor first builds fresh placeholders, which are then replaced by clones
			// of the current argument expressions.
			IEnumerable<string> usingArguments = Arguments.Select(string.Copy).ToList();
			IEnumerable<BaseStatement> usingStatements = ArgumentsStatements.Select(statement => statement.Clone() as BaseStatement).ToList();

			return new SQLFunctionOperand(usingArguments, ValueType) { Name = Name, ArgumentsStatements = usingStatements.ToList() };
		}

    public SQLFunctionOperand CloneFunction()
    {
      return (SQLFunctionOperand)Clone();
    }

    public override EOperandType OperandType
    {
      get { return EOperandType.SQLFunction; }
    }

    [XmlIgnore]
    public override bool Defined
    {
      // The fold starts at true, so a function with no arguments counts as defined.
      get { return ArgumentsStatements.Aggregate(true, (current, statement) => current & statement.Defined); }
    }

    /// <summary>
    /// Operands match argument positions by index, so there must be no more operands than
    /// arguments. A null operand keeps the existing expression at its position.
    /// </summary>
    public SQLFunctionOperand AddArgumentsStatements(params BaseOperand[] operands)
    {
      for (int i = 0; i < operands.Length; i++)
      {
        var operand = operands[i];

        if (operand != null)
        {
          string namedArg = Arguments[i];
          var mathExp = new MathExpression(namedArg, false);
					mathExp.ExpressionElements.Add(operand);
          ArgumentsStatements[i] = mathExp;
        }
      }

      return this;
    }

    public override string Representation
    {
      get
      {
        var stringBuilder = new StringBuilder(Name);
        stringBuilder.Append("(");
        foreach (string argument in Arguments)
        {
          stringBuilder.Append(argument);
          if (Arguments[Arguments.Count - 1] != argument)
            stringBuilder.Append(", ");
        }

        stringBuilder.Append(")");
        return stringBuilder.ToString();
      }
    }

    public override void Accept(IStatementVisitor visitor)
    {
      visitor.Visit(this);
    }
  }
}
