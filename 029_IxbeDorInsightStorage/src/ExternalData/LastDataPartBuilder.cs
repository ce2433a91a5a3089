/*
 * Claims every row unconditionally. Extraction calls the base five-argument ExtractData with the
 * shared builder's EventData and Record and a true flag, then immediately calls AfterExtractData.
 */
namespace IxbeDor.Insight.Storage.ExternalData
{
    public class LastDataPartBuilder : DataPartBuilder
    {
        public LastDataPartBuilder(EventStructureBuilder builder)
            : base(builder)
        {
        }

        public override EDataOwner IsMyData(ExternalDataRow dataRow)
        {
            DataOwner = EDataOwner.My;
            return DataOwner;
        }

        public override void ExtractData(ExternalDataRow dataRow)
        {
            ExtractData(DataIndex, dataRow, Builder.EventData, Builder.Record, true);
            AfterExtractData();
        }
    }
}
