/*
 * A document that is identifiable and exposes its visibility setting.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public interface IVisibilityDocument : IDocumentMarker, IIdentifiable
    {
        DocumentVisibility Visibility { get; }
    }
}
