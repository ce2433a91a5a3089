/*
 * Claims every row as its own and, on each ownership check, also sets the shared builder's
 * BreakEventsFlow to true.
 */
namespace IxbeDor.Insight.Storage.ExternalData
{
    public class MultipleDataPartBuilder : DataPartBuilder
    {
        public MultipleDataPartBuilder(EventStructureBuilder builder)
            : base(builder)
        {
        }

        public override EDataOwner IsMyData(ExternalDataRow dataRow)
        {
            Builder.BreakEventsFlow = true;
            DataOwner = EDataOwner.My;
            return DataOwner;
        }
    }
}
