using System.Diagnostics.CodeAnalysis;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Simplifies types oriented settings management.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public readonly struct TypedSettings<T>
  {
    /// <summary>
    /// Initializes new instance of the <see cref="TypedSettings{T}"/> struct.
    /// </summary>
    /// <param name="settings">Specifies settings manager to surface.</param>
    public TypedSettings(ISettingsManager settings)
    {
      // A null manager is stored as is; readers over it return their defaults.
      Manager = settings;
    }

    /// <summary>
    /// Gets settings manager.
    /// </summary>
    public ISettingsManager Manager { get; }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      return Manager?.GetHashCode() ?? 0;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      // Wrappers are equal when their managers are equal; a wrapper with a different tag type
      // never matches.
      return obj is TypedSettings<T> settings && Equals(Manager, settings.Manager);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // Shows the tag type only, not any setting value.
      return typeof(T).ToString();
    }
  }
}
