/*
 * Three positions, Left, Right and Top, numbered zero to two.
 */
namespace WcfDataService.Code
{
    public enum EPosition
    {
        Left,
        Right,
        Top
    }
}
