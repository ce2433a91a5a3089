/*
 * Supplies the process-document behaviour that the generic document builder base calls into:
 * references from steps to sub-processes and records, table-name attributes, one index entry per
 * step, and the table updates. Process and step data each live in a real table and a simulation
 * table, giving four names on the document. CreateUpdates builds one updater per table by cloning
 * the process and overwriting DBName with the target name. InternalBeforeSave fills in missing
 * simulation names and shrinks step images. InternalChangeCopy gives a copied process four freshly
 * generated unique names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    /// <summary>
    /// Document helper methods for process document
    /// </summary>
    internal class ProcessBuilder : DocumentBuilderBase<Process.Process>
    {
        /// <summary>
        /// Steps with a sub-process give an easy reference and steps with a record give a plain
        /// one, each tagged with the step number formatted in invariant culture. A step holding
        /// both yields two entries, and Union drops entries that compare equal under the default
        /// comparer.
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference([NotNull] Process.Process process, IDocumentStorage storage)
        {
            return process.Steps.Where(s => s.SubProcess != null)
                .Select(s => new DocumentReferenceInfo(s.SubProcess) { DocumentPart = s.Number.ToString(CultureInfo.InvariantCulture), PartType = EPartType.ProcessStep, Comment = "Process for process step", IsEasy = true })
                .Union(process.Steps.Where(s => s.Record != null)
                .Select(s => new DocumentReferenceInfo(s.Record) { DocumentPart = s.Number.ToString(CultureInfo.InvariantCulture), PartType = EPartType.ProcessStep, Comment = "Record for process step" }));
        }

        protected override List<DocumentAttribute> InternalGetAttributes(Process.Process process)
        {
            List<DocumentAttribute> att = new List<DocumentAttribute>();
            // Each real table name is reported together with its simulation twin, so the list
            // holds zero, two or four "TableName" entries.
            if (!string.IsNullOrWhiteSpace(process.DBName))
            {
                att.Add(new DocumentAttribute("TableName", process.DBName, null));
                att.Add(new DocumentAttribute("TableName", process.DBNameSim, null));
            }
            if (!string.IsNullOrWhiteSpace(process.StepDBName))
            {
                att.Add(new DocumentAttribute("TableName", process.StepDBName, null));
                att.Add(new DocumentAttribute("TableName", process.StepDBNameSim, null));
            }
            return att;
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection,
            LocaleCollection supportedLocales, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            Process.Process process = newDocument as Process.Process;
            Process.Process oldProcess = oldDocument as Process.Process;

            if (process == null)
            {
                throw new ArgumentException("NewDocument must be a Process type");
            }

            // A caller-supplied index collection is preferred; otherwise the index names are read
            // from the connection.
            IndexCollection indexCollection = cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection);

            IDataAccessService dataAccessService = GlobalServiceProvider.GetService<IDataAccessService>();
            CheckResponse response = new CheckResponse();

            // This first updater uses the process unchanged, so its DBName is taken as the real
            // process table.
            ProcessTableUpdater pU = new ProcessTableUpdater();
            pU.CreateUpdater(process, oldProcess, dataAccessService, connection, indexCollection, cdap);
            response.SetTableUpdates(pU);

            //Swap db names to create real data tables.
            Process.Process processCopy = process.DeepClone();
            // Cloning keeps the caller's document untouched while DBName is pointed at the step
            // table. The old version gets the same swap so both sides describe the same table, and
            // it stays null when there is no old process.
            processCopy.DBName = process.StepDBName;

            Process.Process oldProcessCopy = null;
            if (oldProcess != null)
            {
                oldProcessCopy = oldProcess.DeepClone();
                oldProcessCopy.DBName = oldProcess.StepDBName;
            }

            // Four updaters are added to the response in turn: real process, real steps,
            // simulation process, simulation steps.
            ProcessStepTableUpdater psU = new ProcessStepTableUpdater();
            psU.CreateUpdater(processCopy, oldProcessCopy, dataAccessService, connection, indexCollection, cdap);
            response.SetTableUpdates(psU);

            //Swap db names to create simulation tables
            processCopy = process.DeepClone();
            processCopy.DBName = process.DBNameSim;

            oldProcessCopy = null;
            if (oldProcess != null)
            {
                oldProcessCopy = oldProcess.DeepClone();
                oldProcessCopy.DBName = oldProcess.DBNameSim;
            }

            // Same updater type as the first one, now aimed at the simulation process table
            // through the swapped DBName.
            ProcessTableUpdater pUSim = new ProcessTableUpdater();
            pUSim.CreateUpdater(processCopy, oldProcessCopy, dataAccessService, connection, indexCollection, cdap);
            response.SetTableUpdates(pUSim);

            //Swap db names to create simulation tables
            processCopy = process.DeepClone();
            processCopy.DBName = process.StepDBNameSim;

            oldProcessCopy = null;
            if (oldProcess != null)
            {
                oldProcessCopy = oldProcess.DeepClone();
                oldProcessCopy.DBName = oldProcess.StepDBNameSim;
            }

            // Last of the four, aimed at the simulation step table.
            ProcessStepTableUpdater psUSim = new ProcessStepTableUpdater();
            psUSim.CreateUpdater(processCopy, oldProcessCopy, dataAccessService, connection, indexCollection, cdap);
            response.SetTableUpdates(psUSim);

            return response;
        }

        protected override void InternalBeforeSave(Process.Process document, IDocumentStorage storage, User user)
        {
            // Only non-empty images are touched; each is resized to 32 by 32 on every save.
            foreach (ProcessStep step in document.Steps)
            {
                //Resize images
                if (step.Image != null && step.Image.Length > 0)
                {
                    step.Image = DrawingUtils.ResizeImage(step.Image, 32, 32);
                }
            }

            DBNameGenerator generator = new DBNameGenerator(storage);

            //Set default values if undefined
            if (string.IsNullOrEmpty(document.DBNameSim))
            {
                // Existing names are kept, so this runs only when the simulation name is unset.
                // For example, DBName "Orders" proposes "Orders_Sim", and the generator returns a
                // unique table name based on it.
                document.DBNameSim = generator.GetUniqueDBName(document.DBName + "_Sim", EDBNameScopeType.TableName, document.Id);
            }

            if (string.IsNullOrEmpty(document.StepDBNameSim))
            {
                document.StepDBNameSim = generator.GetUniqueDBName(document.StepDBName + "_Sim", EDBNameScopeType.TableName, document.Id);
            }
        }

        protected override List<IndexObject> InternalGetIndex(Process.Process document, Guid projectId, string projectName)
        {
            // Base entries come first, then one entry per step keyed by its title or event, using
            // the process type's category.
            List<IndexObject> res = base.InternalGetIndex(document, projectId, projectName);

            res.AddRange(document.Steps.Select(processStep => new IndexObject(projectId, projectName, document.Id, document.Name, processStep.TitleOrEvent,
                DocumentHandler.GetAccessInfo(document.GetType()).Category)));

            return res;
        }

        protected override void InternalChangeCopy(Process.Process document, IDocumentStorage storage, User user)
        {
            base.InternalChangeCopy(document, storage, user);

            //Update names of the attributes to be unique
            var generator = new DBNameGenerator(storage);
            // Names come from the document name rather than the old table names. For example, name
            // "Orders" proposes "Orders", "Orders_Steps" and "Orders_Sim". Unlike
            // InternalBeforeSave, no document id is passed.
            string processDBName = generator.GetUniqueDBName(document.Name, EDBNameScopeType.TableName);
            document.DBName = processDBName;
            string processStepsDBName = generator.GetUniqueDBName(document.Name + "_Steps", EDBNameScopeType.TableName);
            document.StepDBName = processStepsDBName;
            string processSim = generator.GetUniqueDBName(document.Name + "_Sim", EDBNameScopeType.TableName);
            document.DBNameSim = processSim;
            // Built on the already unique step name rather than on document.Name, so
            // "Orders_Steps" proposes "Orders_Steps_Sim".
            string processStepsKpiSimulator = generator.GetUniqueDBName(processStepsDBName + "_Sim", EDBNameScopeType.TableName);
            document.StepDBNameSim = processStepsKpiSimulator;
        }
    }
}
