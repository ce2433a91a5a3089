/*
 * A validation step checks a document storage and returns its findings as a sequence of
 * ProblemDescription values.
 */
using IxbeDor.Insight.Common;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;



namespace WcfDataService.Code
{
    interface IValidationAction
    {
        IEnumerable<ProblemDescription> Validate(IDocumentStorage publishCache);
    }
}
