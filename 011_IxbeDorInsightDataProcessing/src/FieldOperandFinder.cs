namespace IxbeDor.Insight.DataProcessing
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using IxbeDor.Insight.DataDefs;
  using IxbeDor.Insight.DataDefs.DocumentModels;
  using IxbeDor.Insight.DataDefs.EventMapper;
  using IxbeDor.Insight.DataDefs.KPITypeData;
  using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
  using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
  using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

  /// <summary> Class for find <see cref="FieldOperand"/> in given statement.</summary>
  public sealed class FieldOperandFinder
  {
    /// <summary>Initializes a new instance of the <see cref="FieldOperandFinder"/> class.</summary>
    /// <param name="acceptOperand"> A function to accept <see cref="FieldOperand"/>. </param>
    public FieldOperandFinder(Action<FieldOperand> acceptOperand = null)
    {
      // The callback may be null; Find then only reports whether any field was found.
      this.AcceptOperand = acceptOperand;
    }

    private Action<FieldOperand> AcceptOperand { get; }

    /// <summary>Finds the specified document.</summary>
    /// <param name="document">The document.</param>
    /// <param name="expression">The expression.</param>
    /// <returns>Value that indicates if some <see cref="FieldOperand"/> was found.</returns>
    public bool Find(IDBMappingDocument document, BaseStatement expression)
    {
      if (document == null)
      {
        throw new ArgumentNullException("document");
      }

      if (expression == null)
      {
        throw new ArgumentNullException("expression");
      }

      // Keys pair field id with table alias, so the same field under two aliases counts twice, and
      // a repeat of the same pair is skipped.
      HashSet<Tuple<string, string>> hash = new HashSet<Tuple<string, string>>();
      HashSet<Tuple<string, string>> visitedDerived = new HashSet<Tuple<string, string>>();
      StatementVisitor finder = new StatementVisitor();
      finder.EventOperandAction = fieldOperand =>
      {
        Tuple<string, string> key = Tuple.Create(fieldOperand.FieldId, fieldOperand.TableAlias);
        if (!hash.Contains(key))
        {
          // A derived field with a transformation expression is not reported itself; its
          // expression is visited so the fields it uses are reported in its place.
          var isAssigned = document.DBMapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId).Item1 as DerivedField;
          if (isAssigned != null && !isAssigned.TransformationExpression.IsNullOrEmpty())
          {
            // Derived fields are kept in their own set, so a derived field that refers back to
            // itself, directly or through others, is expanded only once.
            if (visitedDerived.Add(key))
            {
              finder.Visit(isAssigned.TransformationExpression);
            }
          }
          else
          {
            hash.Add(key);
            this.AcceptOperand?.Invoke(fieldOperand);
          }
        }
      };

      finder.Visit(expression);
      // True only if at least one non-derived field was reached, directly or through a derived
      // field.
      return hash.Any();
    }
  }
}
