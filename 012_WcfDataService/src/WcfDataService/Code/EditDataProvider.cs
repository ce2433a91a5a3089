/*
 * Applies a batch of record edits to a project for a session's user. It validates its arguments
 * first. When the request names a document, it loads that document and checks the user's write
 * right on it. It then builds a log writer and the user's read-only filter values, turns the
 * request into edit rows and hands them to a DocumentEditor bound to the project's deploy
 * connection.
 */
using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code
{
   internal sealed class EditDataProvider
   {
      public void EditRecord(Session session, Project project, EditRecordData data)
      {
         if(session==null)
            throw new ArgumentNullException(nameof(session));
         if(project==null)
            throw new ArgumentNullException(nameof(project));
         if(data==null)
            throw new ArgumentNullException(nameof(data));

         // The document-level write-access check runs only when the request names a document.
         // Otherwise editing proceeds without it here.
         if(data.Document!=null)
         {
            var projectToken=new ComponentToken(session.Id, project.Id);
            var docProvider=WebServiceProvider.Instance.DocumentProvider;
            DocumentBase doc=(DocumentBase)docProvider.LoadDocument(projectToken, data.Document.Id, data.Document.Name);
            docProvider.SecureProvider.CheckDocumentAccess(projectToken, session.User, doc, ERight.Write, true);
         }

         var logWriter=ReaderParametersBuilder.CreateLogWriter(project, session, null, data.IsLoggingEnabled, false);
         // The null-conditional chain yields null filters when the session has no user or the user
         // has no properties. CreateEditRows then receives null.
         ReadOnlyUserFilterValues userFilters=session.User?.UserProperties?.GetUserFilters().AsReadOnly();

         var editRows=DocumentEditor.CreateEditRows(data, userFilters);

         var documentEditor=new DocumentEditor(project, project.DeployConnection, logWriter);
         documentEditor.Edit(editRows);
      }
   }
}
