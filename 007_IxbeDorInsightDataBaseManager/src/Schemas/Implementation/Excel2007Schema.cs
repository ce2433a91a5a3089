using System.Collections.Generic;
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
   public class Excel2007Schema:DefaultDataBaseSchema
    {
       /// <summary>
       /// Removes a name ending in "$" only when the same name without the "$" appeared earlier in
       /// the list. For example, "Sheet1, Sheet1$" keeps "Sheet1", while "Sheet1$, Sheet1" keeps
       /// both.
       /// </summary>
       protected override void CheckTables(List<string> names)
       {
           var check = new HashSet<string>();
           var toRemove = new HashSet<string>();
           foreach(var n in names)
           {
               if (n.EndsWith("$"))
               {
                   //Here we could have dublicates so we should check them 
                   //Can this happen? - lets suppose it can and check it
                   //so if such tab exists check if it without ending char exist
                   if (check.Contains(n.Substring(0,n.Length-1)))
                       toRemove.Add(n);
               }
                   

               else
                   check.Add(n);
           }
           // Removal runs after the loop because the list cannot be changed while foreach
           // enumerates it.
           names.RemoveAll(s=> toRemove.Contains(s));
       }
    }
}
