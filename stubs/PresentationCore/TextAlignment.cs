// Stand-in for System.Windows.TextAlignment (WPF PresentationCore), which Mono lacks.
namespace System.Windows
{
    public enum TextAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justify = 3
    }
}
