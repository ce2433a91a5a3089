/*
 * Holds one generated code element. It carries a name, its definition text, and an
 * AdditionalExpression that stays empty until set and that MappingFunctions substitutes into the
 * definition.
 */
#region using ôßíææ®†¥

#endregion


namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
  public class CodeElementDefinition
  {
    public readonly string ElementName;
    public readonly string Defenition;
    private string _additionalExpression = string.Empty;

    public CodeElementDefinition(string funcName, string funcDef)
    {
      Defenition = funcDef;
      ElementName = funcName;
    }

    public string AdditionalExpression
    {
      get
      {
        return _additionalExpression;
      }
      set
      {
        _additionalExpression = value;
      }
    }
  }
}
