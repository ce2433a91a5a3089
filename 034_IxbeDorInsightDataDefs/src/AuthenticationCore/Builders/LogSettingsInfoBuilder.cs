/*
 * Moves the log level of a LogSettingsInfo document to and from the shared InsightObjectsSettings
 * store under "LogLevel". After a load it copies the stored number into the document, and after a
 * save it writes the level back and persists the settings.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    class LogSettingsInfoBuilder : BaseInsightObjectBuilder<LogSettingsInfo>
    {
        public const string LOG_LEVEL_SETTINGS_KEY = "LogLevel";

        #region Overrides of BaseInsightObjectBuilder

        public override void InternalAfterLoad(IDocumentStorage storage, LogSettingsInfo document, InsightObjectsSettings settings)
        {
            base.InternalAfterLoad(storage, document, settings);

            // A missing or non-integer value yields 0, and any parsed integer is cast to ELogLevel
            // as is.
            document.LogLevel = (ELogLevel) settings.GetIntValue(LOG_LEVEL_SETTINGS_KEY, 0);
        }

        protected override void InternalAfterSave(LogSettingsInfo document, IDocumentStorage storage, User user)
        {
            base.InternalAfterSave(document, storage, user);

            var insightSettings = GetSettings(storage);

            // The level is stored as its integer text, e.g. 2 becomes "2", and set before
            // SaveSettings.
            insightSettings.SetValue(LOG_LEVEL_SETTINGS_KEY, ((int) document.LogLevel).ToString());
            SaveSettings(insightSettings, storage, user);
        }        

        #endregion
    }
}
