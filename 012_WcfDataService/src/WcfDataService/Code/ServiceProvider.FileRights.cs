/*
 * Holds static state shared by every ServiceProvider instance: a logger, a sync object, the
 * project status with a reader-writer lock, and a map from execution object kinds to data
 * processing object types. It also holds the check that decides whether the current user may
 * select or upload a file in a given storage container. That check throws on the first right that
 * is missing and returns normally when access is allowed. StatusContainer is a small mutable
 * holder for an EProjectStatus value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.Storage;
using log4net;
using DataProcessing = IxbeDor.Insight.DataProcessing;
using Node = Ixbedor.Insight.Node;

namespace WcfDataService.Code
{
    public partial class ServiceProvider : System.IServiceProvider, IDisposable, IProgramType
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServiceProvider));
        private static readonly object SyncStaticObject = new object();

        /// <summary>
        /// This field is static, so all ServiceProvider instances share one status. It starts as
        /// Idle.
        /// </summary>
        private static EProjectStatus _projectStatus = EProjectStatus.Idle;
        private static ReaderWriterLockSlim _statusLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Only four EExecuteObject values have an entry. Dimension maps to TranslationTable and
        /// Calendar maps to CustomCalendar.
        /// </summary>
        private static readonly IReadOnlyDictionary<EExecuteObject, DataProcessing.ObjectType> ExecuteObjectTypes = new Dictionary<EExecuteObject, DataProcessing.ObjectType>
        {
            [EExecuteObject.Metric] = DataProcessing.ObjectType.Metric,
            [EExecuteObject.DataMart] = DataProcessing.ObjectType.DataMart,
            [EExecuteObject.Dimension] = DataProcessing.ObjectType.TranslationTable,
            [EExecuteObject.Calendar] = DataProcessing.ObjectType.CustomCalendar
        }.AsReadOnly();

        /// <summary>
        /// A single zero-length array that can be reused wherever no updates are needed.
        /// </summary>
        private static readonly Node.ObjectUpdate[] EmptyUpdates = new Node.ObjectUpdate[0];

        /// <summary>
        /// The checks run in order: a general select or upload right, then a project-level right,
        /// then a container-specific rule. For example, a Display file with canSelectFile true
        /// needs the generic select right, at least View on the project, and the Display right.
        /// </summary>
        public void CheckFileRight(ComponentToken token, EStorageContainerType storageType, EApplicationType type, bool canSelectFile)
        {
            var user = GetCurrentUser(token, false);
            // Picks the verb used in every denial message, so an upload request reads "no rights
            // to upload the file".
            var selectUpload = canSelectFile ? "select" : "upload";
            var message = string.Format("The user has no rights to {0} the file", selectUpload);

            // SolutionRecord skips the generic select or upload right. Its access is checked
            // against the project id further down.
            if (storageType != EStorageContainerType.SolutionRecord)
            {                
                CheckAndThrow(user, canSelectFile ? "7c64a448-c3f6-4801-b3cf-46ce0fe092fc" : "59533d44-ff7d-4974-9b09-ca5becaccf98", message);
            }

            switch (storageType)
            {
                case EStorageContainerType.Import:
                case EStorageContainerType.SolutionRecord:
                    break;
                // Every type except Import and SolutionRecord also needs a project right of at
                // least View. A missing or insufficient right throws.
                default:
                    {
                        var right = user.GetRight(token.ProjectId.ToString());
                        if (!AccessRightsHelper.CheckRight(right))
                            throw new Exception(message);
                        break;
                    }
            }
            // For SolutionRecord, the project id string itself is the right key. CheckAndThrow
            // checks it with the same non-default flag as the other keyed rights.
            if (storageType == EStorageContainerType.SolutionRecord)
            {
                CheckAndThrow(user, token.ProjectId.ToString(), message);
            }
            switch (storageType)
            {
                // Import files can be handled only from the Import application type. No further
                // right is needed, so the method ends after the break.
                case EStorageContainerType.Import:
                    if (type != EApplicationType.Import)
                        throw new Exception(string.Format("The user has no rights to {0} the file from this type of application", selectUpload));
                    break;
                case EStorageContainerType.Display:
                    {
                        CheckAndThrow(user, "21011ce5-d43e-40a5-bb36-5a03f90dfe07", message);
                        return;
                    }
                case EStorageContainerType.ProcessDescription:
                    {
                        CheckAndThrow(user, "Process", string.Format("The user has no rights to {0} this file type", selectUpload));
                        return;
                    }
                case EStorageContainerType.GeoDatabaseDocument:
                    {
                        CheckAndThrow(user, "GeoDatabaseDocument", string.Format("The user has no rights to {0} this file type", selectUpload));
                        return;
                    }
                case EStorageContainerType.SolutionRecord:
                    {
                        // SolutionRecord files are allowed only from WebViewer or DevConsole. A
                        // separate right is then still needed, and its failure message names the
                        // Viewer.
                        if (!(type == EApplicationType.WebViewer || type == EApplicationType.DevConsole))
                            throw new Exception(string.Format("The user has no rights to {0} the file from this type of application", selectUpload));
                        CheckAndThrow(user, "0c8B0ada-6a6d-412e-984d-8781129b6e14", string.Format("The user has no rights to {0} the file from Viewer", selectUpload));
                        return;
                    }
                case EStorageContainerType.DataSource:
                    {
                        // Either the DataSource right or the RecordDocument right is enough. Only
                        // lacking both denies access.
                        if (!AccessRightsHelper.CheckRight(user.GetRight("DataSource"), false)
                            && !AccessRightsHelper.CheckRight(user.GetRight("RecordDocument"), false))
                            throw new Exception(string.Format("The user has no rights to {0} the file", selectUpload));
                        break;
                    }
                case EStorageContainerType.ParsingTemplate:
                    {
                        CheckAndThrow(user, "ParsingTemplateDS", string.Format("The user has no rights to {0} the file", selectUpload));
                        return;
                    }
                case EStorageContainerType.Server:
                    {
                        CheckAndThrow(user, "ServerDS", string.Format("The user has no rights to {0} the file", selectUpload));
                        return;
                    }
                case EStorageContainerType.ManualJobs:
                    {
                        CheckAndThrow(user, "ManualJob", string.Format("The user has no rights to {0} the file", selectUpload));
                        return;
                    }
                // A container type not listed here has already passed the generic and project
                // checks. It still fails at this point.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Looks up the user's right by key and passes false as the second argument to CheckRight.
        /// It throws a plain Exception with the caller's message when the check fails.
        /// </summary>
        private void CheckAndThrow(User user, string right, string message)
        {
            if (!AccessRightsHelper.CheckRight(user.GetRight(right), false))
            {
                throw new Exception(message);
            }
        }
    }

    /// <summary>
    /// Wraps an EProjectStatus in a reference type, so one status value can be shared and changed
    /// through every reference to the same container.
    /// </summary>
    public class StatusContainer
    {
        private EProjectStatus _status;

        public StatusContainer(EProjectStatus status)
        {
            _status = status;
        }

        public EProjectStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }
}
