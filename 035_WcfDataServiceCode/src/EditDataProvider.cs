/*
 * Applies row edits from an EditRecordData to one document of a project. EditRecord checks its
 * arguments, builds logging parameters from the session and the data's logging flag, and turns the
 * rows into EditRows keyed by the document's ObjectId. It then passes these rows to a
 * DocumentEditor opened on the project's deploy connection for the session's user.
 */
using System;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Editing;
using IxbeDor.Insight.DBCore;

namespace WcfDataService.Code
{
	internal sealed class EditDataProvider
	{
		public void EditRecord(Session session, Project project, EditRecordData data)
		{
			if (session == null)
				throw new ArgumentNullException("session");

			if (project == null)
				throw new ArgumentNullException("project");

			if (data == null)
				throw new ArgumentNullException("data");

			var logParameters = ReaderParametersBuilder.CreateLogParameter(project, session, null, data.IsLoggingEnabled);

			var editRows = CreateEditRows(data);
            var info = project.GetDeployConnection(session.User);

			var editor = new DocumentEditor(project, info, logParameters);
			editor.Edit(editRows);
		}

        private static EditRows CreateEditRows(EditRecordData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Select is deferred, so each row is converted only when the rows are enumerated.
            var rows = data.Rows.Select(item => new EditRow(item.Keys, item.Values));
            return new EditRows(ObjectId.Create(data.Document), rows);
        }
	}
}
