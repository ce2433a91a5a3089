/*
 * Holds a named dashboard theme: a serializable list of styles, a default flag and a theme type.
 * It also resolves styles by name for the code that draws dashboards. Callers use
 * GetCurrentOrDefaultStyle, which asks the private GetStyle for the requested name, then for a
 * fallback name, and finally builds a new instance. GetStyle checks the theme's own Styles before
 * the static DefaultStyles table. GetColorizer turns the theme's ColorStyle entries into a map
 * from name to color. Equality and hashing rest on Name alone, so two themes with the same Name
 * compare equal whatever styles they carry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    /// <summary>
    /// Written through the Wcf document engine under this category, and only members marked
    /// DataMember become part of the contract.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "DashboardTheme")]
    [DataContract]
    public class DashboardTheme : InsightObject
    {
        /// <summary>
        /// Matches the initial value of _themeType, so a theme built with the implicit
        /// parameterless constructor reports this type until ThemeType is set.
        /// </summary>
        public const EThemeType DefaultThemeType = EThemeType.Metro;

        /// <summary>
        /// New objects start with an empty list. DataContractSerializer does not run field
        /// initializers when it deserializes, so a theme read from data without Styles can hold
        /// null here. That is why GetStyle and GetColorizer test for null before using the list.
        /// </summary>
        private StylesList _styles = new StylesList();
        /// <summary>
        /// Also skipped on deserialization, so a payload without ThemeType leaves the enum's zero
        /// value rather than this initializer.
        /// </summary>
        private EThemeType _themeType = EThemeType.Metro;
        private bool _isDefault;
        /// <summary>
        /// The setter accepts any list, null included; with null, every lookup falls through to
        /// DefaultStyles and GetColorizer yields an empty map.
        /// </summary>
        [DataMember]
        public StylesList Styles
        {
            get { return _styles; }
            set { _styles = value; }
        }

        /// <summary>
        /// Stored and serialized only; no code in this class reads it when resolving styles.
        /// </summary>
        [DataMember]
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }

        }

        /// <summary>
        /// Serialized with the theme; style lookup here does not depend on it.
        /// </summary>
        [DataMember]
        public EThemeType ThemeType
        {
            get { return _themeType; }
            set { _themeType = value; }

        }

        /// <summary>
        /// Never returns null, because the last step constructs a T. Example:
        /// GetCurrentOrDefaultStyle&lt;TextStyle&gt;("Line style", "Component style") on a theme
        /// with no styles of its own finds "Line style" in DefaultStyles as a BorderStyle, which
        /// the type test rejects, so the first lookup gives null. The second lookup then finds
        /// "Component style" as a TextStyle and returns that shared default instance.
        /// </summary>
        public T GetCurrentOrDefaultStyle<T>(string style, string defaultStyleName) where T : BaseStyle, new()
        {
            // The first lookup can return a theme style or a default, so a theme entry for this
            // name wins only when it is of type T.
            T stl = GetStyle<T>(style);
            if (stl == null)
            {
                // The fallback name goes through the same two-level lookup, theme first and
                // defaults second.
                stl = GetStyle<T>(defaultStyleName);
                if (stl == null)
                {
                    // Last resort: a style from T's parameterless constructor. It is not added to
                    // Styles, so each such call gets a separate object, and changes to it are not
                    // kept.
                    stl = new T();
                }
            }
            return stl;
        }

        /// <summary>
        /// Built-in styles, looked up by exact, case-sensitive Name when a theme has no entry of
        /// the requested type. The array is static and its elements are shared: a style returned
        /// from here is the same object for every theme, so changing its properties changes the
        /// default everywhere. readonly fixes only the array reference. The gradient backgrounds
        /// pass start (0.5, 0.0) and end (0.5, 1.0), so their color changes only along Y. In the
        /// grid header gradients two stops share offset 0.5, so the color switches sharply there
        /// instead of blending.
        /// </summary>
        public static readonly BaseStyle[] DefaultStyles = new BaseStyle[]
        {
            #region border styles
            new BorderStyle("Component border style", "#FFCCCCCC", 1),
            new BorderStyle("Line style", "#FFCCCCCC", 1),
            new BorderStyle("Component title border style", "Transparent", 0),
            #endregion

            #region text styles
            new TextStyle("Cell counts label style", null, new Font("Arial", 11, false, false, false, "Black"), EAlignType.Left),
            new TextStyle("Dashboard text style", new SolidBackground("#FFFFFFFF"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Tooltip style", new SolidBackground("#FFFFFFFF"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Axis title style", null, new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Axis label style", null, new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane path style", new SolidBackground("#FFEBF1DF"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane alt path style", new SolidBackground("#FFD7E3BF"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane selected path style", new SolidBackground("#FFFF0000"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new BorderStyle("Swimlane correct transition style", "#FF000000", 1),
            new BorderStyle("Swimlane partial transition style", "#FF000000", 1),
            new BorderStyle("Swimlane wrong transition style", "#FF000000", 1),
            new BorderStyle("Swimlane selected transition style", "#FFFF0000", 1),
            new TextStyle("Swimlane step label style", null, new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane selected step label style", null, new Font("Arial", 11, false, false, false, "#FFFF0000"), EAlignType.Left),
            new TextStyle("Swimlane step instances count style", null, new Font("Arial", 11, false, false, false, "#FFFF0000"), EAlignType.Left),
            new TextStyle("Swimlane path instances count style", null, new Font("Arial", 13, false, true, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane path instances percent style", null, new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),

            new TextStyle("Process chart step style", new SolidBackground("#FFE8EEF7"), new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Process chart start step style", new LinearGradientBackground(
                                                                new List<BackgroundGradientStop>(3)
                                                                {
                                                                    new BackgroundGradientStop("#FFD7FFD7", 0.0),
                                                                    new BackgroundGradientStop("#FFEEFFEE", 0.5),
                                                                    new BackgroundGradientStop("#FFD7FFD7", 1.0)
                                                                }, 0.5, 0.0, 0.5, 1.0), 
                                                                new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Process chart finish step style", new LinearGradientBackground(
                                                                new List<BackgroundGradientStop>(3)
                                                                {
                                                                    new BackgroundGradientStop("#FFFFD6DF", 0.0),
                                                                    new BackgroundGradientStop("#FFFFF0F0", 0.5),
                                                                    new BackgroundGradientStop("#FFFFD6DF", 1.0)
                                                                }, 0.5, 0.0, 0.5, 1.0), 
                                                                new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Process chart step instances count style", null, new Font("Arial", 11, false, false, false, "#FFFF0000"), EAlignType.Left),
            new TextStyle("Process chart transitions count style", null, new Font("Arial", 11, false, false, false, "#FF548BD4"), EAlignType.Center),
            new TextStyle("Process chart transitions time style", null, new Font("Arial", 11, false, false, false, "#FF548BD4"), EAlignType.Center),
            new TextStyle("Process chart exception transitions count style", null, new Font("Arial", 11, false, false, false, "#FF548BD4"), EAlignType.Center),
            new TextStyle("Process chart selected transitions count style", null, new Font("Arial", 11, false, false, false, "#FFFF0000"), EAlignType.Center),
            new BorderStyle("Process chart transition style", "#FF548BD4", 1),
            new BorderStyle("Process chart exception transition style", "#FF548BD4", 1),
            new BorderStyle("Process chart selected transition style", "#FFFF0000", 1),
            new BorderStyle("Process chart step border style", "#FF000000", 1),
            new BorderStyle("Process chart start step border style", "#FF000000", 1),
            new BorderStyle("Process chart finish step border style", "#FF000000", 1),
            new BorderStyle("Process chart selected step border style", "#FFFF0000", 1),
            #endregion

            #region labels styles
            new TextStyle("Legend item style", null, new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Left),
            #endregion

            #region default text styles
            new TextStyle("Component title style", new SolidBackground("White"), new Font("Arial", 12, false, true, false, "Black"), EAlignType.Left),
            new TextStyle("Component style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Chart style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Swimlane chart style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Process chart style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Spark line style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Menu style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Search panel style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Record form style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Global filters style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Global filter item style", null, new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Driver style", new SolidBackground("White"), new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Label background style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Button style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Button hover style", new SolidBackground("Gray"), new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Parameter driver style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Time window style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("View style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Label style", null, new Font("Arial", 12, false, false, false, "#FF000000"), EAlignType.Right),
            new TextStyle("Menu item style", new SolidBackground("#FFA5BEE6"),  new Font("Arial", 14, false, true, false, "Black"), EAlignType.Left),
            new TextStyle("Menu item hover style", new SolidBackground("#FF294A7D"),  new Font("Arial", 14, false, true, false, "Black"), EAlignType.Left),
            new TextStyle("Menu item selected style", new SolidBackground("#FF294A7D"),  new Font("Arial", 14, false, true, false, "White"), EAlignType.Left),
            new TextStyle("Driver item style", new SolidBackground("White"),  new Font("Arial", 14, false, false, false, "Black"), EAlignType.Left),
            new TextStyle("Driver item hover style", new SolidBackground("#FFE6F3F7"),  new Font("Arial", 14, false, false, false, "Black"), EAlignType.Left),
            new TextStyle("Driver item selected style", new SolidBackground("#FFCBE6EF"),  new Font("Arial", 14, false, false, false, "Black"), EAlignType.Left),
            new TextStyle("Tree map group style", null,  new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Tree map item style", null,  new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Shape text style", null,  new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("City text style", null,  new Font("Arial", 9, false, false, false, "#FF000000"), EAlignType.Center),
            new BorderStyle("Tree map group border style", "#FF000000", 1),
            new BorderStyle("Tree map item border style", "#FF000000", 1),

            #endregion

            #region palettes
            new PaletteStyle("Chart default palette style", new string[]
            {
                "#FF92B2B2",
                "#FF9DBD57",
                "#FFC4B178",
                "#FFC2876B",
                "#FFB4A2DB",
                "#FF9BD4AD",
                "#FF97B1C4",
                "#FFE38888",
                "#FFF0CB5B",
                "#B8CCE4",
                "#632523",
                "#E6B9B8",
                "#948B54",
                "#FF0000",
                "#CCC0DA",
                "#808080",
                "#974807",
                "#60497B",
                "#31849B",
                "#FCD5B4",
            })
            #endregion
            ,
            #region scatters
            new BorderStyle("Scatter cluster style", "Gray", 3),
            new BorderStyle("Scatter selected cluster style", "Brown", 3),
            new BorderStyle("Scatter alt dot style", "#8000FFFF", 3),
            new BorderStyle("Scatter dot style", "#80FF00FF", 3),
            new BorderStyle("Scatter mean line style", "Red", 3),
            new BorderStyle("Scatter median line style", "Green", 3),
            new TextStyle("Scatter reject style", null, new Font("Arial", 11, false, false, false, "Red"), EAlignType.Center),
            new TextStyle("Scatter not reject style", null, new Font("Arial", 11, false, false, false, "Green"), EAlignType.Center),
            new BorderStyle("Scatter percentile line style", "Black", 3),
            new BorderStyle("Scatter standard deviation style", "Gray", 3),
            #endregion
            #region grid
            new TextStyle("Grid text style", null, new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Grid number style", null, new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Right),
            new TextStyle("Grid headers text style", new LinearGradientBackground(
                                                                new List<BackgroundGradientStop>(4)
                                                                {
                                                                    new BackgroundGradientStop("#FFF9F9F9", 0.0),
                                                                    new BackgroundGradientStop("#FFF9F9F9", 0.5),
                                                                    new BackgroundGradientStop("#FFEDEDED", 0.5),
                                                                    new BackgroundGradientStop("#FFF7F7F7", 1.0)
                                                                }, 0.5, 0.0, 0.5, 1.0), 
                                                                new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Center),
                                                                
            new TextStyle("Grid headers text hover style", new LinearGradientBackground(
                                                                new List<BackgroundGradientStop>(4)
                                                                {
                                                                    new BackgroundGradientStop("#FFC6E6F7", 0.0),
                                                                    new BackgroundGradientStop("#FFC6E6F7", 0.5),
                                                                    new BackgroundGradientStop("#FF98D3F2", 0.5),
                                                                    new BackgroundGradientStop("#FFC3E4F6", 1.0)
                                                                }, 0.5, 0.0, 0.5, 1.0), 
                                                                new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new TextStyle("Grid footer style", null,  new Font("Century Gothic", 12, false, false, false, "#606060"), EAlignType.Left),
            new TextStyle("Point label style", null,  new Font("Arial", 11, false, false, false, "#FF000000"), EAlignType.Center),
            new BorderStyle("Grid line style", "#FFAAAAAA", 1),
            new BorderStyle("Grid cell border style", "#FFAAAAAA", 1),
            new TextStyle("Grid total style", new SolidBackground("#FFFFFFE1"),  new Font("Verdana", 11, false, false, false, "#FF000000"), EAlignType.Left),
            new BorderStyle("Chart axis style", "#FF7F7F7F", 1),
            new TextStyle("Hover text style", null, new Font("Verdana", 14, true, true, true, "#0000FF"), EAlignType.Left),
            new TextStyle("Process control statistic value style", null, new Font("Verdana", 12 , false, false, false, "#FF00FF00"), EAlignType.Left),
            new TextStyle("Wrap button style", new SolidBackground("#FF8A00"), new Font("Arial",  12, false, false, false, "#FF000000"), EAlignType.Left),
            new TextStyle("Nowrap button style", new SolidBackground("#666666"), new Font("Arial",  12, false, false, false, "#FF000000"), EAlignType.Left),
            #endregion
            #region threshold
            new BorderStyle("Threshold line style", "#FFFF0000", 2),
            #endregion

        };

        /// <summary>
        /// Looks in the theme's own Styles first and takes the first entry with that name,
        /// returning it only if it is a T. Otherwise, and also when Styles is null or lacks the
        /// name, it takes the first default with that name and casts it with as, so a default of
        /// another type gives null. A theme entry of the wrong type therefore does not hide a
        /// default of the right type under the same name.
        /// </summary>
        private T GetStyle<T>(string name) where T : BaseStyle
        {
            var defStyles = GetDefaultStyles();
            // ContainsName and the indexer each scan the list from the start, so a hit costs two
            // linear passes, and both settle on the first entry with the name.
            if (Styles != null && Styles.ContainsName(name))
            {
                var stl = Styles[name];
                // The type test keeps the explicit cast from throwing when a theme entry shares a
                // name with a style of another kind.
                if (stl is T)
                    return (T)stl;
            }
            // Names match by string ==, which is ordinal and case-sensitive. The result is null
            // when no default has the name or when the matching default is not a T.
            return defStyles.FirstOrDefault(baseStyle => baseStyle.Name == name) as T;
        }

        /// <summary>
        /// Returns the shared DefaultStyles array itself, typed as an enumerable, not a copy.
        /// </summary>
        public static IEnumerable<BaseStyle> GetDefaultStyles()
        {
            return DefaultStyles;
        }



        /// <summary>
        /// Colorizer that resolves "customColor_Name" colors to the colors of the theme's
        /// ColorStyles (by style name; a later style of a name wins).
        /// </summary>
        public IColorizer GetColorizer()
        {
            // Keys use the Dictionary default comparer, so names match ordinally and
            // case-sensitively.
            var customColors = new Dictionary<string, string>();
            // A null style list yields a colorizer with an empty map.
            if (_styles != null)
            {
                // OfType skips every style that is not a ColorStyle. Entries with a null or empty
                // name are filtered out, since a null key would make the dictionary indexer throw.
                foreach (ColorStyle colorStyle in _styles.OfType<ColorStyle>().Where(s => !string.IsNullOrEmpty(s.Name)))
                {
                    // Indexer assignment rather than Add, so a repeated name overwrites the
                    // earlier color instead of throwing.
                    customColors[colorStyle.Name] = colorStyle.Color;
                }
            }
            return new Colorizer(customColors);
        }

        /// <summary>
        /// Uses Name alone, the same identity that Equals and GetHashCode rely on.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }



        /// <summary>
        /// Two distinct themes are equal when their Names are equal by string equality, and two
        /// null Names count as equal. Styles, IsDefault and ThemeType are not compared.
        /// </summary>
        public bool Equals(DashboardTheme other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Name, Name);
        }

        /// <summary>
        /// The exact-type check means an instance of a subclass never equals a DashboardTheme, even
        /// with the same Name, which keeps the comparison symmetric.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(DashboardTheme)) return false;
            return Equals((DashboardTheme)obj);
        }

        /// <summary>
        /// Hashes Name only, so themes that are equal under Equals share a hash, and a null Name
        /// hashes to 0. Renaming a theme used as a dictionary key or stored in a hash set changes
        /// its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name != null ? Name.GetHashCode() : 0);
        }

    }
}
