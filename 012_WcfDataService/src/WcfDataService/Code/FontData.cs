/*
 * Pairs a file name with its raw byte content, both fixed at construction.
 */
namespace WcfDataService.Code
{
    class FontData
    {
        public readonly string FileName;
        public readonly byte[] Data;

        public FontData(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }
    }
}
