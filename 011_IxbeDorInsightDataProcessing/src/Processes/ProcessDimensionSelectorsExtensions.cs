/*
 * Adds throwing and defaulting lookups on top of the Try methods of IProcessDimensionSelectors,
 * covering properties, attributes and translations of either an instance or a step. Each Get
 * variant throws KeyNotFoundException naming the key when the Try call reports failure, and each
 * OrDefault variant returns the supplied default instead. The instance and step overloads differ
 * only in the type of the second parameter, so the static type of the argument picks the overload.
 */
using System;
using System.Collections.Generic;
namespace IxbeDor.Insight.DataProcessing.Processes
{
  public static class ProcessDimensionSelectorsExtensions
  {
    #region APIs

    /// <summary>
    /// Throws ArgumentNullException for a null selectors before any lookup, and passes the instance
    /// and key on to TryGetProperty as given.
    /// </summary>
    public static object GetProperty<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetProperty(instance, key, out value))
        throw new KeyNotFoundException(String.Format("Property \"{0}\" not found.", key));

      return value;
    }

    public static object GetPropertyOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetProperty(instance, key, out value) ? value : @default;
    }

    /// <summary>
    /// Follows the same contract as GetProperty but goes through TryGetAttribute, and the exception
    /// message names the attribute key.
    /// </summary>
    public static object GetAttribute<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetAttribute(instance, key, out value))
        throw new KeyNotFoundException(String.Format("Attribute \"{0}\" not found.", key));

      return value;
    }

    /// <summary>
    /// Lets a caller treat a missing attribute as optional. With no default given it returns null,
    /// which cannot be told apart from a found null value.
    /// </summary>
    public static object GetAttributeOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetAttribute(instance, key, out value) ? value : @default;
    }

    /// <summary>
    /// Goes through TryGetTranslation and throws KeyNotFoundException when no translation exists
    /// for the key.
    /// </summary>
    public static object GetTranslation<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetTranslation(instance, key, out value))
        throw new KeyNotFoundException(String.Format("Translaton \"{0}\" not found.", key));

      return value;
    }

    public static object GetTranslationOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TInstanceModel instance, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetTranslation(instance, key, out value) ? value : @default;
    }

    /// <summary>
    /// Step counterpart of the instance GetProperty, with the same null check and exception, but it
    /// passes a TStepModel to TryGetProperty. If TInstanceModel and TStepModel are the same type,
    /// both overloads match and the call is ambiguous.
    /// </summary>
    public static object GetProperty<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetProperty(step, key, out value))
        throw new KeyNotFoundException(String.Format("Property \"{0}\" not found.", key));

      return value;
    }

    public static object GetPropertyOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetProperty(step, key, out value) ? value : @default;
    }

    public static object GetAttribute<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetAttribute(step, key, out value))
        throw new KeyNotFoundException(String.Format("Attribute \"{0}\" not found.", key));

      return value;
    }

    public static object GetAttributeOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetAttribute(step, key, out value) ? value : @default;
    }

    public static object GetTranslation<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      if (!selectors.TryGetTranslation(step, key, out value))
        throw new KeyNotFoundException(String.Format("Translaton \"{0}\" not found.", key));

      return value;
    }

    /// <summary>
    /// Step version of GetTranslationOrDefault, which never throws for a missing key and only
    /// checks selectors for null.
    /// </summary>
    public static object GetTranslationOrDefault<TInstanceModel, TStepModel>(this IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, TStepModel step, string key, object @default = null)
    {
      if (selectors == null)
        throw new ArgumentNullException("selectors");

      object value;
      return selectors.TryGetTranslation(step, key, out value) ? value : @default;
    }

    #endregion APIs
  }
}
