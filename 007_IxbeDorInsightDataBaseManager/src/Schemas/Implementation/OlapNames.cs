/*
 * String names for OLAP metadata: the Dimensions and Measures names and, under Intrinsic,
 * uppercase intrinsic member property names.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation;

public static class OlapNames
{
    public const string Dimensions = "Dimensions";

    public const string Measures = "Measures";

    /// <summary>
    /// Const values are compiled into the calling code, so changing one requires rebuilding every
    /// caller.
    /// </summary>
    public static class Intrinsic
    {
        public const string Name = "NAME";

        public const string UniqueName = "UNIQUE_NAME";

        public const string ParentUniqueName = "PARENT_UNIQUE_NAME";

        public const string Caption = "CAPTION";

        public const string ChildCount = "CHILD_COUNT";

        public const string LevelDepth = "LEVEL_DEPTH";

        public const string LevelName = "LEVEL_NAME";
    }
}
