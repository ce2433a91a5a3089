/*
 * Holds a rectangular cell range given by a start CellLink and an end CellLink, parsed from text
 * like "A1:B2" or a single "C3", and expands it into every cell it covers. The cell list is built
 * once in the constructor, so AllLinks reflects LinkStart and LinkEnd as they were at
 * construction.
 */
using System;
using System.Collections.Generic;

namespace WcfDataService.Code.Excel
{
    public class CellLinkRange
    {
        public CellLink LinkStart;
        public CellLink LinkEnd;

        public CellLinkRange(CellLink startLink, CellLink endLink)
        {
            LinkStart = startLink;
            LinkEnd = endLink;
            AllLinks = GetAllLinks();
        }

        public static CellLinkRange TryCreate(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
                return null;

            // The input is uppercased so that CellLink parsing, which accepts only A-Z, also takes
            // lowercase text. Empty pieces are dropped, so "A1::B2" still yields two parts.
            var splittedLink = link.ToUpperInvariant().Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (splittedLink.Length > 2)
                return null;

            foreach (var locLink in splittedLink)
            {
                // Each part is validated with TryCreate first, so the explicit conversions below
                // do not throw on unparsable text.
                if (CellLink.TryCreate(locLink) == null)
                    return null;
            }

            // A single address becomes a one-cell range whose start and end are the same link.
            return splittedLink.Length == 2 ? new CellLinkRange((CellLink)splittedLink[0], (CellLink)splittedLink[1]) : new CellLinkRange((CellLink)splittedLink[0], (CellLink)splittedLink[0]);
        }

        public List<CellLink> AllLinks { get; private set; }

        public override string ToString()
        {
            // A one-cell range prints without a colon; "$" markers on the endpoints are kept.
            return LinkStart == LinkEnd ? LinkStart.ToString() : string.Format("{0}{1}{2}", LinkStart, ":", LinkEnd);
        }

        List<CellLink> GetAllLinks()
        {
            List<CellLink> cellsLinks = null;
            if (LinkStart != LinkEnd)
            {
                var linkStart = LinkStart;
                var linkStop = LinkEnd;

                cellsLinks = new List<CellLink>();
                // Columns run in the outer loop, so "A1:B2" yields A1, A2, B1, B2. A start beyond
                // the end on either axis yields no cells, and the generated links carry no "$"
                // markers.
                for (int column = linkStart.Column; column <= linkStop.Column; ++column)
                    for (int row = linkStart.Row; row <= linkStop.Row; ++row)
                        cellsLinks.Add(CellLink.Create(column, row));
            }
            else
                cellsLinks = new List<CellLink> { LinkStart };

            return cellsLinks;
        }

        public static bool operator ==(CellLinkRange range1, CellLinkRange range2)
        {
            if (ReferenceEquals(range1, range2))
                return true;
            if ((object)range1 == null)
                return false;
            if ((object)range2 == null)
                return false;
            // Endpoints compare by index only, so fixed markers do not affect range equality.
            return range1.LinkStart == range2.LinkStart && range1.LinkEnd == range2.LinkEnd;
        }


        public static bool operator !=(CellLinkRange range1, CellLinkRange range2)
        {
            return !(range1 == range2);
        }

        public bool Equals(CellLinkRange obj)
        {
            return this == obj;
        }

        public override bool Equals(object obj)
        {
            return this == obj as CellLinkRange;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
