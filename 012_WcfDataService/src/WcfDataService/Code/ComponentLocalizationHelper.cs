/*
 * Component translation works by serializing a view component to JSON with a localization context
 * attached to the serializer's streaming context, so that serialization can consult it for each
 * string it writes. TranslateComponent deserializes that JSON again to return a translated copy,
 * while the string overload of Translate returns the JSON itself. GenerateComponentsKeys runs the
 * same serialization over every component of a project with a key-collecting context, so the set
 * of keys comes from the exact code path that translation uses.
 */
using System.Collections.Generic;
using System.Web;

using HtmlAgilityPack;

using log4net;

using Newtonsoft.Json;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code
{
	internal class ComponentLocalizationHelper
	{
		/// <summary>
		/// Translates view component depending on user language setting but not actual locale.
		/// </summary>
		internal static ViewComponent TranslateComponent(ViewComponent component, LocalizationTables localizationTables, User user)
		{
			// A null component, or a user for whom localization is off, comes back as the same
			// instance with no serialization cost.
			if (component == null || !localizationTables.UseLocalization(user))
			{
				return component;
			}

			// The JSON round trip yields a new ViewComponent rather than changing the input; html
			// is false, so plain text translation applies.
			return JsonConvert.DeserializeObject<ViewComponent>(Translate(component, localizationTables, user, false),
				SerializerSettings.JsonDeserializerSettings());
		}

		/// <summary>
		/// constructs localization context and translates view component
		/// </summary>
		public static string Translate(ViewComponent component, LocalizationTables localizationTables, User user, bool html)
		{
			// The context stays null when localization is off, but the component is still
			// serialized and the untranslated JSON is returned.
			ILocalizationContext context = null;
			if (component != null && localizationTables.UseLocalization(user))
			{
				context = new LocalizationContext(localizationTables, user, html);
			}

			return Translate(component, context);
		}

		/// <summary>
		/// translates view component with help of localization context
		/// </summary>
		public static string Translate(ViewComponent component, ILocalizationContext context)
		{
			JsonSerializerSettings jsonSettings = SerializerSettings.JsonSerializerSettings(component);
			// StreamingContext is a struct, so a new one is built that keeps the existing State
			// and carries the localization context.
			jsonSettings.Context = new System.Runtime.Serialization.StreamingContext(jsonSettings.Context.State, context);
			return JsonConvert.SerializeObject(component, jsonSettings);
		}

		public static HashSet<string> GenerateComponentsKeys(ProjectStorageHolder project)
		{
			// This context records each key it is asked about and returns the key unchanged.
			TableCreationContext context = new TableCreationContext(project.LocalizationTables);
			foreach (ViewComponent component in project.Work.GetAllDocuments<ViewComponent>())
			{
				// The JSON result is discarded; only the keys gathered by the context matter.
				Translate(component, context);
			}

			return context.Keys;
		}
	}
}
