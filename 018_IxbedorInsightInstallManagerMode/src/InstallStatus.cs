/*
 * Records progress for each installer step. The constructor marks ten steps NOT_PROCESSED. The
 * other seven (CreateDlDB, the five shortcut steps and SetAdminPassword) also start as
 * NOT_PROCESSED, because that member is the enum's zero value. ApplicationStatusesEnum gives the
 * overall outcome, which InstallationModel keeps in its own InstallStatus property.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class InstallStatus
    {
        /// <summary>
        /// The numbers are written out, so the integer value of each member stays fixed even if
        /// members are reordered.
        /// </summary>
        public enum ApplicationStatusesEnum
        {
            NOT_PROCESSED = 0,
            ERROR = 1,
            COMPLETE = 2,
            CANCELLED = 3,
            UNINSTALLED = 4
        }

        /// <summary>
        /// It has no explicit values, so NOT_PROCESSED is 0 and is what an unassigned StatusEnum
        /// property holds.
        /// </summary>
        public enum StatusEnum
        {
            NOT_PROCESSED,
            ERROR,
            COMPLETE,
        }

        /// <summary>
        /// CreateDlDB, SetAdminPassword and the CreateShortcutHtml properties are not set here.
        /// They still read NOT_PROCESSED, since that is the default value of the enum.
        /// </summary>
        public InstallStatus()
        {
            this.GenerateKey = StatusEnum.NOT_PROCESSED;
            this.CreateAuthDB = StatusEnum.NOT_PROCESSED;
            this.UpdateAuthDB = StatusEnum.NOT_PROCESSED;
            this.UpdateConfigs = StatusEnum.NOT_PROCESSED;
            this.RegisterComponentDataService = StatusEnum.NOT_PROCESSED;
            this.RegisterInsightHtml = StatusEnum.NOT_PROCESSED;
            this.RegisterDataFileProcessorService = StatusEnum.NOT_PROCESSED;
            this.RunWCFFix = StatusEnum.NOT_PROCESSED;
            this.SetPublishInfo = StatusEnum.NOT_PROCESSED;
            this.UpdateAllProjects = StatusEnum.NOT_PROCESSED;
        }

        public StatusEnum GenerateKey { get; set; }

        public StatusEnum CreateAuthDB { get; set; }

        public StatusEnum CreateDlDB { get; set; }

        public StatusEnum UpdateAuthDB { get; set; }

        public StatusEnum UpdateConfigs { get; set; }

        public StatusEnum RegisterComponentDataService { get; set; }

        public StatusEnum RegisterInsightHtml { get; set; }

        public StatusEnum RegisterDataFileProcessorService { get; set; }

        public StatusEnum RunWCFFix { get; set; }

        public StatusEnum CreateShortcutHtmlStudio { get; set; }

        public StatusEnum CreateShortcutHtmlAdmin { get; set; }

        public StatusEnum CreateShortcutHtmlDataLoad { get; set; }

        public StatusEnum CreateShortcutHtmlViewer { get; set; }

        public StatusEnum CreateShortcutHtmlThemeManager { get; set; }

        public StatusEnum SetPublishInfo { get; set; }

        public StatusEnum UpdateAllProjects { get; set; }

        public StatusEnum SetAdminPassword { get; set; }
    }
}
