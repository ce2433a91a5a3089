/*
 * Document helper for SQL function documents that registers each one with the query template
 * loader before it is saved.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class SQLFunctionHelper : BaseDocumentHelper<SQLFunctionDocument>
    {
        protected override void ProcessBeforeSaveDocument(SQLFunctionDocument document, SQLFunctionDocument originalDocument, User user)
        {
            // Runs inside Save's write lock before the storage write; if registration throws, the
            // document is not saved.
            QueryTemplateLoader.Instance.SetAdditionSQlFunction(new SQLFunctionDocument[1]
            {
                document
            });
            base.ProcessBeforeSaveDocument(document, originalDocument, user);
        }
    }
}
