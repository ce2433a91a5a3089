/*
 * Updates or deletes a calculated calendar, identified by id within a tenant.
 */
using System;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public interface ICalculatedCalendarUpdater
    {
        void UpdateCalendar(Guid id, string tenantId);
        void DeleteCalendar(Guid id, string tenantId);
    }
}
