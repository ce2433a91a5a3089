/*
 * Contract for a check that reads a document storage and returns the problems it finds.
 */
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code
{
      internal interface IValidationAction
      {
          IEnumerable<ProblemDescription> Validate(IDocumentStorage publishCache);
      }
}
