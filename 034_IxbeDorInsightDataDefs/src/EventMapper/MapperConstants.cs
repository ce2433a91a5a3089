/*
 * Holds fixed Guid identifiers, field names and a wildcard character that event-mapper code
 * compares against. Nothing here is computed, so editing a value changes what every user of it
 * matches.
 */
using System;

namespace IxbeDor.Insight.DataDefs.EventMapper
{
	public static class MapperConstants
	{
		/// <summary>
		/// A Guid cannot be const, so identifiers are static readonly fields, created once when the
		/// class is first used.
		/// </summary>
		public static readonly Guid TimeFieldId = new Guid("B430B809-7C30-4655-A850-4ADDEF07CA97");
		public static readonly string TimeFieldName = "Record Time";
		public static readonly string ActualTimeName = "__ActualTime";

		public static readonly Guid ValueFieldId = new Guid("9F1C8ABD-4BA8-4d31-A525-896EA4C352F3");

    public static readonly Guid WeightFieldId = new Guid("9F1C8ABD-0000-0003-A525-896EA4C352F3");

    /// <summary>
    /// Unlike the readonly fields, const values are copied into calling assemblies at build time,
    /// so changing one needs those callers rebuilt.
    /// </summary>
    public const string AssociationsFieldName = "Associations";

    public static readonly Guid DataIndexFieldId = new Guid("{A9D0BB22-6A4A-4cfa-B016-103B0237AE0D}");
    public const char WildCardCharacter = '*';

    public static readonly Guid MeasuresId = new Guid("{A9D0BB22-6A4A-4cfa-B016-10000000EA00}");
    public static readonly Guid DimensionsId = new Guid("{A9D0BB22-6A4A-4cfa-B016-10000000DE00}");

    public static readonly Guid AssociationsId = new Guid("{571DB580-ED00-4a05-BA2B-F7C8AE5E0806}");

    public static readonly Guid RecordCounterId = new Guid("{566ccc64-67a7-49af-bf8c-70bf33254bab}");
	}
}
