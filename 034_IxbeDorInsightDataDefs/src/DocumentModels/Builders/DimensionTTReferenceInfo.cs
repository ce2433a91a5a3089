/*
 * Records a link from a dimension to a translation table document, with the dimension's id as the
 * document part and a fixed comment.
 */
using System;

using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class DimensionTTReferenceInfo : DocumentReferenceInfo
    {
        public DimensionTTReferenceInfo([NotNull] DocumentReference<TranslationTable> reference, [NotNull] DimensionItem dimension)
            : base(reference)
        {
            if (dimension == null) throw new ArgumentNullException("dimension");
                    
            DocumentPart = dimension.Id;
            PartType = EPartType.Dimension;
            Comment = string.Format("Translation Table for dimension.");
        }

        /// <summary>
        /// Here the link reports false, while the dimension filter entry reports true and also
        /// overrides CleanReference to clear its link.
        /// </summary>
        public override bool IsWeak
        {
            get { return false; }
        }

    }
}
