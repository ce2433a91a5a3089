namespace IxbeDor.Insight.DataDefs.FileStorage
{
    /// <summary>
    /// Kind of an item of a file storage listing (ItemInfo.ItemType holds it as a number).
    /// </summary>
    public enum ENIOSMasterDetailDataNodeTypes
    {
        Directory = 0,
        File = 1
    }
}
