namespace WcfDataService.Code.GridComponentData
{
	/// <summary>
	/// Excel row
	/// </summary>
	public class ExcelRow
	{
	}
}
