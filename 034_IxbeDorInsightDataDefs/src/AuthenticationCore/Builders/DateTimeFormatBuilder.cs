/*
 * The default date-time format lives in DashboardSettings.DefaultDateTimeFormat as an id string; a
 * format's IsDefault flag is derived from it on load and written back to it on save. Deleting the
 * default format resets the setting to the Guid.Empty string.
 */
using System;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class DateTimeFormatBuilder : BaseInsightObjectBuilder<DateTimeFormat>
    {
        protected override void InternalAfterDeserialize(DateTimeFormat document, IDocumentStorage storage)
        {
            var settings = storage.LoadOrCreateDocument<DashboardSettings>();
            var defaultFormat = settings.DefaultDateTimeFormat;

            Guid id;
            // An empty, unparsable or different id gives false, so only the one format named in
            // the settings reads as default.
            document.IsDefault = Guid.TryParse(defaultFormat, out id) && id == document.Id;
        }

        protected override void InternalAfterSave(DateTimeFormat format, IDocumentStorage storage, User user)
        {
            base.InternalAfterSave(format, storage, user);

            var settings = storage.LoadOrCreateDocument<DashboardSettings>();
            var formatsId = settings.DefaultDateTimeFormat;
            if (format.IsDefault)
            {
                settings.DefaultDateTimeFormat = format.Id.ToString();
                storage.SaveDocument(settings, user);

                Guid id;
                DateTimeFormat previousDefaultFormat;
                // The earlier default is looked up only when the old setting holds a non-empty id
                // that loads; its flag is cleared on the loaded copy.
                if (Guid.TryParse(formatsId, out id) && id != Guid.Empty &&
                    storage.TryLoadDocument(id, out previousDefaultFormat))
                {
                    previousDefaultFormat.IsDefault = false;
                }
            }
            else
            {
                // Unchecking IsDefault on the current default clears the setting; on any other
                // format it changes nothing.
                if (formatsId == format.Id.ToString())
                {
                    settings.DefaultDateTimeFormat = Guid.Empty.ToString();
                    storage.SaveDocument(settings, user);
                }
            }
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            base.AfterDelete(storage, id, user);

            var settings = storage.LoadOrCreateDocument<DashboardSettings>();
            var formatsId = settings.DefaultDateTimeFormat;
            // Only a delete of the format currently named as default touches the settings.
            if (formatsId == id.ToString())
            {
                settings.DefaultDateTimeFormat = Guid.Empty.ToString();
                storage.SaveDocument(settings, user);
            }
        }
    }
}
