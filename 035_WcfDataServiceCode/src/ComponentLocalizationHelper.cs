/*
 * Translates a view component's texts into a user's locale by serializing it to JSON with an
 * ILocalizationContext placed in the serializer's StreamingContext, where serialization code can
 * reach it. TranslateComponent round-trips the component through JSON to get a translated copy.
 * The other Translate overloads return the JSON itself, optionally in HTML mode.
 * GenerateComponentsKeys reuses the same serialization path with TableCreationContext, which
 * records every text it is asked to translate instead of translating it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Common.JsonConverters;
using System.Web;
using log4net;

namespace WcfDataService.Code
{
  internal class ComponentLocalizationHelper
  {
    internal static ViewComponent TranslateComponent(ViewComponent component, LocalizationTables localizationTables, User user)
    {
      // A null component, or a user who does not use a locale, gets back the same instance and
      // skips serialization entirely.
      if (component == null || !localizationTables.UseLocale(user))
        return component;
      string json = Translate(component, localizationTables, user, false);
      return JsonConvert.DeserializeObject<ViewComponent>(json, SerializerSettings.JsonDeserializerSettings());
    }

    public static string Translate(ViewComponent component, LocalizationTables localizationTables, User user, bool html)
    {
      ILocalizationContext localizationContext = null;
      // The context stays null when no locale applies, but the component is still serialized, with
      // no localization context attached.
      if (component != null && localizationTables.UseLocale(user))
        localizationContext = new LocalizationContext(localizationTables, user, html);
      return Translate(component, localizationContext);
    }

    public static string Translate(ViewComponent component, ILocalizationContext context)
    {
      JsonSerializerSettings settings = SerializerSettings.JsonSerializerSettings();
      // Keeps the existing State and swaps only the Context object, so the localization context
      // travels with this one serialization call.
      settings.Context = new StreamingContext(settings.Context.State, context);
      return JsonConvert.SerializeObject(component, settings);
    }

    public static HashSet<string> GenerateComponentsKeys(ProjectStorageHolder project)
    {
      TableCreationContext context = new TableCreationContext(project.LocalizationTables);
      foreach (ViewComponent view in project.Work.GetAllDocuments<ViewComponent>())
      {
        // The returned JSON is discarded; serializing only lets the context see and record each
        // text key.
        Translate(view, context);
      }
      return context.Keys;
    }
  }

  internal class LocalizationContext : ILocalizationContext
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalizationContext));
    private readonly ReadOnlyDictionary<string, string> _localizationTable;
    private readonly bool _html;

    public LocalizationContext(LocalizationTables localizationTables, User user, bool html)
    {
      // TableCreationContext passes a null user here.
      _localizationTable = localizationTables.GetTranslationMap(user);
      _html = html;
    }

    public bool Html { get { return _html; } }

    public virtual string TranslateText(string key)
    {
      return LocalizationTables.Translate(key, _localizationTable);
    }

    public virtual string TranslateHtml(string html)
    {
      try
      {
        // Null or empty input is returned as is, without parsing.
        if (string.IsNullOrEmpty(html))
          return html;
        HtmlDocument document = new HtmlDocument();
        document.LoadHtml(html);
        foreach (HtmlNode node in document.DocumentNode.SelectNodes("//text()"))
        {
          // Text is decoded before lookup and re-encoded after, so keys are plain text ("a &amp;
          // b" is looked up as "a & b") and the output stays valid HTML.
          string translation = TranslateText(HttpUtility.HtmlDecode(node.InnerText));
          HtmlTextNode translatedNode = document.CreateTextNode(HttpUtility.HtmlEncode(translation));
          node.ParentNode.ReplaceChild(translatedNode, node);
        }
        using (StringWriter writer = new StringWriter())
        {
          document.Save(writer);
          html = writer.ToString();
        }
      }
      catch (Exception e)
      {
        // On any failure the input HTML is returned unchanged, because html is only overwritten
        // after a successful save.
        Logger.Error("Couldn't translate html: " + html, e);
      }
      return html;
    }
  }

  internal class TableCreationContext : LocalizationContext
  {
    private readonly HashSet<string> _keys = new HashSet<string>();

    /// <summary>
    /// The null user and HTML mode make texts inside HTML markup get collected as individual text
    /// nodes.
    /// </summary>
    public TableCreationContext(LocalizationTables localizationTables) : base(localizationTables, null, true)
    {
      // "Metric Name" is always part of the key set, even with no views.
      _keys.Add("Metric Name");
    }

    public override string TranslateText(string key)
    {
      // Empty keys are skipped; the key is returned unchanged, so serialization output matches the
      // source texts.
      if (!string.IsNullOrEmpty(key))
        _keys.Add(key);
      return key;
    }
    public HashSet<string> Keys
    {
      get { return _keys; }
    }
  }
}
