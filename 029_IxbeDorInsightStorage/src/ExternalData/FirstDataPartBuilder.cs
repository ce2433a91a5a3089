/*
 * Claims only the first row of each group of rows that share a key. The first row seen while Keys
 * is empty is taken as My and its key is recorded. Later rows with the same key count as
 * MyWithoutExtracting, and rows with any other key count as NotMy. Keys is emptied by
 * RowExtracted, which the parent's AfterExtractData calls on child FirstDataPartBuilders once
 * their own AfterExtractData has run, so the next group can be claimed.
 */
namespace IxbeDor.Insight.Storage.ExternalData
{
    public class FirstDataPartBuilder : DataPartBuilder
    {
        public FirstDataPartBuilder(EventStructureBuilder builder)
            : base(builder)
        {
        }

        public override EDataOwner IsMyData(ExternalDataRow dataRow)
        {
            DataOwner = EDataOwner.NotMy;

            var key = GetKey(dataRow);

            // Example: with Keys empty, a row with key A is claimed as My. A later row with key A
            // returns MyWithoutExtracting, and a row with key B returns NotMy until Keys is
            // cleared.
            if (Keys.Count == 0)
            {
                DataOwner = EDataOwner.My;
                Keys.Add(key);
            }
            else if (Keys.Contains(key))
            {
                DataOwner = EDataOwner.MyWithoutExtracting;
            }

            return DataOwner;
        }

        public override void AfterExtractData()
        {
            foreach (DataPartBuilder childBuilder in _childBuilders)
            {
                childBuilder.AfterExtractData();

                if (childBuilder is FirstDataPartBuilder)
                {
                    childBuilder.RowExtracted();
                }
            }
        }

        public override void RowExtracted()
        {
            Keys.Clear();
        }
    }
}
