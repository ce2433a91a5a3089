using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code
{
    public partial class DocumentProvider
    {
        /// <summary>
        /// The guide's sections: one per asked category, in the order asked, with the project's
        /// document descriptors of that category.
        /// </summary>
        public GuideSection[] GetGuideData(ComponentToken token, List<string> categories)
        {
            var repository = GetRepository(token);
            return categories.Select(category => new GuideSection
            {
                Category = category,
                Documents = repository.LoadDescriptors(new[] { category }).ToList()
            }).ToArray();
        }
    }
}
