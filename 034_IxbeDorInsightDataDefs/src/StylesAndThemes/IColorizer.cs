/*
 * Pairs a color-mapping service with objects that report whether they need colorizing and then
 * colorize themselves through it.
 */
namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    public interface IColorizer
    {
	    string GetColor(string color);

		bool CanColorize { get; }
	}
	
    public interface ICustomColorize
    {
	     bool NeedColorize();
		 void Colorize(IColorizer colorizer);
    }
}
