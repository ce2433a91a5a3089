/*
 * Assembles one InsightSettings object from the user's themes, formats, date-time and tooltip
 * formats, global driver groups, roles and custom fonts, each fetched through
 * InsightObjectFactory. GetAll wraps that single object in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings
{
	public class InsightSettingsHelper : LockInsightObjectHelper<InsightSettings>
	{
		public override List<InsightSettings> GetAll(User user, InsightServiceCache cache)
		{
			return new List<InsightSettings>
					   {
						   GetById(user, cache,Guid.Empty)
					   };
		}

		public override InsightSettings GetById(User user, InsightServiceCache cache, Guid id)
		{
			// Each collection is fetched fresh on every call; driver groups are cast to
			// IDriverGroup to fit the property type.
			return new InsightSettings
				{
					Themes = InsightObjectFactory.GetAll<DashboardTheme>(user, cache),
					Formats = InsightObjectFactory.GetAll<Format>(user, cache),
					DateTimeFormats = InsightObjectFactory.GetAll<DateTimeFormat>(user, cache),
					AllTooltipFormats = InsightObjectFactory.GetAll<TooltipFormat>(user, cache),
					DriverGroups = InsightObjectFactory.GetAll<GlobalDriverGroup>(user, cache).Cast<IDriverGroup>().ToList(),
					Roles = InsightObjectFactory.GetAll<Role>(user, cache),
					CustomFonts = InsightObjectFactory.GetAll<CustomFont>(user, cache)
				};
		}
	}
}
