/*
 * After a calendar is saved or deleted, asks the calculated-calendar updater service to update or
 * remove that calendar for the user's tenant. Nothing happens when no updater service is
 * registered.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal sealed class CalendarObjectBuilder : BaseInsightObjectBuilder<CalendarObject>
    {
        protected override void InternalAfterSave(CalendarObject document, IDocumentStorage storage, User user)
        {
            // Both checks run before the base step, so a null document or user stops the method
            // before anything else is done; the user is needed for its TenantId.
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            base.InternalAfterSave(document, storage, user);

            ICalculatedCalendarUpdater calcCalendarUpdater;
            // TryGetService returns false when no updater is registered, and the refresh is then
            // skipped without error.
            if (GlobalServiceProvider.TryGetService(out calcCalendarUpdater)) {
                calcCalendarUpdater.UpdateCalendar(document.Id, user.TenantId);
            }
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            base.AfterDelete(storage, id, user);

            ICalculatedCalendarUpdater calcCalendarUpdater;
            if (GlobalServiceProvider.TryGetService(out calcCalendarUpdater)) {
                calcCalendarUpdater.DeleteCalendar(id, user.TenantId);
            }
        }
    }
}
