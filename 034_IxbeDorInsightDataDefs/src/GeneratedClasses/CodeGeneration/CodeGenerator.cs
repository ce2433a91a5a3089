/*
 * Turns any string into a valid C# identifier. Every character that is not a letter or digit
 * becomes an underscore, and an underscore is prefixed when the first character is a digit, so
 * "1a-b" becomes "_1a_b". An empty string throws at aName[0].
 */
#pragma warning disable 1591

#region using ôßíææ®†¥
using System;
using System.Text;
using System.Linq;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.GeneratedClasses;
using log4net;
#endregion

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
  public class CodeGenerator 
  {
    public static String RemoveInvalid_CSharpTypeName_Symbols(String aName)
    {
      StringBuilder sb = new StringBuilder(aName.Length);
      // cannot begin with digit
      if (Char.IsDigit(aName[0]))
      {
        sb.Append('_'); 
      }
      for (int i = 0; i < aName.Length; i++)
      {
        char ch = aName[i];
        if (Char.IsLetterOrDigit(ch))
        {
          sb.Append(ch); 
        }
        else
        {
          sb.Append('_'); 
        }
      }
      return sb.ToString();
    }
  }
}
#pragma warning restore 1591
