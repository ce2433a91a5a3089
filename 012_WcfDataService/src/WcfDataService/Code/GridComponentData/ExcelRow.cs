/*
 * Declares an empty public row class with no members or behavior.
 */
namespace WcfDataService.Code.GridComponentData
{
    public class ExcelRow
    {

    }
}
