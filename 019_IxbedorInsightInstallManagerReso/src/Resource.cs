/*
 * Exposes each UI string as a static read-only property whose getter passes a fixed key to
 * AppResourceManager.Manager.GetValue. No text is stored in this class: each read goes through the
 * manager's lock and cache. As a result, a property can give different text after
 * CurrentCultureName is set. When neither the current nor the en-US resource set holds the key, a
 * property gives the "(resource is not found!)" placeholder, not null. Keys must match resource
 * entries exactly, so renaming an entry means changing the string here too.
 */
namespace Ixbedor.Insight.InstallManager.Resources
{
    public static class Resource
    {
        /// <summary>
        /// Computed on each read, not stored. Assigning it once captures only the text in effect at
        /// that moment, and later culture changes reach a caller only when it reads the property
        /// again.
        /// </summary>
        public static string ProjectConfigurationTitle
        {
            get { return AppResourceManager.Manager.GetValue("PROJECT_CONFIGURATION_TITLE"); }
        }
        /// <summary>
        /// The first read of a key builds a ResourceManager and queries it; later reads of the same
        /// key are dictionary hits under the shared lock until the cache is cleared.
        /// </summary>
        public static string DestinationDbHead
        {
            get { return AppResourceManager.Manager.GetValue("DESTINATION_DB_HEAD"); }
        }
        /// <summary>
        /// Matched with the case shown, because a ResourceManager compares names case-sensitively
        /// unless IgnoreCase is set, and the manager never sets it.
        /// </summary>
        public static string ProjectName
        {
            get { return AppResourceManager.Manager.GetValue("PROJECT_NAME"); }
        }
        public static string ConnectionType
        {
            get { return AppResourceManager.Manager.GetValue("CONNECTION_TYPE"); }
        }
        public static string ProviderType
        {
            get { return AppResourceManager.Manager.GetValue("PROVIDER_TYPE"); }
        }
        /// <summary>
        /// If this key is absent from both resource sets the caller receives the placeholder text,
        /// so a null check never detects a missing entry.
        /// </summary>
        public static string UseAuthSettings
        {
            get { return AppResourceManager.Manager.GetValue("USE_AUTH_SETTINGS"); }
        }
        /// <summary>
        /// SQL_SERVER_NAME keeps an underscore between SQL and SERVER, unlike
        /// SQLSERVER_AUTHENTICATION below; the two spellings are separate keys.
        /// </summary>
        public static string SqlServerName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_SERVER_NAME"); }
        }
        /// <summary>
        /// SQL_AUTHENTICATION and WINDOWS_AUTHENTICATION are entries of their own, apart from
        /// SQLSERVER_AUTHENTICATION; each needs its own resource line.
        /// </summary>
        public static string SqlAuthentication
        {
            get { return AppResourceManager.Manager.GetValue("SQL_AUTHENTICATION"); }
        }
        public static string WindowsAuthentication
        {
            get { return AppResourceManager.Manager.GetValue("WINDOWS_AUTHENTICATION"); }
        }
        /// <summary>
        /// Key is SQLSERVER_AUTHENTICATION with no underscore inside SQLSERVER, so it does not
        /// share an entry with SQL_AUTHENTICATION above.
        /// </summary>
        public static string SqlServerAuthentication
        {
            get { return AppResourceManager.Manager.GetValue("SQLSERVER_AUTHENTICATION"); }
        }
        public static string SqlLogin
        {
            get { return AppResourceManager.Manager.GetValue("SQL_LOGIN"); }
        }
        /// <summary>
        /// Yields only the resource text stored under SQL_PASSWORD; GetValue adds no formatting or
        /// substitution.
        /// </summary>
        public static string SqlPassword
        {
            get { return AppResourceManager.Manager.GetValue("SQL_PASSWORD"); }
        }
        /// <summary>
        /// SQL_DATABASES is plural and shares no entry with the singular DB keys further down.
        /// </summary>
        public static string SqlDatabases
        {
            get { return AppResourceManager.Manager.GetValue("SQL_DATABASES"); }
        }
        /// <summary>
        /// ADDITIONAL_PARAMETERS and ADDITIONAL_STRING are two unrelated entries despite the common
        /// prefix.
        /// </summary>
        public static string AdditionalParameters
        {
            get { return AppResourceManager.Manager.GetValue("ADDITIONAL_PARAMETERS"); }
        }
        public static string AdditionalString
        {
            get { return AppResourceManager.Manager.GetValue("ADDITIONAL_STRING"); }
        }
        /// <summary>
        /// Singular and plural forms are distinct keys, SQL_CREATE_DBS versus SQL_CREATE_DB and
        /// USE_EXIST_DB versus USE_EXIST_DBS, so adding one to the resource file does not supply
        /// the other.
        /// </summary>
        public static string SqlCreateDbs
        {
            get { return AppResourceManager.Manager.GetValue("SQL_CREATE_DBS"); }
        }
        public static string SqlCreateDb
        {
            get { return AppResourceManager.Manager.GetValue("SQL_CREATE_DB"); }
        }
        public static string UseExistDb
        {
            get { return AppResourceManager.Manager.GetValue("USE_EXIST_DB"); }
        }
        /// <summary>
        /// SQL_USE_EXIST_DB carries the SQL_ prefix that USE_EXIST_DB lacks; the two properties
        /// read different entries.
        /// </summary>
        public static string SqlUseExistDb
        {
            get { return AppResourceManager.Manager.GetValue("SQL_USE_EXIST_DB"); }
        }
        public static string UseExistDbs
        {
            get { return AppResourceManager.Manager.GetValue("USE_EXIST_DBS"); }
        }
        /// <summary>
        /// The SQL database keys end in _DB_NAME while the Oracle ones below end in _DB, so the two
        /// sets do not follow one pattern.
        /// </summary>
        public static string SqlMetaDbName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_META_DB_NAME"); }
        }
        public static string SqlDataDbName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_DATA_DB_NAME"); }
        }
        public static string OracleMetaDb
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_META_DB"); }
        }
        /// <summary>
        /// ORACLE_TNS is separate from ORACLE_AUTH_TNS further down.
        /// </summary>
        public static string OracleTns
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_TNS"); }
        }
        public static string OracleDataDb
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_DATA_DB"); }
        }
        public static string OracleStagingDb
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_STAGING_DB"); }
        }
        /// <summary>
        /// Returned exactly as stored; GetValue does no formatting, so any placeholders inside the
        /// entry are left for the caller to fill.
        /// </summary>
        public static string ImpossibleInstallProject
        {
            get { return AppResourceManager.Manager.GetValue("IMPOSSIBLE_INSTALL_PROJECT"); }
        }
        /// <summary>
        /// IMPORT_NOTE, IMPORT_HEAD and IMPORT_FILE are three independent entries.
        /// </summary>
        public static string ImportNote
        {
            get { return AppResourceManager.Manager.GetValue("IMPORT_NOTE"); }
        }
        public static string ImportHead
        {
            get { return AppResourceManager.Manager.GetValue("IMPORT_HEAD"); }
        }
        public static string ImportFile
        {
            get { return AppResourceManager.Manager.GetValue("IMPORT_FILE"); }
        }
        /// <summary>
        /// Button keys carry the BTN_ prefix where the property names use Btn; the rest of each
        /// name matches the key word for word.
        /// </summary>
        public static string BtnBrowse
        {
            get { return AppResourceManager.Manager.GetValue("BTN_BROWSE"); }
        }
        public static string BtnCancel
        {
            get { return AppResourceManager.Manager.GetValue("BTN_CANCEL"); }
        }
        public static string BtnNext
        {
            get { return AppResourceManager.Manager.GetValue("BTN_NEXT"); }
        }
        public static string BtnOk
        {
            get { return AppResourceManager.Manager.GetValue("BTN_OK"); }
        }
        /// <summary>
        /// CREATING_META_DB, CREATING_DATA_DB and CREATING_STAGING_DB share one pattern; the
        /// connection-string entry below breaks it.
        /// </summary>
        public static string CreatingMetaDb
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_META_DB"); }
        }
        public static string CreatingDataDb
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_DATA_DB"); }
        }
        public static string CreatingStagingDb
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_STAGING_DB"); }
        }
        /// <summary>
        /// Key is CREATING_STAGING_DB_CONSTRING, not the property name in upper case, so searching
        /// the resources for the property name will not find it.
        /// </summary>
        public static string CreatingStagingConnectionString
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_STAGING_DB_CONSTRING"); }
        }
        /// <summary>
        /// UPDATING_ keys are distinct from the CREATING_ ones; a missing update text falls back to
        /// en-US, then to the placeholder.
        /// </summary>
        public static string UpdatingMetaDb
        {
            get { return AppResourceManager.Manager.GetValue("UPDATING_META_DB"); }
        }
        public static string UpdatingDataDb
        {
            get { return AppResourceManager.Manager.GetValue("UPDATING_DATA_DB"); }
        }
        public static string CreatingNewProject
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_NEW_PROJECT"); }
        }
        /// <summary>
        /// SET_PUBLISH is looked up like any other key; nothing here checks what the returned text
        /// says.
        /// </summary>
        public static string SetPublish
        {
            get { return AppResourceManager.Manager.GetValue("SET_PUBLISH"); }
        }
        public static string ImportingProjectData
        {
            get { return AppResourceManager.Manager.GetValue("IMPORTING_PROJECT_DATA"); }
        }
        /// <summary>
        /// FINISH_OK and FINISH_ERROR are separate from the FINISH_TEXT_ and FINISH_TITLE_ keys
        /// further down; each needs its own entry.
        /// </summary>
        public static string FinishOk
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_OK"); }
        }
        public static string FinishError
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_ERROR"); }
        }
        public static string Warning
        {
            get { return AppResourceManager.Manager.GetValue("WARNING"); }
        }
        /// <summary>
        /// EXIST_META_CONFIRM_TEXT is a single entry; GetValue returns it whole.
        /// </summary>
        public static string ExistMetaConfirmText
        {
            get { return AppResourceManager.Manager.GetValue("EXIST_META_CONFIRM_TEXT"); }
        }
        /// <summary>
        /// ERROR, ERROR_TITLE and ERROR_TEXT are three separate entries; filling one does not
        /// supply the others.
        /// </summary>
        public static string Error
        {
            get { return AppResourceManager.Manager.GetValue("ERROR"); }
        }
        public static string AppName
        {
            get { return AppResourceManager.Manager.GetValue("APP_NAME"); }
        }
        /// <summary>
        /// INSTALL_PART, UNINSTALL_PART and MANAGE_PART differ from the BTN_INSTALL_PART and
        /// BTN_MANAGE_PART button keys below.
        /// </summary>
        public static string InstallPart
        {
            get { return AppResourceManager.Manager.GetValue("INSTALL_PART"); }
        }
        public static string UninstallPart
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_PART"); }
        }
        public static string ManagePart
        {
            get { return AppResourceManager.Manager.GetValue("MANAGE_PART"); }
        }
        public static string ErrorTitle
        {
            get { return AppResourceManager.Manager.GetValue("ERROR_TITLE"); }
        }
        public static string SuccessTitle
        {
            get { return AppResourceManager.Manager.GetValue("SUCCESS_TITLE"); }
        }
        public static string ErrorText
        {
            get { return AppResourceManager.Manager.GetValue("ERROR_TEXT"); }
        }
        public static string CancelText
        {
            get { return AppResourceManager.Manager.GetValue("CANCEL_TEXT"); }
        }
        public static string NotInstalledText
        {
            get { return AppResourceManager.Manager.GetValue("NOT_INSTALLED_TEXT"); }
        }
        /// <summary>
        /// Button variants of INSTALL_PART and MANAGE_PART; each reads its own entry.
        /// </summary>
        public static string BtnInstallPart
        {
            get { return AppResourceManager.Manager.GetValue("BTN_INSTALL_PART"); }
        }
        public static string BtnManagePart
        {
            get { return AppResourceManager.Manager.GetValue("BTN_MANAGE_PART"); }
        }
        public static string InstallProgressTitle
        {
            get { return AppResourceManager.Manager.GetValue("INSTALL_PROGRESS_TITLE"); }
        }
        /// <summary>
        /// CREATE_ keys here are separate from the CREATING_ keys above; CREATE_AUTH_DB and
        /// UPDATE_AUTH_DB are distinct too.
        /// </summary>
        public static string CreateAuthDb
        {
            get { return AppResourceManager.Manager.GetValue("CREATE_AUTH_DB"); }
        }
        /// <summary>
        /// Property names end in DB in capitals, while the keys are CREATE_DL_DB and CREATE_FD_DB.
        /// </summary>
        public static string CreateDlDB
        {
            get { return AppResourceManager.Manager.GetValue("CREATE_DL_DB"); }
        }
        public static string CreateFdDB
        {
            get { return AppResourceManager.Manager.GetValue("CREATE_FD_DB"); }
        }
        public static string UpdateAuthDb
        {
            get { return AppResourceManager.Manager.GetValue("UPDATE_AUTH_DB"); }
        }
        public static string CreateShortcuts
        {
            get { return AppResourceManager.Manager.GetValue("CREATE_SHORTCUTS"); }
        }
        public static string UpdateConfigs
        {
            get { return AppResourceManager.Manager.GetValue("UPDATE_CONFIGS"); }
        }
        /// <summary>
        /// UPDATE_DFP_CONFIGS is a separate entry from UPDATE_CONFIGS above.
        /// </summary>
        public static string UpdateDfpConfigs
        {
            get { return AppResourceManager.Manager.GetValue("UPDATE_DFP_CONFIGS"); }
        }
        public static string PrepareIis
        {
            get { return AppResourceManager.Manager.GetValue("PREPARE_IIS"); }
        }
        /// <summary>
        /// REGISTER_WEBDIR has no underscore inside WEBDIR, unlike WEB_PORT and WEB_SITE_NAME
        /// below.
        /// </summary>
        public static string RegisterWebDir
        {
            get { return AppResourceManager.Manager.GetValue("REGISTER_WEBDIR"); }
        }
        public static string SetupIis
        {
            get { return AppResourceManager.Manager.GetValue("SETUP_IIS"); }
        }
        public static string LoadProjects
        {
            get { return AppResourceManager.Manager.GetValue("LOAD_PROJECTS"); }
        }
        /// <summary>
        /// FINISH_TEXT_COMPLETE, FINISH_TEXT_CANCEL and FINISH_TEXT_ERROR pair with the
        /// FINISH_TITLE_ keys further down.
        /// </summary>
        public static string FinishTextComplete
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TEXT_COMPLETE"); }
        }
        public static string FinishTextCancel
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TEXT_CANCEL"); }
        }
        public static string FinishTextError
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TEXT_ERROR"); }
        }
        public static string BtnShowError
        {
            get { return AppResourceManager.Manager.GetValue("BTN_SHOW_ERROR"); }
        }
        public static string BtnShowTasks
        {
            get { return AppResourceManager.Manager.GetValue("BTN_SHOW_TASKS"); }
        }
        public static string InstallProjectTitle
        {
            get { return AppResourceManager.Manager.GetValue("INSTALL_PROJECT_TITLE"); }
        }
        public static string CreateNewProject
        {
            get { return AppResourceManager.Manager.GetValue("CREATE_NEW_PROJECT"); }
        }
        /// <summary>
        /// SOURCE_ keys form their own group, separate from the destination and staging entries.
        /// </summary>
        public static string SourceDbHead
        {
            get { return AppResourceManager.Manager.GetValue("SOURCE_DB_HEAD"); }
        }
        public static string SourceDbName
        {
            get { return AppResourceManager.Manager.GetValue("SOURCE_DB_NAME"); }
        }
        /// <summary>
        /// Yields text only; no date value is read or formatted here.
        /// </summary>
        public static string SourceFromDate
        {
            get { return AppResourceManager.Manager.GetValue("SOURCE_FROM_DATE"); }
        }
        public static string BtnTestConnection
        {
            get { return AppResourceManager.Manager.GetValue("BTN_TEST_CONNECTION"); }
        }
        public static string CreatingSourceDb
        {
            get { return AppResourceManager.Manager.GetValue("CREATING_SOURCE_DB"); }
        }
        public static string BtnExit
        {
            get { return AppResourceManager.Manager.GetValue("BTN_EXIT"); }
        }
        public static string BtnRename
        {
            get { return AppResourceManager.Manager.GetValue("BTN_RENAME"); }
        }
        public static string BtnChangeKey
        {
            get { return AppResourceManager.Manager.GetValue("BTN_CHANGE_KEY"); }
        }
        /// <summary>
        /// CHANGE_KEY_CONFIRMATION is a separate entry from the BTN_CHANGE_KEY caption above.
        /// </summary>
        public static string ChangeKeyConfirmation
        {
            get { return AppResourceManager.Manager.GetValue("CHANGE_KEY_CONFIRMATION"); }
        }
        public static string UninstallProjectNote
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_PROJECT_NOTE"); }
        }
        public static string BtnUninstall
        {
            get { return AppResourceManager.Manager.GetValue("BTN_UNINSTALL"); }
        }
        public static string UninstallTitle
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_TITLE"); }
        }
        public static string UninstallText
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_TEXT"); }
        }
        public static string BtnUpdate
        {
            get { return AppResourceManager.Manager.GetValue("BTN_UPDATE"); }
        }
        /// <summary>
        /// Reads the VERSION resource string; nothing here looks at the assembly version.
        /// </summary>
        public static string Version
        {
            get { return AppResourceManager.Manager.GetValue("VERSION"); }
        }
        public static string NewProject
        {
            get { return AppResourceManager.Manager.GetValue("NEW_PROJECT"); }
        }
        public static string UninstallAll
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_ALL"); }
        }
        public static string UninstallAllTooltip
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_ALL_TOOLTIP"); }
        }
        /// <summary>
        /// UNINSTALL_CONFIRM and UNINSTALL_CONFIRM_TITLE are distinct from the
        /// UNINSTALL_ALL_CONFIRM pair further down.
        /// </summary>
        public static string UninstallConfirm
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_CONFIRM"); }
        }
        public static string UninstallConfirmTitle
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_CONFIRM_TITLE"); }
        }
        public static string OpenProject
        {
            get { return AppResourceManager.Manager.GetValue("OPEN_PROJECT"); }
        }
        /// <summary>
        /// Tooltip text has its own _TOOLTIP key next to the caption key it accompanies.
        /// </summary>
        public static string OpenProjectTooltip
        {
            get { return AppResourceManager.Manager.GetValue("OPEN_PROJECT_TOOLTIP"); }
        }
        public static string BtnEdit
        {
            get { return AppResourceManager.Manager.GetValue("BTN_EDIT"); }
        }
        public static string BtnSave
        {
            get { return AppResourceManager.Manager.GetValue("BTN_SAVE"); }
        }
        public static string IisNote
        {
            get { return AppResourceManager.Manager.GetValue("IIS_NOTE"); }
        }
        public static string InstallationDetails
        {
            get { return AppResourceManager.Manager.GetValue("INSTALLATION_DETAILS"); }
        }
        /// <summary>
        /// AUTH_DB_SETTINGS is separate from AUTH_DB further down.
        /// </summary>
        public static string AuthDbSettings
        {
            get { return AppResourceManager.Manager.GetValue("AUTH_DB_SETTINGS"); }
        }
        public static string DbName
        {
            get { return AppResourceManager.Manager.GetValue("DB_NAME"); }
        }
        public static string OracleUser
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_USER"); }
        }
        public static string IisSettings
        {
            get { return AppResourceManager.Manager.GetValue("IIS_SETTINGS"); }
        }
        /// <summary>
        /// Comes back as a string like every property here; no number is parsed.
        /// </summary>
        public static string WebPort
        {
            get { return AppResourceManager.Manager.GetValue("WEB_PORT"); }
        }
        public static string AppPoolName
        {
            get { return AppResourceManager.Manager.GetValue("APP_POOL_NAME"); }
        }
        public static string WebSiteName
        {
            get { return AppResourceManager.Manager.GetValue("WEB_SITE_NAME"); }
        }
        public static string BtnReturn
        {
            get { return AppResourceManager.Manager.GetValue("BTN_RETURN"); }
        }
        public static string UninstallInsight
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_INSIGHT"); }
        }
        public static string BtnCopyErrors
        {
            get { return AppResourceManager.Manager.GetValue("BTN_COPY_ERRORS"); }
        }

        /// <summary>
        /// FINISH_TITLE_COMPLETE, FINISH_TITLE_CANCEL and FINISH_TITLE_ERROR mirror the
        /// FINISH_TEXT_ keys above.
        /// </summary>
        public static string FinishTitleComplete
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TITLE_COMPLETE"); }
        }
        public static string FinishTitleCancel
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TITLE_CANCEL"); }
        }
        public static string FinishTitleError
        {
            get { return AppResourceManager.Manager.GetValue("FINISH_TITLE_ERROR"); }
        }
        /// <summary>
        /// NEXT_TEXT, NEXT_BACK_TEXT and the two _TOOLTIP keys are four separate entries.
        /// </summary>
        public static string NextText
        {
            get { return AppResourceManager.Manager.GetValue("NEXT_TEXT"); }
        }
        public static string NextBackText
        {
            get { return AppResourceManager.Manager.GetValue("NEXT_BACK_TEXT"); }
        }
        public static string NextTooltip
        {
            get { return AppResourceManager.Manager.GetValue("NEXT_TOOLTIP"); }
        }
        public static string BackTooltip
        {
            get { return AppResourceManager.Manager.GetValue("BACK_TOOLTIP"); }
        }
        public static string BtnManager
        {
            get { return AppResourceManager.Manager.GetValue("BTN_MANAGER"); }
        }
        /// <summary>
        /// The _LINK keys yield whatever text is stored for them; nothing here opens or checks it.
        /// </summary>
        public static string BtnManagerLink
        {
            get { return AppResourceManager.Manager.GetValue("BTN_MANAGER_LINK"); }
        }
        public static string BtnAdminLink
        {
            get { return AppResourceManager.Manager.GetValue("BTN_ADMIN_LINK"); }
        }
        public static string BtnSetupSolutionLink
        {
            get { return AppResourceManager.Manager.GetValue("BTN_SETUP_SOLUTION_LINK"); }
        }

        /// <summary>
        /// UNINSTALL_ALL_CONFIRM is not the same entry as UNINSTALL_CONFIRM above.
        /// </summary>
        public static string UninstallAllConfirm
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_ALL_CONFIRM"); }
        }
        public static string UninstallAllConfirmTitle
        {
            get { return AppResourceManager.Manager.GetValue("UNINSTALL_ALL_CONFIRM_TITLE"); }
        }

        /// <summary>
        /// ORACLE_AUTH_TNS is separate from ORACLE_TNS above.
        /// </summary>
        public static string OracleAuthTns
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_AUTH_TNS"); }
        }

        public static string WebSettings
        {
            get { return AppResourceManager.Manager.GetValue("WEB_SETTINGS"); }
        }

        public static string Register
        {
            get { return AppResourceManager.Manager.GetValue("REGISTER"); }
        }

        public static string VirtualDirHeader
        {
            get { return AppResourceManager.Manager.GetValue("VIRTUAL_DIR_HEADER"); }
        }

        public static string Unregister
        {
            get { return AppResourceManager.Manager.GetValue("UNREGISTER"); }
        }

        /// <summary>
        /// Each STATUS_ key is its own entry; a missing one yields the placeholder rather than an
        /// empty string.
        /// </summary>
        public static string StatusComplete
        {
            get { return AppResourceManager.Manager.GetValue("STATUS_COMPLETE"); }
        }

        public static string StatusError
        {
            get { return AppResourceManager.Manager.GetValue("STATUS_ERROR"); }
        }

        public static string StatusNotProcessed
        {
            get { return AppResourceManager.Manager.GetValue("STATUS_NOT_PROCESSED"); }
        }

        public static string StatusNotInstalled
        {
            get { return AppResourceManager.Manager.GetValue("STATUS_NOT_INSTALLED"); }
        }

        public static string DatabaseConfigurationTitle
        {
            get { return AppResourceManager.Manager.GetValue("DATABASE_CONFIGURATION_TITLE"); }
        }

        public static string DfpConfigurationTitle
        {
            get { return AppResourceManager.Manager.GetValue("DFP_CONFIGURATION_TITLE"); }
        }

        /// <summary>
        /// Property begins with SQL in capitals, unlike its Sql neighbours; the key is
        /// SQL_AUTH_DB_NAME.
        /// </summary>
        public static string SQLAuthDbName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_AUTH_DB_NAME"); }
        }

        /// <summary>
        /// These property names use DBName, while the keys all end in _DB_NAME.
        /// </summary>
        public static string SqlDlDBName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_DL_DB_NAME"); }
        }

        public static string SqlFdDBName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_FD_DB_NAME"); }
        }

        public static string SqlStagingDBName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_STAGING_DB_NAME"); }
        }

        public static string AuthDb
        {
            get { return AppResourceManager.Manager.GetValue("AUTH_DB"); }
        }

        /// <summary>
        /// SECURITY and GENERATE_KEY are plain text entries; no key is generated here.
        /// </summary>
        public static string Security
        {
            get { return AppResourceManager.Manager.GetValue("SECURITY"); }
        }

        public static string GenerateKey
        {
            get { return AppResourceManager.Manager.GetValue("GENERATE_KEY"); }
        }

        public static string InsightMode
        {
            get { return AppResourceManager.Manager.GetValue("INSIGHT_MODE"); }
        }

        /// <summary>
        /// Inside this class an unqualified Single, Error or Version names these properties, so
        /// code here that means System.Single must qualify it.
        /// </summary>
        public static string Single
        {
            get { return AppResourceManager.Manager.GetValue("SINGLE"); }
        }

        public static string MultiTenant
        {
            get { return AppResourceManager.Manager.GetValue("MULTI_TENANT"); }
        }

        /// <summary>
        /// Each license message is its own key and can be missing independently of the others.
        /// </summary>
        public static string LicenseFileNotFound
        {
            get { return AppResourceManager.Manager.GetValue("LICENSE_FILE_NOT_FOUND"); }
        }

        public static string OpenValidLicense
        {
            get { return AppResourceManager.Manager.GetValue("OPEN_VALID_LICENSE"); }
        }

        public static string FillLicenseForm
        {
            get { return AppResourceManager.Manager.GetValue("FILL_LICENSE_FORM"); }
        }

        public static string LicenseFormTitle
        {
            get { return AppResourceManager.Manager.GetValue("LICENSE_FORM_TITLE"); }
        }

        public static string TrialPeriodExpired
        {
            get { return AppResourceManager.Manager.GetValue("TRIAL_PERIOD_EXPIRED"); }
        }

        public static string FailedToGetTrialLicense
        {
            get { return AppResourceManager.Manager.GetValue("FAILED_TO_GET_TRIAL_LICENSE"); }
        }

        public static string FailedToSendLicenseRequest
        {
            get { return AppResourceManager.Manager.GetValue("FAILED_TO_SEND_LICENSE_REQUEST"); }
        }

        /// <summary>
        /// The key LICENSE_REQUEST_SENDED must be spelled the same way in the resource file for the
        /// lookup to match.
        /// </summary>
        public static string LicenseRequestSended
        {
            get { return AppResourceManager.Manager.GetValue("LICENSE_REQUEST_SENDED"); }
        }

        public static string CannotSame
        {
            get { return AppResourceManager.Manager.GetValue("CANNOT_SAME"); }
        }

        public static string KfxCredentials
        {
            get { return AppResourceManager.Manager.GetValue("KFX_CREDENTIALS"); }
        }

        public static string UpdateKfxConfig
        {
            get { return AppResourceManager.Manager.GetValue("UPDATE_KFX_CONFIG"); }
        }

        /// <summary>
        /// These property names shorten Configuration to Config, but the keys spell CONFIGURATION
        /// in full.
        /// </summary>
        public static string StagingDbConfigTitle
        {
            get { return AppResourceManager.Manager.GetValue("STAGING_DB_CONFIGURATION_TITLE"); }
        }

        public static string DataDbConfigTitle
        {
            get { return AppResourceManager.Manager.GetValue("DATA_DB_CONFIGURATION_TITLE"); }
        }

        public static string CaptureConfigTitle
        {
            get { return AppResourceManager.Manager.GetValue("CAPTURE_CONFIGURATION_TITLE"); }
        }

        public static string SqlCaptureDbName
        {
            get { return AppResourceManager.Manager.GetValue("SQL_CAPTURE_DB_NAME"); }
        }

        /// <summary>
        /// ORACLE_CAPTURE_DB ends in _DB, while its SQL counterpart SQL_CAPTURE_DB_NAME ends in
        /// _DB_NAME.
        /// </summary>
        public static string OracleCaptureDb
        {
            get { return AppResourceManager.Manager.GetValue("ORACLE_CAPTURE_DB"); }
        }

        public static string PresetConnection
        {
            get { return AppResourceManager.Manager.GetValue("PRESET_CONNECTION"); }
        }

        public static string UpdateAllProjects
        {
            get { return AppResourceManager.Manager.GetValue("UPDATE_ALL_PROJECTS"); }
        }

        /// <summary>
        /// A property added here needs a matching resource entry, or it will read the placeholder.
        /// </summary>
        public static string SetAdminPassword
        {
            get { return AppResourceManager.Manager.GetValue("SET_ADMIN_PASSWORD"); }
        }
    }
}
