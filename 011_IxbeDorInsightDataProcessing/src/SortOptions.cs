using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Defines details of the sorting of the stages or categories. <br />
  /// Default value is ascending name order.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public readonly struct SortOptions : IEquatable<SortOptions>
  {
    /// <summary>
    /// These texts appear in ToString; a translation sort wraps them in brackets.
    /// </summary>
    private const string AscendingText = "Asc";
    private const string DescendingText = "Desc";

    /// <summary>
    /// Default sorting order for the series.
    /// </summary>
    public static SortOptions Ascending { get; } = new SortOptions(true);

    /// <summary>
    /// Descending sorting order for the series.
    /// </summary>
    public static SortOptions Descending { get; } = new SortOptions(false);

    /// <summary>
    /// The order is stored as "descending", so default(SortOptions) and a payload without this
    /// member both mean ascending, matching Ascending.
    /// </summary>
    [DataMember(Name = "IsDescending")]
    private readonly bool descending;
    /// <summary>
    /// A false flag is not written, and a missing member reads back as false.
    /// </summary>
    [DataMember(Name = "ByTranslation", EmitDefaultValue = false)]
    private readonly bool translation;

    /// <summary>
    /// Creates new instance of the <see cref="SortOptions"/> specifying details of the sorting of the stages or categories.
    /// </summary>
    /// <param name="ascending">
    /// The order of the sorting. <see langword="true"/> if ascending order, otherwise <see langword="false"/> for descending order.
    /// </param>
    /// <param name="translation">
    /// The mode of the sorting. <see langword="true"/> to use translations, otherwise <see langword="false"/>.
    /// </param>
    public SortOptions(bool ascending, bool translation = false)
    {
      // This inversion keeps the stored field false for the ascending default.
      descending = !ascending;
      this.translation = translation;
    }

    /// <summary>
    /// <see langword="true"/> if the items should be sorted by ascending order.
    /// </summary>
    public bool IsAscending => !IsDescending;

    /// <summary>
    /// <see langword="true"/> if ths items should be sorted by descending order.
    /// </summary>
    public bool IsDescending => descending;

    /// <summary>
    /// <see langword="true"/> if the items should be sorted by translations.
    /// </summary>
    public bool ByTranslation => translation;

    /// <summary>
    /// Creates new instance of the <see cref="SortOptions"/> with specified sorting order preserving sorting mode.
    /// </summary>
    /// <param name="ascending">
    /// The order of the sorting. <see langword="true"/> if ascending order, otherwise <see langword="false"/> for descending order.
    /// </param>
    public SortOptions WithOrder(bool ascending)
    {
      // The same value is returned when the order already matches.
      if(ascending == IsAscending) {
        return this;
      }
      return new SortOptions(ascending, ByTranslation);
    }

    /// <summary>
    /// Creates new instance of the <see cref="SortOptions"/> with specified sorting mode preserving sorting order.
    /// </summary>
    /// <param name="translation">
    /// The mode of the sorting. <see langword="true"/> to use translations, otherwise <see langword="false"/>.
    /// </param>
    public SortOptions WithTranslation(bool translation = true)
    {
      if(translation == ByTranslation) {
        return this;
      }
      return new SortOptions(IsAscending, translation);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      return obj is SortOptions options && Equals(options);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // Gives a distinct value for each of the four combinations: Descending 0, descending by
      // translation 1, Ascending 2, ascending by translation 3.
      return (IsAscending ? 2 : 0) + (ByTranslation ? 1 : 0);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      var simpleOrder = IsAscending ? AscendingText : DescendingText;
      if(!ByTranslation) {
        return simpleOrder;
      }
      // Brackets mark a translation sort, e.g. "[Desc]" versus "Desc".
      return $"[{simpleOrder}]";
    }

    /// <inheritdoc />
    public bool Equals(SortOptions other)
    {
      return other.IsAscending == IsAscending
        && other.ByTranslation == ByTranslation;
    }

    /// <inheritdoc />
    public static bool operator ==(SortOptions left, SortOptions right)
    {
      return left.Equals(right);
    }

    /// <inheritdoc />
    public static bool operator !=(SortOptions left, SortOptions right)
    {
      return !(left == right);
    }
  }
}
