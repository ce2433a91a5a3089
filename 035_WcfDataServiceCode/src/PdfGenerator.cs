/*
 * Renders one or more dashboard views of a report into a single PDF and returns its bytes.
 * Generate opens a page for each top-level view, stores that page's content area in _pageRect and
 * points the snapshot client at the view, then DrawView lays out the visible children in Z order.
 * If no grid in the view tree prints all records, children are paginated by their vertical
 * coordinates; otherwise DrawSpecialLayout walks the top and bottom anchor graph so components
 * placed below a growing grid follow it across pages. DrawComponent picks a renderer by component
 * type: server chart snapshots, grid generation, images, rich-text labels, filter shapes, lines, a
 * global filter table, or a nested view that recurses back into DrawView. CheckIfLower merges
 * results by keeping whichever page and bottom position lies further down the document.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using Ixbedor.Insight.Node.Client;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using WcfDataService.Code.PdfHelpers;
using Component = IxbeDor.Insight.DataDefs.Components.Component;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.InsightService;
using log4net;
using Page = dbAutoTrack.PDFWriter.Page;
using PageOrientation = dbAutoTrack.PDFWriter.PageOrientation;
using Point = System.Windows.Point;
using FontStyle = System.Drawing.FontStyle;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using TextAlignment = dbAutoTrack.PDFWriter.TextAlignment;
using TextStyle = IxbeDor.Insight.DataDefs.StylesAndThemes.TextStyle;
using PdfTextStyle = dbAutoTrack.PDFWriter.Graphics.TextStyle;
using TableStyle = dbAutoTrack.PDFWriter.Graphics.TableStyle;
using BorderStyle = IxbeDor.Insight.DataDefs.StylesAndThemes.BorderStyle;
using Border = dbAutoTrack.PDFWriter.Border;
using DocumentBase = IxbeDor.Insight.DataDefs.DocumentModels.DocumentBase;
using dbAutoTrack.PDFWriter;
using dbAutoTrack.PDFWriter.Graphics;

namespace WcfDataService.Code
{
    /// <summary>
    /// Per-run state lives in fields: _pageRect is overwritten for each top-level view, and the
    /// nested layout code reads it as the full content area of a page.
    /// </summary>
    internal class PdfGenerator
    {
        /// <summary>
        /// Padding in page units, used around rich text areas, menu item boxes and the single-line
        /// filter text. Menu items are spaced by three times this value: one margin on each side
        /// plus one gap.
        /// </summary>
        private const int RichTextBoxMargin = 3;
        /// <summary>
        /// Written into the PDF metadata as the document producer.
        /// </summary>
        internal const string Producer = "Examplesoft InsightBI";
        /// <summary>
        /// Top-level views. Each one starts on a new page, and each gets a bookmark when there is
        /// more than one. DrawView changes these ViewComponent objects in place (children removed,
        /// re-sorted and resized).
        /// </summary>
        private readonly List<ViewComponent> _views = new List<ViewComponent>();
        private readonly SessionDocuments _sessionDocuments;
        private readonly Report _report;
        private readonly LoginDataMap _userProperties;
        /// <summary>
        /// Forwarded to the snapshot client so chart images are rendered for this bookmark.
        /// </summary>
        private readonly Guid _bookmarkId;
        /// <summary>
        /// Created once for the generator. It is initialized again for every top-level view with
        /// that view's content size, and stopped after the view is drawn. Chart, map and grid-cell
        /// images come back from it as base64 strings.
        /// </summary>
        private readonly SnapshotClient _snapshotClient = new SnapshotClient(WebServiceProvider.Instance);
        /// <summary>
        /// Content area of the current top-level view's first page: margins, header and footer
        /// removed. The big-grid layout and pages reached through anchors use it as the full usable
        /// area of a page.
        /// </summary>
        private Rect _pageRect;
        private readonly static ILog Logger = LogManager.GetLogger(typeof(PdfGenerator));

        /// <summary>
        /// Forwarded unchanged to the snapshot client for every view.
        /// </summary>
        private readonly List<string> _urlParameters;

        /// <summary>
        /// The views sequence is enumerated into the private list here. The ViewComponent instances
        /// themselves are shared with the caller, and drawing changes them.
        /// </summary>
        internal PdfGenerator(SessionDocuments sessionDocuments, Report report, LoginDataMap userProperties,
            IEnumerable<ViewComponent> views, Guid bookmarkId, List<string> urlParameters)
        {
            _sessionDocuments = sessionDocuments;
            _report = report;
            _userProperties = userProperties;
            _bookmarkId = bookmarkId;
            _views.AddRange(views);
            _urlParameters = urlParameters;
        }

        // The form the service providers call: session, user and bookmark come from the report filters.
        internal PdfGenerator(ReportFiltersData filters, Report report, IEnumerable<ViewComponent> views,
            List<string> urlParameters, System.IServiceProvider services)
            : this(filters.SessionDocuments, report, filters.UserProperties, views, filters.BookmarkId, urlParameters)
        {
        }

        internal bool IsReport { get; set; }

        /// <summary>
        /// Builds the whole document. Every view goes through page creation, snapshot setup,
        /// drawing and snapshot shutdown in that order. Pages are appended to the document while
        /// drawing, so the final Generate call only serializes what is already there.
        /// </summary>
        public byte[] Generate()
        {
            // Creator and author are both set to the session user's name. The PDF writer's license
            // values come from the application settings.
            var document = new dbAutoTrack.PDFWriter.Document
            {
                Producer = Producer,
                Creator = _sessionDocuments.Session.User.Name,
                Author = _sessionDocuments.Session.User.Name,
                LicenseKey = ConfigurationManager.AppSettings["PdfWriterLicenseKey"],
                LicenseHash = ConfigurationManager.AppSettings["PdfWriterLicenseHash"]
            };

            float headerHeight;
            float footerHeight;
            // True only while the first view is drawn. A header or footer with OmmitFirst is
            // therefore skipped only on the very first page of the document, not on the first page
            // of each later view.
            bool firstPage = true;
            foreach (var viewObject in _views)
            {
                var page = CreatePage(document, _report, viewObject, _sessionDocuments, out headerHeight, out footerHeight, firstPage);
                // Content rect between margins, header and footer. Example on an 816x1056 page
                // with margins left 20, top 30, right 20, bottom 30, header 40 and footer 25: the
                // rect runs from (20,70) to (796,1001), so it is 776 wide and 931 high.
                _pageRect = new Rect(
                    new Point(_report.Settings.LeftMargin, _report.Settings.TopMargin + headerHeight),
                    new Point(page.Width - (float)_report.Settings.RightMargin, page.Height - (float)_report.Settings.BottomMargin - footerHeight));

                // Must happen before DrawView, because chart components ask this client for
                // snapshots while they are drawn. The content size is truncated to whole units:
                // 776.6 becomes 776.
                _snapshotClient.Initialize(viewObject.ParentId, viewObject.Id, _bookmarkId, _sessionDocuments.Session.Id,
                    _urlParameters, (int) _pageRect.Width, (int) _pageRect.Height);

                double componentY;
                // Top-level views start with the report's affected driver groups wrapped as
                // FilterGroup and an empty parent id chain. The chain grows by one id for each
                // nested view.
                DrawView(document, page, viewObject, _pageRect, out componentY, false, _report == null ?
                    new List<FilterGroup>() : _report.AffectedDriverGroups.Select(item => new FilterGroup(item)), new Guid[0]);

                // Every page created for later views passes firstPage as false, so their headers
                // and footers always show when enabled.
                firstPage = false;
                try
                {
                    // Failures when stopping the snapshot engine are only logged. The remaining
                    // views are still drawn and the document is still generated.
                    _snapshotClient.StopEngine();
                }
                catch (Exception ex)
                {
                    Logger.Error("Cannto stop snapshot service", ex);
                }
            }

            // All pages, including those created inside DrawView, DrawComponent and CreatePage,
            // are already in document.Pages at this point.
            return document.Generate();
        }

        /// <summary>
        /// Draws one view's children and returns the lowest page reached. componentY2 is the bottom
        /// position on that page. The view is changed in place: invisible children and their
        /// anchors are removed, children are sorted by ZOrder, and width and height are resized to
        /// the rect. nestedView suppresses the bookmark. A non-null viewHolder means the view sits
        /// inside a holder component and is drawn without pagination.
        /// </summary>
        private Page DrawView(dbAutoTrack.PDFWriter.Document document, Page page, ViewComponent viewComponent, 
            Rect pageRect, out double componentY2, Boolean nestedView, IEnumerable<FilterGroup> affectedGroups,
            IEnumerable<Guid> parentIds, ViewHolder viewHolder = null)
        {
            //Remove invisible components
            var invisibleComponents = viewComponent.Children.Where(item => item.Visible == false).ToArray();
            // Invisible children are removed from the collection and from ChildrenAnchors
            // together. Otherwise an anchor would keep referring to an id that is no longer among
            // the children, and the anchor layout would wait for a component that is never
            // printed.
            var components = viewComponent.Children.Where(item => item.Visible).ToArray();

            viewComponent.Children.Clear();
            viewComponent.Children.AddRange(components);
            var viewApperance = viewComponent.Appearance;
            viewApperance.ChildrenAnchors = viewApperance.ChildrenAnchors
                .Where(item => !invisibleComponents.Any(component => component.Id == item.Component1Id ||
                    component.Id == item.Component2Id)).ToList();

            // Project holder for the view's parent id within this session. It supplies the driver
            // groups and documents used by every drawing step below.
            var project = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_sessionDocuments.Session.Id, viewComponent.ParentId));
            // Entity driver changes for every Component child are preprocessed before any child is
            // drawn.
            ProcessEntityFilters(viewComponent, project, affectedGroups, _report.Filters, parentIds);

            // Copy of the incoming chain with this view's id appended. Children and nested views
            // receive it as their parent ids; the incoming sequence is left as it was.
            var currentParentIds = new List<Guid>(parentIds);
            currentParentIds.Add(viewComponent.Id);

            // Bookmarks are added only for top-level views, and only when the document holds more
            // than one view.
            if (_views.Count > 1 && !nestedView)
            {
                document.Bookmarks.Add(new Bookmark(viewComponent.Name, page));
            }

            //to shift page to new one
            componentY2 = (float)pageRect.Bottom;

            var children = new List<BaseComponent>(viewComponent.Children);
            // Ascending ZOrder, so lower components are drawn first and higher ones paint over
            // them.
            children.Sort((a, b) => a.ComponentAppearance.ZOrder.CompareTo(b.ComponentAppearance.ZOrder));

            viewComponent.Children.Clear();
            viewComponent.Children.AddRange(children);

            // Width is resized by the difference between the content width and the designed width.
            // Example: a view designed 1000 wide on a 776-wide rect is resized by -224.
            ViewResizeHelper.ResizeView(viewComponent, true, pageRect.Width - viewApperance.ViewWidth);

            var currentPage = page;
            // A grid that prints all records anywhere in this view, including nested views,
            // switches to the anchor-driven layout, which lets content grow and flow across pages.
            if (!HasBigGrid(viewComponent, project, affectedGroups))
            {
                var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
                // Height is resized only here. Big-grid views keep their designed heights and are
                // positioned through anchors instead.
                ViewResizeHelper.ResizeView(viewComponent, false, pageRect.Height - viewApperance.ViewHeight);

                // A view drawn directly rather than through a holder is paginated by the vertical
                // coordinates of its children.
                if (viewHolder == null)
                {
                    //Draw 
                    children = viewComponent.Children.ToList();
                    // Each pass draws, on the current page, every component that fits within the
                    // rect height or starts at or above 0. The rest are shifted up by the smallest
                    // Y1 among the overflowing ones. That smallest one then starts at 0 and is
                    // drawn on the next pass, so every pass draws at least one component, even one
                    // taller than a page.
                    while (children.Count > 0)
                    {
                        var currentPageChildren = new List<BaseComponent>();
                        var currentChildren = children;

                        //Shift components according new page from current component
                        var componentsToShift = currentChildren.Where(item => item.ComponentAppearance.Coordinates.Y2 > pageRect.Height);
                        // DefaultIfEmpty yields a single null when nothing overflows, which gives
                        // 0. Example: with a rect 931 high and overflowing components at Y1 900
                        // and 1000, the offset is 900 and they move to Y1 0 and 100 for the next
                        // page.
                        double y1 = componentsToShift.DefaultIfEmpty().Min(item => item != null ? item.ComponentAppearance.Coordinates.Y1 : 0);

                        // Loops over a copy because components are removed from children inside
                        // the loop.
                        foreach (var component in new List<BaseComponent>(children))
                        {
                            if (component.ComponentAppearance.Coordinates.Y2 <= pageRect.Height ||
                                component.ComponentAppearance.Coordinates.Y1 <= 0)
                            {
                                currentPageChildren.Add(component);
                                children.Remove(component);
                            }
                            else
                            {
                                // The shift is written into the component's own appearance
                                // coordinates, so the next pass measures against the page-relative
                                // position.
                                component.ComponentAppearance.Coordinates.Y1 -= y1;
                                component.ComponentAppearance.Coordinates.Y2 -= y1;
                            }
                        }

                        foreach (var c in currentPageChildren)
                        {
                            // Design coordinates are relative to the view, so the content rect
                            // origin is added to place them on the page.
                            var r = new Rect(pageRect.X + c.ComponentAppearance.X1, pageRect.Y + c.ComponentAppearance.Y1, c.ComponentAppearance.Width, c.ComponentAppearance.Height);
                            // Inherited groups are merged with the component's own affected driver
                            // groups.
                            var componentGroups = FilterGroup.MergeGroups(affectedGroups, c.GetAffectedDriverGroups(drivers));
                            double y;
                            // multiplePages is false, so DrawComponent never moves the component
                            // to another page. The pagination loop above handles that.
                            DrawComponent(document, viewComponent, page, pageRect, r, project, c, out y, componentGroups, false, currentParentIds.ToArray());
                        }

                        // A new page is created only while components remain. Its rect uses the
                        // same margins but this page's own header and footer heights, and it is
                        // not treated as a first page.
                        if (children.Count > 0)
                        {
                            float headerHeight;
                            float footerHeight;
                            page = CreatePage(document, _report, viewComponent, _sessionDocuments, out headerHeight, out footerHeight);

                            pageRect = new Rect(
                                new Point(_report.Settings.LeftMargin, _report.Settings.TopMargin + headerHeight),
                                new Point(page.Width - (float)_report.Settings.RightMargin, page.Height - (float)_report.Settings.BottomMargin - footerHeight));
                        }
                    }
                }
                else
                {
                    // Inside a holder, children are drawn at their resized coordinates on one
                    // page. The lowest result among them is tracked so the holder reports where
                    // its content ended.
                    foreach (var component in viewComponent.Children)
                    {
                        var r = new Rect(pageRect.X + component.ComponentAppearance.X1, pageRect.Y + component.ComponentAppearance.Y1, component.ComponentAppearance.Width, component.ComponentAppearance.Height);
                        // ForceGroupToAllComponents decides whether the groups inherited from
                        // outside the holder are merged in, or only the child's own driver groups
                        // apply.
                        var componentGroups = viewHolder.ForceGroupToAllComponents
                            ? FilterGroup.MergeGroups(affectedGroups, component.GetAffectedDriverGroups(drivers))
                            : component.GetAffectedDriverGroups(drivers);

                        double y;
                        var newPage = DrawComponent(document, viewComponent, page, pageRect, r, project, component, out y, componentGroups, false, currentParentIds.ToArray());
                        // Keeps currentPage and componentY2 at the furthest page and lowest bottom
                        // reached by any child.
                        CheckIfLower(document, newPage, ref currentPage, ref componentY2, y);
                    }
                }
            }
            else
            {
                // With a big grid the rect reaches down to the bottom of the main content area
                // (_pageRect.Bottom), not the rect of the component that holds this
                // view. This lets the special layout continue past the holder's own bounds.
                pageRect = new Rect(pageRect.X, pageRect.Y, pageRect.Width, Math.Max(0, _pageRect.Bottom - pageRect.Y));
                double componentY;
                // Inherited groups pass through for top-level views and for holders that force
                // them. Other holders give their children no inherited groups.
                var filterGroups = viewHolder == null || viewHolder.ForceGroupToAllComponents ? affectedGroups 
                    : new List<FilterGroup>();
                // The anchor layout returns the lowest page it reached, and its bottom position is
                // merged the same way as in the holder branch.
                var newPage = DrawSpecialLayout(viewComponent, project, document, page, pageRect, out componentY, filterGroups, currentParentIds.ToArray());
                CheckIfLower(document, newPage, ref currentPage, ref componentY2, componentY);
            }

            return currentPage;
        }

        /// <summary>
        /// For every child that is a Component (not just a BaseComponent), merges the inherited
        /// groups with the child's own driver groups. The result goes to EntityDriverProvider
        /// together with the report filters and the parent id chain.
        /// </summary>
        private void ProcessEntityFilters(ViewComponent viewComponent, ProjectStorageHolder project
            , IEnumerable<FilterGroup> affectedGroups, List<GroupFilter> filters, IEnumerable<Guid> parentIds)
        {
            // The project's working driver groups merged with the session's. The same merge is
            // repeated in most drawing methods.
            var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            foreach (var component in viewComponent.Children)
            {
                if (component is Component)
                {
                    var c = ((Component)component);
                    var componentGroups = FilterGroup.MergeGroups(affectedGroups, component.GetAffectedDriverGroups(drivers));
                    EntityDriverProvider.PreProcessEntityDriverChanges(c, project, filters, componentGroups, parentIds.ToList(), drivers);
                }
            }
        }

        /// <summary>
        /// Resolves a holder's view once and stores it on the holder. Later calls, from HasBigGrid
        /// and from DrawViewHolder, return the same stored instance, so changes made by DrawView
        /// are seen by both. When the holder yields no view, nothing is stored and the next call
        /// asks again.
        /// </summary>
        private ViewComponent GetView(ViewHolder viewHolder, List<FilterGroup> affectedFilterGroups, Guid defaultProjectId)
        {
            if (viewHolder.ViewComponent == null)
            {
                var view = viewHolder.GetView(_sessionDocuments.Session.User, defaultProjectId, _report.Filters, affectedFilterGroups);
                if (view != null)
                {
                    // A reference with an empty project id falls back to the project of the view
                    // that contains the holder.
                    var projectId = view.ProjectId == Guid.Empty ? defaultProjectId : view.ProjectId;
                    // The loaded view passes through CloneUtils.DeepClone before it is stored on
                    // the holder.
                    viewHolder.ViewComponent = CloneUtils.DeepClone<ViewComponent>(
                        ServiceProvider
                            .Instance
                            .LoadView(new ComponentToken(_sessionDocuments.Session.Id, projectId), view.ViewId, view.ViewName, true));

                    if (viewHolder.ViewComponent != null)
                    {
                        // ParentId is set to the resolved project, so DrawView and HasBigGrid look
                        // up the right project holder for the nested view.
                        viewHolder.ViewComponent.ParentId = projectId;
                    }
                }
            }

            return viewHolder.ViewComponent;
        }

        /// <summary>
        /// Converts a page size from 72-per-inch PDF units to 96-per-inch layout units. Example:
        /// 612x792 becomes 816x1056.
        /// </summary>
        static Point GetPageSize(PageSize pageSize, PageOrientation pageOrientation)
        {
            var page = new Page(pageSize, pageOrientation);
            return new Point(page.Width * 96d / 72d, page.Height * 96d / 72d);
        }

        /// <summary>
        /// Creates a page, draws its header and footer, fills the content area with the view's
        /// background color and appends the page to the document. The page is built from the scaled
        /// dimensions, so layout coordinates in 96-per-inch units map one to one onto page units.
        /// </summary>
        public static Page CreatePage(dbAutoTrack.PDFWriter.Document document, Report report, ViewComponent viewComponent, 
            SessionDocuments sessionDocuments, out float headerHeight, out float footerHeight, bool firstPage = false)
        {
            var size = GetPageSize((PageSize)report.Settings.PageSize, (PageOrientation)report.Settings.PageOrientation);

            var page = new Page((float)size.X, (float) size.Y);
            // The view's text style is looked up by its ComponentStyleName. Only a SolidBackground
            // in it changes the fill color.
            var viewStyle = sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(viewComponent.Appearance.ComponentStyleName, "View style");

            // The page is not yet in the document, so its number is the current count plus one;
            // the first page gets 1.
            headerHeight = AddCatchword(page, report.Settings, report.Settings.HeaderSettings, firstPage, true, sessionDocuments, document.Pages.Count + 1);
            footerHeight = AddCatchword(page, report.Settings, report.Settings.FooterSettings, firstPage, false, sessionDocuments, document.Pages.Count + 1);
            // White is used unless the view style has a solid background.
            var color = System.Windows.Media.Colors.White;

            if (viewStyle.Background is SolidBackground)
            {
                var solidBackground = (SolidBackground)viewStyle.Background;
                color = solidBackground.Color.GetColor();
            }

            var rgbColor = new RGBColor(color.R, color.G, color.B);

            // The fill spans the content area only: from the top margin plus header down to the
            // bottom margin minus footer, between the side margins. The header and footer already
            // drawn stay visible.
            page.Graphics.DrawRectangle((float)report.Settings.LeftMargin, (float)report.Settings.TopMargin + headerHeight, 
                page.Width - (float)report.Settings.RightMargin - (float)report.Settings.LeftMargin - 0,
                page.Height - (float)report.Settings.BottomMargin - (float)report.Settings.TopMargin - headerHeight - footerHeight, 
                0, LineStyle.Solid, null, rgbColor, GraphicsMode.FillAndStroke);


            // The page is added here, so callers find it at once in document.Pages. DrawComponent
            // relies on this to reach the next page by index.
            document.Pages.Add(page);

            return page;
        }

        /// <summary>
        /// Draws a header (header true) or a footer and returns the height it reserves. It returns
        /// 0 when the catchword is hidden. Exceptions are logged, and the height assigned before
        /// the failure is still returned.
        /// </summary>
        private static float AddCatchword(Page page, ReportSettings reportSettings, CatchwordSettings catchwordSettings,
            bool firstPage, bool header, SessionDocuments sessionDocuments, int pageNumber)
        {
            float height = 0;

            try
            {

                // Drawn when Show is set, except on the first page when OmmitFirst is set.
                if (catchwordSettings.Show && (!catchwordSettings.OmmitFirst || !firstPage))
                {
                    var textHtml = catchwordSettings.TextHtml;

                    height = (float)catchwordSettings.Height;

                    // The header sits at the top margin. The footer is bottom-aligned above the
                    // bottom margin. Example: page height 1056, bottom margin 30, footer 25 puts
                    // the footer at Y 1001.
                    var pageRect = header ? new Rect(reportSettings.LeftMargin, reportSettings.TopMargin, page.Width - reportSettings.LeftMargin - reportSettings.RightMargin, height)
                        : new Rect(reportSettings.LeftMargin, page.Height - reportSettings.BottomMargin - height, page.Width - reportSettings.LeftMargin - reportSettings.RightMargin, height);

                    // With AutoHeight, the template text is measured without drawing text, and the
                    // rect is rebuilt with the measured height. The measurement uses the text
                    // before placeholders are replaced.
                    if (catchwordSettings.AutoHeight)
                    {
                        height = DrawRichText(page, textHtml, pageRect, null, null, false, false);
                        pageRect = header ? new Rect(reportSettings.LeftMargin, reportSettings.TopMargin, page.Width - reportSettings.LeftMargin - reportSettings.RightMargin, height)
                            : new Rect(reportSettings.LeftMargin, page.Height - reportSettings.BottomMargin - height, page.Width - reportSettings.LeftMargin - reportSettings.RightMargin, height);
                    }

                    // Placeholders are replaced only for the text actually drawn.
                    var catchwordText = ReplaceCatchwordText(textHtml, sessionDocuments, pageNumber);

                    DrawRichText(page, catchwordText, pageRect, null, null, false);

                }
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't add catchword", ex);
            }

            return height;
        }

        /// <summary>
        /// Replaces each "[name]" token for the names in Constants.ReportProperties. Only user
        /// name, current date and page number get values; any other listed name is replaced by an
        /// empty string. Example: "Page [Page number]" on the fourth page becomes "Page 4".
        /// </summary>
        private static string ReplaceCatchwordText(string text, SessionDocuments sessionDocuments, int pageNumber)
        {
            string value, replace;
            for (var i = 0; i < Constants.ReportProperties.Length; i++)
            {
                value = Constants.ReportProperties[i];
                replace = string.Empty;
                switch (value)
                {
                    case "User name":
                        replace = sessionDocuments.Session.User.Name;
                        break;
                    case "Current date":
                        // The date uses the session's date-time format with the "Full" pattern.
                        replace = DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat, DateTime.Now, "Full", false);
                        break;
                    case "Page number":
                        replace = pageNumber.ToString(CultureInfo.InvariantCulture);

                        break;
                }

                text = text.Replace(string.Format("[{0}]", value), replace);
            }

            return text;
        }

        /// <summary>
        /// Anchor-driven layout. Roots are children with no top anchor to another component;
        /// anchors to the parent placeholder do not count. Passes over the roots repeat until every
        /// child is in printedComponents. Each root's followers are drawn recursively through their
        /// bottom anchors.
        /// </summary>
        private Page DrawSpecialLayout(ViewComponent viewComponent, ProjectStorageHolder project, dbAutoTrack.PDFWriter.Document document, Page page, Rect pageRect, 
            out double componentY2, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            componentY2 = pageRect.Y;
            var components = new List<BaseComponent>(viewComponent.Children);
            var firstComponents = new List<BaseComponent>();
            var viewAppearance = viewComponent.Appearance;

            foreach (var component in components)
            {
                // Top anchors that point to the parent placeholder id are dropped, so only
                // component-to-component anchors decide whether a child is a root.
                var anchors = viewAppearance.FindAnchors(component.Id, EResizeType.Top);
                foreach (var top in new List<Anchor>(anchors))
                {
                    var currentComponentId = top.Component1Id == component.Id ? top.Component2Id : top.Component1Id;
                    if (currentComponentId == Constants.ParentComponentAnchorId)
                    {
                        //Remove parent anchors
                        anchors.Remove(top);
                    }
                }

                if (anchors.Count == 0)
                {
                    firstComponents.Add(component);
                }
            }

            // Id of each drawn component mapped to its bottom position and page. Components
            // anchored below read their start position from it.
            var printedComponents = new Dictionary<Guid, Pair<double, Page>>();

            var currentPage = page;

            // A follower whose other predecessors are still undrawn is skipped by the recursion. A
            // later pass starting from the roots reaches it again once those predecessors are
            // recorded.
            while (printedComponents.Count < viewComponent.Children.Count)
            {
                foreach (var component in firstComponents)
                {
                    double ypos;
                    // Every root starts from the original page and rect. Only the merged result
                    // moves currentPage and componentY2.
                    var newPage = DrawSpecialLayoutComponent(document, page, pageRect, viewComponent, project, components, component, viewAppearance,
                        printedComponents, out ypos, affectedGroups, parentIds);
                    CheckIfLower(document, newPage, ref currentPage, ref componentY2, ypos);
                }
            }

            return currentPage;
        }

        /// <summary>
        /// Draws one component once all its top-anchored predecessors are drawn, then recurses into
        /// the components anchored below it. It returns early, without drawing, while any
        /// predecessor is missing. The returned page and componentY2 are the lowest reached by this
        /// component and its followers.
        /// </summary>
        private Page DrawSpecialLayoutComponent(dbAutoTrack.PDFWriter.Document document, Page page, Rect pageRect, ViewComponent viewComponent, 
            ProjectStorageHolder project, IEnumerable<BaseComponent> allComponents, BaseComponent component,  
            ViewAppearance viewAppearance, Dictionary<Guid, Pair<double, Page>> printedComponents, out double componentY2, 
            IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var currentPage = page;
            // The code treats this component's top anchors as the components that must be drawn
            // before it.
            var leftAnchors = viewAppearance.FindAnchors(component.Id, EResizeType.Top);

            componentY2 = pageRect.Y;
            if (leftAnchors.Select(topAnchor =>
                topAnchor.Component1Id == component.Id ? topAnchor.Component2Id : topAnchor.Component1Id)
                .Any(otherComponentId => !printedComponents.ContainsKey(otherComponentId) &&
                    otherComponentId != Constants.ParentComponentAnchorId))
            {
                return page;
            }

            // Designed position relative to the rect, used when no drawn predecessor overrides it.
            var componentYPos = pageRect.Y + component.ComponentAppearance.Y1;
            foreach (var anchor in leftAnchors)
            {
                var otherComponentId = anchor.Component1Id == component.Id ? anchor.Component2Id : anchor.Component1Id;
                if (otherComponentId != Constants.ParentComponentAnchorId)
                {
                    var otherComponent = viewComponent.Children.FirstOrDefault(item => item.Id == otherComponentId);
                    if (otherComponent != null)
                    {
                        // Every predecessor is guaranteed to be in printedComponents here because
                        // of the early return above.
                        var bottom = printedComponents[otherComponentId].First;
                        var newPage = printedComponents[otherComponentId].Second;
                        // Moves page and componentY2 to the predecessor's page and bottom when it
                        // lies further down.
                        CheckIfLower(document, newPage, ref page, ref componentY2, bottom);

                        // Keeps the designed gap below the predecessor. Example: predecessor
                        // designed Y2 300, drawn bottom 520, this component designed Y1 320 gives
                        // 520 + 320 - 300 = 540. With several predecessors, the value computed for
                        // the last one in the list is kept, using the lowest bottom seen so far.
                        componentYPos = componentY2 + (float) component.ComponentAppearance.Y1 - (float) otherComponent.ComponentAppearance.Y2;
                    }
                }
            }

            // A component can be reached through several anchors, so it is drawn and recorded only
            // once.
            if (!printedComponents.ContainsKey(component.Id))
            {
                var newComponentRect = new Rect(pageRect.X + (float)component.ComponentAppearance.X1, componentYPos,
                    (float)component.ComponentAppearance.Width, (float)component.ComponentAppearance.Height);

                // Holders that do not force groups use only their own driver groups; every other
                // component also receives the inherited groups.
                var affectedComponentGroups = !(component is ViewHolder) || ((ViewHolder) component).ForceGroupToAllComponents
                    ? FilterGroup.MergeGroups(affectedGroups, component.GetAffectedDriverGroups(drivers))
                    : component.GetAffectedDriverGroups(drivers);

                // multiplePages is true, so DrawComponent moves the component to the next page
                // when it overflows the rect.
                page = DrawComponent(document, viewComponent, page, pageRect, newComponentRect, project, component,
                    out componentY2, affectedComponentGroups, true, parentIds);
                printedComponents.Add(component.Id, new Pair<double, Page>(componentY2, page));
            }

            var resultPage = page;
            // Bottom anchors lead to the components placed below this one.
            var rightAnchors = viewAppearance.FindAnchors(component.Id, EResizeType.Bottom);
            foreach (var anchor in rightAnchors)
            {
                var otherComponentId = anchor.Component1Id == component.Id ? anchor.Component2Id : anchor.Component1Id;
                var otherComponent = allComponents.FirstOrDefault(item => item.Id == otherComponentId);
                if (otherComponent != null)
                {
                    // Compares the page this component ended on with the page the call started on.
                    var isSamePage = document.Pages.IndexOf(page) == document.Pages.IndexOf(currentPage);

                    // Followers on the same page keep the inherited rect. Once the layout has
                    // moved to a later page, followers use the full content rect _pageRect.
                    var newPageRect = new Rect(pageRect.X, isSamePage ? pageRect.Y : _pageRect.Y, 
                        pageRect.Width, isSamePage ? pageRect.Height : _pageRect.Height);
                    
                    double componentYPosOut;

                    var newPage = DrawSpecialLayoutComponent(document, page, newPageRect, viewComponent, project, allComponents, otherComponent, viewAppearance,
                        printedComponents, out componentYPosOut, affectedGroups, parentIds);
                    // resultPage and componentY2 end up at the lowest point of this component and
                    // all its followers.
                    CheckIfLower(document, newPage, ref resultPage, ref componentY2, componentYPosOut);
                }
            }

            return resultPage;
        }

        /// <summary>
        /// Keeps the position further down the document. A later page index wins; on the same page
        /// the larger bottom wins. Example: page 2 at 300 against page 3 at 100 gives page 3 at
        /// 100; page 2 at 300 against page 2 at 450 gives 450. A page missing from the document has
        /// index -1 and never wins.
        /// </summary>
        private void CheckIfLower(dbAutoTrack.PDFWriter.Document document, Page currentPage, ref Page page, ref double componentY2, double currentComponentY2)
        {
            if (document.Pages.IndexOf(currentPage) > document.Pages.IndexOf(page) ||
                document.Pages.IndexOf(currentPage) == document.Pages.IndexOf(page) && componentY2 < currentComponentY2)
            {
                page = currentPage;
                componentY2 = currentComponentY2;
            }
        }

        /// <summary>
        /// True when any child is a grid with PrintAllRecords, or when any holder's view contains
        /// one, searched recursively. Resolving holders through GetView stores their views on the
        /// holders as a side effect. A null view gives false.
        /// </summary>
        private bool HasBigGrid(ViewComponent viewComponent, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedFilterGroups)
        {
            if (viewComponent != null)
            {
                var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
                foreach (var component in viewComponent.Children)
                {
                    if (ComponentDescriptor.IsGridComponent(component.ComponentAppearance.ComponentType) &&
                        component.GenericComponentAppearance<GridAppearance>().GridPrintSettings.PrintAllRecords)
                    {
                        return true;
                    }

                    if (component is ViewHolder)
                    {
                        var viewSettings = (ViewHolder) component;
                        var viewObject = GetView(viewSettings, FilterGroup.MergeGroups(affectedFilterGroups, 
                            ((BaseComponent) viewSettings).GetAffectedDriverGroups(drivers)), viewComponent.ParentId);
                        // A nested view is checked with its own project holder, looked up from the
                        // ParentId that GetView set.
                        if (viewObject != null && HasBigGrid(viewObject,
                            ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_sessionDocuments.Session.Id, viewObject.ParentId)), affectedFilterGroups))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Draws one component and returns the page it ended on; componentY2 is its bottom there.
        /// Invisible or non-printable components return the page unchanged, with the rect bottom as
        /// componentY2. Any exception is caught and replaced by a grey box showing an error
        /// message, so the rest of the document still renders.
        /// </summary>
        private Page DrawComponent(dbAutoTrack.PDFWriter.Document document, ViewComponent viewComponent, Page page, Rect pageRect, Rect componentRect, ProjectStorageHolder project,
            BaseComponent component, out double componentY2, List<FilterGroup> affectedGroups, bool multiplePages, Guid[] parentIds)
        {
            componentY2 = componentRect.Bottom;

            try
            {
                // Skipped when hidden, when its type is not printable, or when printing is turned
                // off in its print settings.
                if (!component.Visible ||
                    !ComponentDescriptor.IsPrintable(component.ComponentAppearance) ||
                    !component.ComponentAppearance.PrintSettings.PrintComponent)
                {
                    return page;
                }

                //Shift component rect based on current page size
                if (componentRect.Bottom > pageRect.Bottom && multiplePages)
                {
                    // An existing next page is reused; a new one is created only when this is the
                    // last page. Example: a component overflowing page index 1 of three pages
                    // moves to index 2.
                    var index = document.Pages.IndexOf(page);
                    if (document.Pages.Count <= index + 1)
                    {
                        float headerHeight;
                        float footerHeight;
                        page = CreatePage(document, _report, viewComponent, _sessionDocuments, out headerHeight, out footerHeight);
                    }
                    else
                    {
                        page = document.Pages[index + 1];
                    }

                    // The component is placed at the top of the content area on the next page,
                    // keeping its height. The pageRect passed in is left unchanged.
                    componentRect.Y = pageRect.Y;
                    componentY2 = (componentRect.Y + componentRect.Height);
                }
                    
                // A title is drawn only when it is shown and its print setting allows it. It takes
                // space out of componentRect before the content is drawn.
                if (component.ComponentAppearance.ShowTitle && component.ComponentAppearance.PrintSettings.PrintTitle)
                {
                    var position = GetTitlePosition(component.ComponentAppearance);

                    var titleWidth = component.ComponentAppearance.TitleWidth;
                    var height = component.ComponentAppearance.Height;

                    var x = componentRect.X;
                    var y = componentRect.Y;

                    // An unset width defaults to 100 for date-time drivers and 50 for every other
                    // type.
                    if (titleWidth == 0)
                    {
                        titleWidth = component.ComponentAppearance.ComponentType == EComponentType.AiDatetimeDriver
                            ? 100
                            : 50;
                    }

                    BorderStyle borderStyle = null;
                    double borderThickness = 0;
                    // With a title border, its thickness is added on both sides of the title
                    // width.
                    if (!string.IsNullOrEmpty(component.ComponentAppearance.TitleBorderStyleName))
                    {
                        borderStyle = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<BorderStyle>(component.ComponentAppearance.TitleBorderStyleName, "Component title border style");
                        borderThickness = borderStyle.Thickness;
                        titleWidth += borderThickness * 2;
                    }

                    TextStyle style;
                    switch (position)
                    {
                        // Left and Right are both drawn at the left edge, using the component's
                        // full designed height. The rect then shrinks from the left. Example:
                        // width 50 with thickness 2 gives 54, so X grows by 55 and Width shrinks
                        // by 55.
                        case EPosition.Left:
                        case EPosition.Right:

                            style = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(component.ComponentAppearance.TitleStyleName, "Component title style");
                            DrawRichText(page, component.ComponentAppearance.TitleHtml, new Rect(componentRect.X + borderThickness, componentRect.Y + borderThickness, titleWidth, component.ComponentAppearance.Height), style, style, component.ComponentAppearance.UseDefaultTitleStyle);
                            componentRect.X += titleWidth + borderThickness/2;
                            componentRect.Width -= titleWidth + borderThickness/2;
                            break;

                        // The title is measured from a starting rect 20 high. The measured height
                        // plus the border is taken off the top. Example: measured 18 with border 2
                        // gives 20, so Y grows by 21 and Height shrinks by 21.
                        case EPosition.Top:
                            style = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(component.ComponentAppearance.TitleStyleName, "Component title style");
                            height = DrawRichText(page, component.ComponentAppearance.TitleHtml, 
                                new Rect(componentRect.X + borderThickness, componentRect.Y + borderThickness, componentRect.Width - borderThickness*2, 20), style, 
                                style, component.ComponentAppearance.UseDefaultTitleStyle); 
                            height += (float)borderThickness;
                            componentRect.Y += height + borderThickness / 2;
                            componentRect.Height -= height + borderThickness / 2;
                            titleWidth = componentRect.Width;
                            break;

                        default:
                            // Other positions throw; the catch below turns this into the error
                            // box.
                            throw new ArgumentOutOfRangeException(position.ToString());
                    }


                    

                    // The title border uses the position from before the rect was shifted,
                    // together with the final title width and height.
                    if (borderThickness > 0)
                    {
                        var color = borderStyle.Color.GetColor();
                        var rGBcolor = new RGBColor(color.R, color.G, color.B);
                        page.Graphics.DrawRectangle((float)x, (float)y, (float)titleWidth, (float)height, 0,
                            LineStyle.Solid, rGBcolor, null, GraphicsMode.Stroke);
                    }
                }

                // Grids and views get no border here. Labels get one only when their HTML has
                // visible text.
                if (component.ComponentAppearance.ShowBorder && 
                    !ComponentDescriptor.IsGridComponent(component.ComponentAppearance.ComponentType) &&
                    component.ComponentAppearance.ComponentType != EComponentType.AiView &&
                    component.ComponentAppearance.PrintSettings.PrintBorder)
                {
                    if (!(component is LabelComponent) || !string.IsNullOrWhiteSpace(((LabelComponent) component).Html))
                    {
                        DrawBorder(_sessionDocuments.Theme, page, componentRect, component.ComponentAppearance.BorderStyleName);
                    }
                }

                // Content is drawn only when height remains after the title.
                if (componentRect.Height > 0)
                {
                    // Charts, maps, wind rose, correlation, whisker and statistics components are
                    // all drawn as a server snapshot stretched to the rect. An empty snapshot
                    // throws and ends in the error box.
                    if (ComponentDescriptor.IsChartComponent(component.ComponentAppearance.ComponentType) ||
                        component.ComponentAppearance.ComponentType == EComponentType.AiMap)
                    {
                        var image = GetHtmlChartSnapshot(parentIds, component);
                        if (image != null)
                        {
                            page.Graphics.DrawImage(image, (float)componentRect.X, (float)componentRect.Y, (float)componentRect.Width, (float)componentRect.Height, SizeMode.Stretch);
                        }
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiWindRoseChart)
                    {
                        var image = GetHtmlChartSnapshot(parentIds, component);
                        if (image != null)
                        {
                            page.Graphics.DrawImage(image, (float)componentRect.X, (float)componentRect.Y, (float)componentRect.Width, (float)componentRect.Height, SizeMode.Stretch);
                        }
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiCorrelationMatrixChart ||
                            component.ComponentAppearance.ComponentType == EComponentType.AiWhiskerDotPlotChart)
                    {
                        var image = GetHtmlChartSnapshot(parentIds, component);
                        if (image != null)
                        {
                            page.Graphics.DrawImage(image, (float)componentRect.X, (float)componentRect.Y, (float)componentRect.Width, (float)componentRect.Height, SizeMode.Stretch);
                        }
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiStatisticsComponent)
                    {
                        var image = GetHtmlChartSnapshot(parentIds, component);
                        if (image != null)
                        {
                            page.Graphics.DrawImage(image, (float)componentRect.X, (float)componentRect.Y, (float)componentRect.Width, (float)componentRect.Height, SizeMode.Stretch);
                        }
                    }
                    else if (ComponentDescriptor.IsGridComponent(component.ComponentAppearance.ComponentType) || component.ComponentAppearance.ComponentType == EComponentType.AiSection)
                    {
                        // With a big grid in this view, the grid continues on later pages using
                        // the full content rect rather than the view's rect. Its page and bottom
                        // come back from the grid generator.
                        var gridPageRect = pageRect;
                        var hasBigGrid = HasBigGrid(viewComponent, project, affectedGroups);
                        if (hasBigGrid)
                        {
                            gridPageRect = _pageRect;
                        }

                        var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
                        var gridGenerator = new GridPdfGenerator(_sessionDocuments, project, page, _report, _userProperties,
                            document, (Component) component, componentRect, gridPageRect, viewComponent,
                            FilterGroup.MergeGroups(affectedGroups, component.GetAffectedDriverGroups(drivers)), this, parentIds);

                        page = gridGenerator.DrawGrid(out componentY2, parentIds);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiPicture)
                    {
                        DrawImage(page, componentRect, (ImageComponent)component, project, affectedGroups);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiLabel)
                    {
                        DrawLabel(page, componentRect, (LabelComponent)component, project, affectedGroups, parentIds);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiView)
                    {
                        // A nested view recurses into DrawView and may end on a later page.
                        page = DrawViewHolder(document, page, componentRect, out componentY2, (ViewHolder)component, project, affectedGroups, parentIds);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiStringDriver ||
                        component.ComponentAppearance.ComponentType == EComponentType.AiNumericDriver ||
                        component.ComponentAppearance.ComponentType == EComponentType.AiEntityDriver ||
                        component.ComponentAppearance.ComponentType == EComponentType.AiDatetimeDriver)
                    {
                        // String, numeric, entity and date-time drivers are all drawn by
                        // DrawFilter.
                        DrawFilter(page, componentRect, (Component)component, project, affectedGroups, parentIds);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiEntityFilter)
                    {
                        DrawEntityFilter(page, componentRect, (EntityDriver)component, project);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiParameterFilter)
                    {
                        DrawParameterFilter(page, componentRect, (ParameterDriver)component, project);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiUIComponent)
                    {
                        DrawUILine(page, componentRect, component);
                    }
                    else if (component.ComponentAppearance.ComponentType == EComponentType.AiGlobalFiltersComponent)
                    {
                        DrawGlobalFilters(page, componentRect, component);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error box is drawn on the page current when the failure happened, which can
                // be the next page after an overflow shift. It is grey with a black border, and
                // its message is centered in blue.
                page.Graphics.DrawRectangle((float)componentRect.X, (float)componentRect.Y, (float)componentRect.Width, (float)componentRect.Height, 2,
                    LineStyle.Solid, PDFColor.Black, PDFColor.LightGray, GraphicsMode.FillAndStroke);
                Logger.ErrorFormat("Couldn't print '{0}' to pdf. {1}", component.Name, ex);

                var message = string.Format("Couldn't print '{0}' to pdf.\n{1}", component.Name, ex.Message);
                var errorStyle = new PdfTextStyle(new PDFFont(new Font("Verdana", 11, FontStyle.Regular), true), 11, PDFColor.Blue);
                var errorArea = new TextArea((float)componentRect.Width, (float)componentRect.Height);
                errorArea.Alignment = TextAlignment.Center;
                errorArea.AddContent(message, errorStyle);
                page.Graphics.DrawTextArea((float)componentRect.X, (float)componentRect.Y, errorArea);
            }

            return page;
        }

        /// <summary>
        /// Where a component's title sits. Drop-downs use Left. Menu-styled drivers use Top when
        /// vertical, otherwise Left. Parameter filters use Right in MinAndMax mode, otherwise Left.
        /// Every other type uses Top.
        /// </summary>
        public static EPosition GetTitlePosition(BaseComponentAppearance componentAppearance)
        {
            if (ViewResizeHelper.IsDropDownComponent(componentAppearance))
            {
                return EPosition.Left;
            }

            if (IsMenuStyledDriver(componentAppearance))
            {
                return IsVerticalMenuStyledDriver(componentAppearance) ? EPosition.Top : EPosition.Left;
            }

            if (componentAppearance.ComponentType == EComponentType.AiParameterFilter)
            {
                var appearance = (ParameterDriverAppearance) componentAppearance;
                return appearance.Mode == ParameterDriverMode.MinAndMax ? EPosition.Right : EPosition.Left;
            }

            return EPosition.Top;
        }

        /// <summary>
        /// Menu-styled means a DriverAppearance in simple mode, or an entity filter, whose display
        /// mode is Menu.
        /// </summary>
        private static bool IsMenuStyledDriver(BaseComponentAppearance componentAppearance)
        {
            if (componentAppearance is DriverAppearance)
            {
                var driverAppearance = (DriverAppearance) componentAppearance;
                return (driverAppearance.IsSimpleMode || driverAppearance.ComponentType == EComponentType.AiEntityFilter) 
                    && driverAppearance.DisplayMode == EDriverDisplayMode.Menu;
            }

            return false;
        }

        /// <summary>
        /// Entity driver appearances are checked first using their own MenuOrientation. Other
        /// driver appearances also need simple mode, and they read the orientation from
        /// SimpleModeSettings.
        /// </summary>
        private static bool IsVerticalMenuStyledDriver(BaseComponentAppearance componentAppearance)
        {
            if (componentAppearance is EntityDriverAppearance)
            {
                var driverAppearance = (EntityDriverAppearance)componentAppearance;
                return driverAppearance.DisplayMode == EDriverDisplayMode.Menu &&
                       driverAppearance.MenuOrientation == ESingleSelectionMenuOrientation.Vertical;
            }

            if (componentAppearance is DriverAppearance)
            {
                var driverAppearance = (DriverAppearance) componentAppearance;
                return driverAppearance.IsSimpleMode && 
                    driverAppearance.DisplayMode == EDriverDisplayMode.Menu &&
                    driverAppearance.SimpleModeSettings.MenuOrientation == ESingleSelectionMenuOrientation.Vertical;
            }

            return false;
        }

        /// <summary>
        /// The snapshot is requested for this component at its position in the parent id chain.
        /// </summary>
        private Image GetHtmlChartSnapshot(Guid[] parentIds,BaseComponent component)
        {
            return GetSnapshot(_snapshotClient.GetSnapshot(parentIds, component));
        }

        /// <summary>
        /// A null or empty string throws, so the caller's error handling shows the failure. The
        /// decoded image is copied into a new Bitmap before the stream is disposed, because a
        /// System.Drawing image loaded from a stream needs that stream open for its lifetime.
        /// </summary>
        private Image GetSnapshot(string base64Image)
        {
            if (string.IsNullOrEmpty(base64Image))
            {
                throw new ApplicationException("Cannot get chart snapshot.");
            }

            var data = Convert.FromBase64String(base64Image);
            using (var ms = new MemoryStream(data))
            {
                var srcImage = Image.FromStream(ms);
                return new Bitmap(srcImage);
            }
        }

        /// <summary>
        /// Draws the report's filters as a table. The header row is grey; rows for dimension filter
        /// items are pale violet-red and all others pale green. Column layout depends on UserMode:
        /// user mode hides the group and id columns.
        /// </summary>
        private void DrawGlobalFilters(Page page, Rect componentRect, BaseComponent component)
        {
            var appearance = (GlobalFiltersAppearance)component.ComponentAppearance;

            var tableStyle = new TableStyle(new PDFFont(StandardFonts.Normal, FontStyle.Regular),
                11, PDFColor.Black);

            var border = new Border(1, PDFColor.Black, LineStyle.Solid);

            var globalHeadetStyle = new TableStyle(new PDFFont(StandardFonts.Normal, FontStyle.Regular),
                11, PDFColor.Black, TextAlignment.Center,
                ContentAlignment.MiddleCenter, true, PDFColor.Gray, border, false);

            var selectStyle = new TableStyle(new PDFFont(StandardFonts.Normal, FontStyle.Regular),
               11, PDFColor.Black, TextAlignment.Center, ContentAlignment.MiddleCenter, true,
               PDFColor.PaleVioletRed, border, false);

            var deselectStyle = new TableStyle(new PDFFont(StandardFonts.Normal, FontStyle.Regular),
                11, PDFColor.Black, TextAlignment.Center,
                ContentAlignment.MiddleCenter, true, PDFColor.PaleGreen, border, false);

            var table = new Table(tableStyle);
            table.CellPadding = 3;
            CreateColumns(table, appearance, componentRect);
            CreateHeaderRow(table, appearance.UserMode, globalHeadetStyle);

            // Items come straight from the report filters; the second argument is passed as null.
            var items = PdfHelpers.GlobalFilterItem.GetItemsToDisplay(_report.Filters, null);

            foreach (var item in items)
            {
                CreateRow(table, item.IsDimensionFilter ? selectStyle : deselectStyle, item, appearance);
            }

            page.Graphics.DrawTable((float)componentRect.X, (float)componentRect.Y,
                (float)componentRect.Height, table);
        }

        /// <summary>
        /// Auto-sizing applies when any visible column has a zero width ratio. Group and id ratios
        /// are ignored in user mode because those columns are not shown.
        /// </summary>
        private static bool IsAutoSize(GlobalFiltersAppearance appearance)
        {
            if (!appearance.UserMode && appearance.GroupColumn == 0)
            {
                return true;
            }

            if (appearance.DimensionColumn == 0)
            {
                return true;
            }

            if (!appearance.UserMode && appearance.IdColumn == 0)
            {
                return true;
            }

            if (appearance.ValueColumn == 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// The operation column is always 60 wide. The other columns share the remaining width,
        /// either as fixed ratios or as equal quarters. Example: a 660-wide rect leaves 600, so
        /// auto columns are 150 each, and a ratio of 0.4 gives 240. The column order must match
        /// CreateHeaderRow and CreateRow.
        /// </summary>
        private void CreateColumns(Table table, GlobalFiltersAppearance appearance, Rect componentRect)
        {
            var auto = IsAutoSize(appearance);
            float autoWidth = 0;
            if (auto)
            {
                autoWidth = (float)(componentRect.Width - 60) / 4;
            }

            if (!appearance.UserMode)
            {
                var width = auto ? autoWidth : (float)(appearance.GroupColumn * (componentRect.Width - 60));
                table.Columns.Add(width);
            }

            {
                var width = auto ? autoWidth : (float)(appearance.DimensionColumn * (componentRect.Width - 60));
                table.Columns.Add(width);
            }

            table.Columns.Add(60);

            if (!appearance.UserMode)
            {
                var width = auto ? autoWidth : (float)(appearance.IdColumn * (componentRect.Width - 60));
                table.Columns.Add(width);
            }

            {
                var width = auto ? autoWidth : (float)(appearance.ValueColumn * (componentRect.Width - 60));
                table.Columns.Add(width);
            }
        }

        /// <summary>
        /// Header cells follow the same order as the columns. The operation column has an empty
        /// header.
        /// </summary>
        private void CreateHeaderRow(Table table, bool userMode, TableStyle headerStyle)
        {
            var headerRow = new Row(table, headerStyle);

            if (!userMode)
            {
                headerRow.Cells.Add("Group");
            }
            headerRow.Cells.Add("Dimension");
            headerRow.Cells.Add(string.Empty);

            if (!userMode)
            {
                headerRow.Cells.Add("Id");
            }

            headerRow.Cells.Add("Value");

            table.Rows.Add(headerRow);
        }

        /// <summary>
        /// One cell per column, in the same order as the header. The operation text fills the
        /// 60-wide middle column.
        /// </summary>
        private void CreateRow(Table table, TableStyle tableStyle, PdfHelpers.GlobalFilterItem item,
            GlobalFiltersAppearance appearance)
        {
            var row = new Row(table, tableStyle);
            if (!appearance.UserMode)
            {
                row.Cells.Add(item.Group);
            }
            row.Cells.Add(item.Dimension);
            row.Cells.Add(item.OperationStr);
            if (!appearance.UserMode)
            {
                row.Cells.Add(item.Id);
            }
            row.Cells.Add(item.Value.ToString());

            table.Rows.Add(row);
        }

        /// <summary>
        /// A horizontal line runs across the vertical middle of the rect; a vertical line runs down
        /// its horizontal middle. Example: rect (10,20,200,40), horizontal, gives a line from
        /// (10,40) to (210,40) in the theme line color and thickness.
        /// </summary>
        private void DrawUILine(Page page, Rect componentRect, BaseComponent component)
        {
            var uilineAppearance = component.GenericComponentAppearance<UILineAppearance>();
            var lineStyle = _sessionDocuments.Theme.
                GetCurrentOrDefaultStyle<BorderStyle>(uilineAppearance.LineStyleName, "Line style");

            var color = lineStyle.Color.GetColor();
            var rgbColor = new RGBColor(color.R, color.G, color.B);

            var x1 = uilineAppearance.Orientation == EOrientation.Horizontal ? componentRect.Left : componentRect.Left + (componentRect.Width / 2);
            var y1 = uilineAppearance.Orientation == EOrientation.Horizontal ? componentRect.Top + (componentRect.Height / 2) : componentRect.Top;

            var x2 = uilineAppearance.Orientation == EOrientation.Horizontal ? componentRect.Right : x1;
            var y2 = uilineAppearance.Orientation == EOrientation.Horizontal ? y1 : componentRect.Bottom;

            page.Graphics.DrawLine((float)x1, (float)y1, (float)x2, (float)y2, (float)lineStyle.Thickness, LineStyle.Solid, rgbColor);
        }

        /// <summary>
        /// Fetches every value a driver menu can offer. It queries the first Dimension1 drill-down
        /// without records, filtered by the report, and adds a "no selection" row at the top unless
        /// it is hidden or already present. With no drill-down, only that row can be added.
        /// </summary>
        private ComponentData GetAllFilterValues(Component component, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds, ProjectStorageHolder project)
        {
            var data = new ComponentData();
            var drillDown = component.DataDefinition.FindFirstDrillDown("Dimension1", ECombineChart.Standard);
            if (drillDown != null)
            {
                var request = new DataRequestConfiguration();
                request.DrillDownIds.Add(drillDown.Id);
                request.DisplayRecords = false;

                foreach (var series in component.DataDefinition.SeriesInUse)
                {
                    request.SeriesFilters.Add(new SeriesFilter(series.SeriesId));
                }

                var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
                FiltrationHelper.ApplyFilters(_report.Filters, component, request, affectedGroups, parentIds, drivers);

                data = CommonDataProvider.GetData(_sessionDocuments, project, request, component, _userProperties);
                // For record series the value cells are copied into ScopeCells, so the menu code
                // can read every row the same way through ScopeCells[0].
                if (component.DataDefinition.Series.FirstOrDefault() is RecordSeries)
                {
                    foreach (var row in data.DataRows)
                    {
                        if (row.ScopeCells == null)
                        {
                            row.ScopeCells = new List<CellData>();
                        }

                        if (row.Cells == null)
                        {
                            row.Cells = new List<CellData>();
                        }

                        row.ScopeCells.AddRange(row.Cells);
                    }
                }
            }


            // The no-selection row is added only when no row already carries the no-filter id and
            // the appearance does not hide it.
            if (!data.DataRows.Any(item => item.ScopeCells.Count > 0 && item.ScopeCells[0].Id == Constants.NoFilterItemId.ToString()) &&
                                                       !component.GenericComponentAppearance<DriverAppearance>().HideNoSelection)
            {
                var row = new RowData
                {
                    ScopeCells = new List<CellData>
                                                           {
                                                               new CellData
                                                                   {
                                                                       Id = Constants.NoFilterItemId.ToString(),
                                                                       Value =
                                                                           component.GenericComponentAppearance<DriverAppearance>()
                                                                                    .NoSelectionText
                                                                   }
                                                           }
                };

                data.DataRows.Insert(0, row);
            }

            return data;
        }

        /// <summary>
        /// Min, Max and MinAndMax show the value in fixed-point format with the culture's default
        /// decimal digits, aligned right; under en-US 3.5 becomes "3.50". Other modes draw an empty
        /// shape.
        /// </summary>
        private void DrawParameterFilter(Page page, Rect componentRect, ParameterDriver parameterDriver, ProjectStorageHolder project)
        {
            var text = string.Empty;
            var appearance = parameterDriver.GenericComponentAppearance<ParameterDriverAppearance>();
            EAlignType? textAlign = null;
            switch (appearance.Mode)
            {
                case ParameterDriverMode.Min:
                case ParameterDriverMode.Max:
                case ParameterDriverMode.MinAndMax:
                    text = parameterDriver.ParameterValue.ToString("F");
                    textAlign = EAlignType.Right;
                    break;
            }

            DrawFilterShape(componentRect, page, parameterDriver.ComponentAppearance, text, textAlign: textAlign);
        }

        /// <summary>
        /// Only drivers with a default entity show anything. Text mode shows the default entity's
        /// document name. Menu mode lists every entity's name and marks the one whose id matches
        /// the default as selected.
        /// </summary>
        private void DrawEntityFilter(Page page, Rect componentRect, EntityDriver entityDriver, ProjectStorageHolder project)
        {
            var text = string.Empty;
            List<KeyValuePair<string, bool>> menuItems = null;

            if (entityDriver.DefaultEntity != null)
            {
                var appearance = (DriverAppearance)entityDriver.ComponentAppearance;

                DocumentBase entityDoc = null;
                if (appearance.DisplayMode == EDriverDisplayMode.Text)
                {
                    entityDoc = GetEntityFilterDefinition(project, entityDriver.EntityDriverType, entityDriver.DefaultEntity.Entity.Id());
                    text = entityDoc.Name;
                }
                else if (appearance.DisplayMode == EDriverDisplayMode.Menu)
                {
                    menuItems = new List<KeyValuePair<string, bool>>();
                    foreach (var entityFilterItem in entityDriver.Entities)
                    {
                        entityDoc = GetEntityFilterDefinition(project, entityDriver.EntityDriverType, entityFilterItem.Entity.Id());
                        menuItems.Add(new KeyValuePair<string,bool>(entityDoc.Name, entityDoc.Id == entityDriver.DefaultEntity.Entity.Id()));
                    }
                }
            }

            DrawFilterShape(componentRect, page, entityDriver.ComponentAppearance, text, menuItems);
        }

        /// <summary>
        /// Metric drivers try a Metric first, then a MetricGroupDocument. Record drivers load a
        /// RecordDocument. Any other type throws, which DrawComponent shows as an error box.
        /// </summary>
        private DocumentBase GetEntityFilterDefinition(ProjectStorageHolder project, EEntityDriverType entityDriverType, Guid entityId)
        {
            switch (entityDriverType)
            {
                case EEntityDriverType.Metric:
                    DocumentBase metric = DocumentsHelper.LoadDocumentOrNull<Metric>(project.Work, entityId);
                    return metric ?? DocumentsHelper.LoadDocumentOrNull<MetricGroupDocument>(project.Work, entityId);

                case EEntityDriverType.Record:
                    return DocumentsHelper.LoadDocumentOrNull<RecordDocument>(project.Work, entityId);

                default:
                    throw new ArgumentOutOfRangeException(entityDriverType.ToString());
            }
        }

        /// <summary>
        /// Builds either one line of text or a list of menu items for a driver. Text mode joins the
        /// current values with ", ". Menu mode marks the available values that are currently
        /// selected. Time windows show the global date-time interval of the matching report filter,
        /// or "No filter".
        /// </summary>
        private void DrawFilter(Page page, Rect componentRect, Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            var text = string.Empty;
            List<KeyValuePair<string, bool>> menuItems = null;

            var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);

            if (component.ComponentAppearance is DriverAppearance)
            {
                var driverAppearance = (DriverAppearance)component.ComponentAppearance;
                if (driverAppearance.DisplayMode == EDriverDisplayMode.Text)
                {
                    var action = component.ComponentAppearance.GetActionDefinition(EEventType.OnValueChanged);
                    var values = GetFilterValues(action.GetDriverGroup(component.ParentId, drivers), component);
                    if (values.Count == 0 && !driverAppearance.HideNoSelection)
                    {
                        // With nothing selected, the configured no-selection text is shown, unless
                        // the appearance hides it.
                        values.Add(new DimensionFilterValue(Constants.NoFilterItemId.ToString(), driverAppearance.NoSelectionText));
                    }

                    text = string.Join(", ", values.Select(item => item.GetRepresentation()));
                }
                else if (driverAppearance.DisplayMode == EDriverDisplayMode.Menu)
                {
                    var action = component.ComponentAppearance.GetActionDefinition(EEventType.OnValueChanged);
                    var currentValues = GetFilterValues(action.GetDriverGroup(component.ParentId, drivers), component);
                    var componentData = GetAllFilterValues(component, affectedGroups, parentIds.ToList(), project);

                    menuItems = new List<KeyValuePair<string, bool>>();

                    foreach (var row in componentData.DataRows)
                    {
                        if (row.ScopeCells.Count == 0)
                        {
                            continue;
                        }

                        // Date-time drivers match the current values by displayed value; all other
                        // drivers match by id.
                        var item = component.ComponentAppearance.ComponentType != EComponentType.AiDatetimeDriver
                            ? currentValues.FirstOrDefault(value => value.Id == row.ScopeCells[0].Id)
                            : currentValues.FirstOrDefault(value => value.Value == row.ScopeCells[0].Value);

                        // The no-filter row counts as selected only when there are no current
                        // values.
                        var selected = item != null || (currentValues.Count == 0 && row.ScopeCells[0].Id == Constants.NoFilterItemId.ToString());
                        // A selected item shows its formatted value; any other item shows the raw
                        // value of its row.
                        text = item != null ? item.GetRepresentation() : row.ScopeCells[0].Value;
                        menuItems.Add(new KeyValuePair<string, bool>(text, selected));
                    }
                }
            }
            else if (component.ComponentAppearance is TimeWindowAppearance)
            {
                var appearance = (TimeWindowAppearance)component.ComponentAppearance;
                var action = component.ComponentAppearance.GetActionDefinition(EEventType.OnValueChanged);
                var group = action.GetDriverGroup(component.ParentId, drivers);

                // Every report filter for the driver's group is checked, so a later match
                // overwrites the text from an earlier one.
                foreach (var filter in _report.Filters)
                {
                    if (group.GroupValue == filter.GroupName)
                    {
                        var dateTimeGlobal = filter.DimensionValues.FirstOrDefault(item => item.DimensionId == "Global DateTime");
                        if (dateTimeGlobal != null)
                        {
                            var interval = dateTimeGlobal.GetTimeAggregation();
                            text = DateTimeFormatAssistant.FormatDateTimeInterval(_sessionDocuments.DateTimeFormat,interval, appearance.DateTimeFormatName);
                        }
                        else
                        {
                            text = "No filter";
                        }
                    }
                }
            }

            DrawFilterShape(componentRect, page, component.ComponentAppearance, text, menuItems);
        }

        /// <summary>
        /// With menu items, lays the items out left to right or top to bottom in the default or
        /// selected style, and stops at the first item that does not fit. Without them, draws one
        /// text line centered vertically over the component background.
        /// </summary>
        private void DrawFilterShape(Rect componentRect, Page page, BaseComponentAppearance componentAppearance, 
            string text = null, List<KeyValuePair<string, bool>> menuItems = null, EAlignType? textAlign = null)
        {
            if (menuItems != null)
            {
                var appearance = (DriverAppearance) componentAppearance;

                var styleItem = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(appearance.SimpleModeSettings.MenuItemsStyle.DefaultStyleName, "Menu style");
                var style = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(appearance.SimpleModeSettings.MenuItemsStyle.SelectedStyleName, "Menu item selected style");

                TextAlignment alignStyleItem;
                var pdfStyleItem = GetStyle(styleItem, out alignStyleItem);
                TextAlignment alignStyle;
                var pdfStyle = GetStyle(style, out alignStyle);

                var xpos = (float)componentRect.X;
                var ypos = (float)componentRect.Y;

                foreach (var menuItemPair in menuItems)
                {
                    var selected = menuItemPair.Value;
                    text = menuItemPair.Key;

                    var textStyle = selected ? style : styleItem;
                    var currentStyle = selected ? pdfStyle : pdfStyleItem;
                    var currentAlign = selected ? alignStyle : alignStyleItem;
                    
                    Rect item = new Rect();

                    if (appearance.SimpleModeSettings.MenuOrientation == ESingleSelectionMenuOrientation.Horizontal)
                    {
                        // Example: rect X 10, width 300, item width 80. The box starts at 13 and
                        // is 86 wide, and the next item starts at 99 (10 + 80 + 9).
                        var itemWidth = currentStyle.Font.GetTextWidth(text, (float) textStyle.Font.FontSize);
                        if (componentRect.Width + componentRect.X < xpos + itemWidth)
                        {
                            break;
                        }
                        item = new Rect(xpos + RichTextBoxMargin, componentRect.Y + RichTextBoxMargin, itemWidth + RichTextBoxMargin * 2, componentRect.Height - RichTextBoxMargin * 2);
                        xpos += itemWidth + RichTextBoxMargin * 3;
                    }

                    if (appearance.SimpleModeSettings.MenuOrientation == ESingleSelectionMenuOrientation.Vertical)
                    {
                        // Vertical items take the full width minus margins. Each one is the font
                        // height plus two margins high, and the next starts one more margin below.
                        var itemHeight = currentStyle.Font.Height((float)textStyle.Font.FontSize);
                        if (componentRect.Height + componentRect.Y < ypos + itemHeight)
                        {
                            break;
                        }
                        item = new Rect(componentRect.X + RichTextBoxMargin, ypos + RichTextBoxMargin, componentRect.Width - RichTextBoxMargin * 2, itemHeight + RichTextBoxMargin * 2);
                        ypos += itemHeight + RichTextBoxMargin * 3;
                    }

                    DrawBackground(textStyle, page, item);
                    page.Graphics.DrawTextBox((float) item.X, (float) item.Y, (float) item.Width, (float) item.Height, text, currentStyle, currentAlign, false, RichTextBoxMargin);
                }
            }
            else
            {
                var textStyle = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(componentAppearance.ComponentStyleName, "Component style");
                if (textAlign.HasValue)
                {
                    // The alignment override is written into the style object returned by the
                    // theme lookup.
                    textStyle.AlignType = textAlign.Value;
                }

                TextAlignment align;
                var style = GetStyle(textStyle, out align);

                DrawBackground(textStyle, page, componentRect);

                var height = style.Font.Height((float)textStyle.Font.FontSize);
                // Vertical centering: a rect 30 high with a font height of 14 puts the text 8
                // below the top.
                page.Graphics.DrawTextBox((float)componentRect.X + RichTextBoxMargin, (float)(componentRect.Y + ((componentRect.Height - height) / 2)), 
                    (float)componentRect.Width - RichTextBoxMargin * 2, (float)componentRect.Height, text, style, align, false, 0);
            }
        }

        /// <summary>
        /// Fills the rect only for a solid background with a non-empty color string. A null style
        /// draws nothing. Only the red, green and blue channels reach the PDF color.
        /// </summary>
        private static void DrawBackground(TextStyle textStyle, Page page, Rect rect)
        {
            if (textStyle != null && textStyle.Background is SolidBackground && 
                !string.IsNullOrEmpty(((SolidBackground)textStyle.Background).Color))
            {
                var color = ((SolidBackground)textStyle.Background).Color.GetColor();
                color.A = 255;
                page.Graphics.DrawRectangle((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, LineStyle.Solid, null, new RGBColor(color.R, color.G, color.B), GraphicsMode.FillAndStroke);
            }
        }

        /// <summary>
        /// Date-time drivers read the "Global DateTime" dimension. Others read their first
        /// Dimension1 drill-down, and get an empty list when there is none.
        /// </summary>
        private List<DimensionFilterValue> GetFilterValues(FilterGroup filterGroup, Component component)
        {
            if (component.ComponentAppearance.ComponentType == EComponentType.AiDatetimeDriver)
            {
                return GetFilterValues(filterGroup, "Global DateTime");
            }

            var drillDown = component.DataDefinition.FindFirstDrillDown("Dimension1", ECombineChart.Standard);
            if (drillDown == null)
            {
                return new List<DimensionFilterValue>();
            }

            return GetFilterValues(filterGroup, drillDown.Id);
        }

        /// <summary>
        /// Returns the Values list of the first report filter in the group that has this dimension,
        /// or a new empty list when none matches.
        /// </summary>
        private List<DimensionFilterValue> GetFilterValues(FilterGroup filterGroup, string dimensionId)
        {
            foreach (var filter in _report.Filters)
            {
                if (filterGroup.GroupValue == filter.GroupName)
                {
                    var dimension = filter.DimensionValues.FirstOrDefault(item => item.DimensionId == dimensionId);

                    if (dimension != null)
                    {
                        return dimension.Values;
                    }
                }
            }

            return new List<DimensionFilterValue>();
        }

        /// <summary>
        /// Converts a theme text style into a PDF text style: bold, italic and underline flags are
        /// combined, and the alignment is mapped, with Left used for any value the switch does not
        /// cover.
        /// </summary>
        private PdfTextStyle GetStyle(TextStyle textStyle, out TextAlignment textAlignment)
        {
            var fontStyle = FontStyle.Regular;
            if (textStyle.Font.Bold)
                fontStyle |= FontStyle.Bold;
            if (textStyle.Font.Italic)
                fontStyle |= FontStyle.Italic;
            if (textStyle.Font.Underline)
                fontStyle |= FontStyle.Underline;

            // The System.Drawing font is built in pixel units at the style size plus 10. The
            // returned PDF style carries the unmodified size.
            var pdfFont = new PDFFont(new Font(textStyle.Font.FontFamily, (float)(textStyle.Font.FontSize + 10), fontStyle, GraphicsUnit.Pixel), true);

            var color = textStyle.Font.Color.GetColor();

            textAlignment = TextAlignment.Left;
            switch (textStyle.AlignType)
            {
                case EAlignType.Left:
                    textAlignment = TextAlignment.Left;
                    break;
                case EAlignType.Center:
                    textAlignment = TextAlignment.Center;
                    break;
                case EAlignType.Right:
                    textAlignment = TextAlignment.Right;
                    break;
                case EAlignType.Justify:
                    textAlignment = TextAlignment.Justified;
                    break;
            }

            return new PdfTextStyle(pdfFont, (float)textStyle.Font.FontSize, new RGBColor(color.R, color.G, color.B), null, textStyle.Font.Underline, true);
        }

        /// <summary>
        /// Fetches a small chart image for a grid cell, with its size truncated to whole units and
        /// the color sent as an HTML color. An empty result throws through GetSnapshot.
        /// </summary>
        public Image GetGridChart(Guid[] parentIds, Guid componentId, Guid seriesId, double[] values, double width, double height, System.Windows.Media.Color color)
        {
            var image = _snapshotClient.GetGridChartSnapshot(Guid.Empty, parentIds, componentId, seriesId,
                values, (int)width, (int)height, color.GetHtmlColor());
            return GetSnapshot(image);
        }

        /// <summary>
        /// Template tokens in the label HTML are replaced first. The text is then drawn with the
        /// component style as background and the dashboard text style as its default.
        /// </summary>
        private void DrawLabel(Page page, Rect componentRect, LabelComponent labelComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            var text = labelComponent.Html;
            var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            text = TextDataProvider.ReplaceTextTemplates(labelComponent, _sessionDocuments, project, text, affectedGroups, _report.Filters, parentIds, drivers, _userProperties);

            var appearance = labelComponent.GenericComponentAppearance<LabelAppearance>();

            var style = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(appearance.ComponentStyleName, "Component style");
            var defaultTextStyle = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(appearance.TextStyleName, "Dashboard text style");

            DrawRichText(page, text, componentRect, style, defaultTextStyle, appearance.UseDefaultTextStyle);
        }

        /// <summary>
        /// Resolves the holder's view through GetView, using the merged groups. The view is drawn
        /// as nested, inside the holder's rect. When no view resolves, the page is returned
        /// unchanged with the rect bottom as componentY2.
        /// </summary>
        private Page DrawViewHolder(dbAutoTrack.PDFWriter.Document document, Page page, Rect componentRect, out double componentY2, ViewHolder viewHolder, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            var drivers = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var currentViewComponent = GetView(viewHolder, FilterGroup.MergeGroups(affectedGroups, viewHolder.GetAffectedDriverGroups(drivers)), project.Project.ProjectId);

            componentY2 = componentRect.Bottom;
            if (currentViewComponent != null)
            {
                return DrawView(document, page, currentViewComponent, componentRect, out componentY2, true, 
                    affectedGroups, parentIds, viewHolder);
            }

            return page;
        }

        /// <summary>
        /// The stroke rect grows by half the thickness on every side, so the border lies outside
        /// the content. Example: thickness 4 on (10,10,100,50) draws (8,8,104,54).
        /// </summary>
        public static void DrawBorder(DashboardTheme dashboardTheme, Page page, Rect componentRect, string borderStyleName)
        {
            var borderStyle = dashboardTheme.GetCurrentOrDefaultStyle<BorderStyle>(borderStyleName, "Component border style");

            var color = borderStyle.Color.GetColor();
            var rgbColor = new RGBColor(color.R, color.G, color.B);
            page.Graphics.DrawRectangle((float)(componentRect.X - borderStyle.Thickness / 2), 
                (float)(componentRect.Y - borderStyle.Thickness / 2),
                (float)(componentRect.Width + borderStyle.Thickness),
                (float)(componentRect.Height + borderStyle.Thickness), 
                (float)borderStyle.Thickness, LineStyle.Solid, 
                rgbColor, null, GraphicsMode.Stroke);
        }

        /// <summary>
        /// Parses the HTML, starts a paragraph for each top-level node that has an attributes
        /// collection, and measures the resulting text height. The background is drawn at the
        /// measured height. The text is drawn only when draw is true, and the measured height is
        /// returned either way. componentRect is a struct, so changing its height here does not
        /// affect the caller.
        /// </summary>
        private static float DrawRichText(Page page, string text, Rect componentRect, TextStyle backgroundStyle,
            TextStyle defaultTextStyle, bool useDefaultStyle, bool draw = true)
        {
            var textArea = new TextArea((float) componentRect.Width, (float) componentRect.Height)
            {
                LeftPad = RichTextBoxMargin,
                RightPad = RichTextBoxMargin,
                TopPad = RichTextBoxMargin,
                BottomPad = RichTextBoxMargin,
            };

            var htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(text);

            foreach (var childNode in htmlDocument.DocumentNode.ChildNodes)
            {
                if (childNode.Attributes != null)
                {
                    TextAlignment textAlignment;
                    if (useDefaultStyle)
                    {
                        // Alignment names are parsed case-insensitively into the PDF alignment:
                        // "center" gives Center, and a name matching no member falls back to Left.
                        if (defaultTextStyle == null || !Enum.TryParse(defaultTextStyle.AlignType.ToString(), 
                            true, out textAlignment))
                        {
                            textAlignment = TextAlignment.Left;
                        }
                    }
                    else
                    {
                        var style = TextDataProvider.GetStyle(childNode.Attributes["style"], null);
                        string align;
                        if (!style.TryGetValue("text-align", out align) ||
                            !Enum.TryParse(align, true, out textAlignment))
                        {
                            textAlignment = TextAlignment.Left;
                        }
                    }

                    textArea.NewPara(textAlignment);
                    // The default style dictionary is used only in default-style mode. Otherwise
                    // each node starts from an empty style and takes its inline styles.
                    DrawNodes(useDefaultStyle, childNode, useDefaultStyle ? TextDataProvider.GetDefaultTextStyle(defaultTextStyle) : new Dictionary<string, string>(), textArea);
                }
            }

            // Measurement happens after every paragraph has been added, so the height covers all
            // of the text.
            var height = textArea.MeasureHeight();

            componentRect.Height = height;
            DrawBackground(backgroundStyle, page, componentRect);

            if (draw)
            {
                page.Graphics.DrawTextArea((float)componentRect.X, (float)componentRect.Y, textArea);
            }

            return height;
        }

        /// <summary>
        /// Walks an element's children, merging styles from parent to child. Text nodes are added
        /// directly. For an &lt;a&gt;, only its first child's text is emitted, as a link.
        /// &lt;span&gt; recurses. Every other element, and everything inside it, is skipped.
        /// </summary>
        private static void DrawNodes(bool useDefaultStyle, HtmlAgilityPack.HtmlNode node, 
            Dictionary<string, string> parentStyle, TextArea textArea)
        {
            var selfStyle = TextDataProvider.MergeStyle(useDefaultStyle, node, parentStyle);

            foreach (var childNode in node.ChildNodes)
            {
                if (childNode.NodeType == HtmlAgilityPack.HtmlNodeType.Text)
                {
                    DrawText(selfStyle, textArea, TextDataProvider.GetNodeText(childNode));
                    continue;
                }
                
                if (childNode.NodeType != HtmlAgilityPack.HtmlNodeType.Element)
                {
                    continue;
                }

                if (childNode.Name.ToLower() == "a")
                {
                    var textNode = childNode.ChildNodes.FirstOrDefault();
                    if (textNode != null)
                    {
                        var hyperLink = childNode.Attributes != null ? childNode.Attributes["href"] : null;
                        var link = hyperLink != null ? hyperLink.Value : string.Empty;

                        var hyperLinkStyle = textNode.NodeType == HtmlAgilityPack.HtmlNodeType.Element ?
                            TextDataProvider.MergeStyle(useDefaultStyle, textNode, selfStyle) : selfStyle;
                        DrawHyperlinkText(hyperLinkStyle, textArea, TextDataProvider.GetNodeText(textNode), link);
                    }

                }
                else if (childNode.Name.ToLower() == "span")
                {
                    DrawNodes(useDefaultStyle, childNode, selfStyle, textArea);
                }
            }
        }

        /// <summary>
        /// A missing or empty href falls back to plain text. Empty text adds nothing.
        /// </summary>
        private static void DrawHyperlinkText(Dictionary<string, string> currentStyle, TextArea textArea, string text, string hyperlink)
        {
            if (string.IsNullOrEmpty(hyperlink))
            {
                DrawText(currentStyle, textArea, text);
                return;
            }

            if (!string.IsNullOrEmpty(text))
            {
                textArea.AddContent(text, TextDataProvider.GetCurrentPdfStyle(currentStyle), hyperlink);
            }
        }

        /// <summary>
        /// Empty or null text adds no content to the area.
        /// </summary>
        private static void DrawText(Dictionary<string, string> currentStyle, TextArea textArea, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                textArea.AddContent(text, TextDataProvider.GetCurrentPdfStyle(currentStyle));
            }
        }

        /// <summary>
        /// Images can come from binary data, from a URL, or from a record field. Record values come
        /// either from the server as the first cell of the first row, or from the report filters. A
        /// string value is treated as a URL and a byte array as image data; any other value draws
        /// nothing.
        /// </summary>
        private void DrawImage(Page page, Rect componentRect, ImageComponent imageComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups)
        {
            if (imageComponent.ImageControlType == EImageControlType.Binary)
            {
                DrawPdfImage(page, imageComponent.ImageData, (float)componentRect.X, (float)componentRect.Y,
                    (float)componentRect.Width, (float)componentRect.Height, PictureAlignment.BottomLeft, SizeMode.AspectFill);
            }
            else if (imageComponent.ImageControlType == EImageControlType.Url)
            {
                DrawPdfImage(page, imageComponent.Url, (float)componentRect.X, (float)componentRect.Y,
                    (float)componentRect.Width, (float)componentRect.Height, PictureAlignment.BottomLeft, SizeMode.AspectFill);
            }
            else if (imageComponent.ImageControlType == EImageControlType.Record)
            {
                RecordDocument recordDocument;
                if (project.Work.TryLoadDocument(imageComponent.RecordId, out recordDocument))
                {
                    var field = ((LightRecordDocument)recordDocument).Items.GetItemOrDefault(imageComponent.RecordFieldId);
                    if (field != null)
                    {
                        CellData cell = null;
                        if (imageComponent.LoadingFromServer)
                        {
                            var data = LoadRecordData(field, recordDocument.Id, project);
                            if (data.DataRows.Count > 0 && data.DataRows[0].Cells.Count > 0)
                            {
                                cell = data.DataRows[0].Cells[0];
                            }
                        }
                        else
                        {
                            cell = Code.PdfHelpers.FiltrationHelper.GetRecord(imageComponent.RecordId, field.Id, affectedGroups, _report.Filters);
                        }

                        if (cell != null)
                        {
                            if (cell.RawResult is string)
                            {
                                DrawPdfImage(page, (string)cell.RawResult, (float)componentRect.X, (float)componentRect.Y,
                                    (float)componentRect.Width, (float)componentRect.Height, PictureAlignment.BottomLeft, SizeMode.AspectFill);
                            }
                            else if (cell.RawResult is byte[])
                            {
                                DrawPdfImage(page, (byte[])cell.RawResult, (float)componentRect.X, (float)componentRect.Y,
                                    (float)componentRect.Width, (float)componentRect.Height, PictureAlignment.BottomLeft, SizeMode.AspectFill);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a throwaway component with a record grid appearance and a record series for the
        /// field. All records are requested at the latest level, with no date type, and only the
        /// first row is fetched.
        /// </summary>
        private ComponentData LoadRecordData(DimensionItem field, Guid recordId, ProjectStorageHolder project)
        {
            var component = new Component { Appearances = new[] { new RecordGridAppearance() } };
            var series = ComponentsHelper.GetRecordSeries(field, recordId);

            component.DataDefinition.Series.Add(series);
            component.DataDefinition.DisplayAllRecordsOnLatestLevel = true;

            component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.None;
            component.DataDefinition.TimeSettings.Interval = new DateTimeInterval();

            var request = RequestConfigurationHelper.GetRecordRequestConfiguration(component);
            request.PageSize = 1;
            request.StartResultIndex = 0;

            return CommonDataProvider.GetData(_sessionDocuments, project, request, component, _userProperties);
        }

        /// <summary>
        /// The string is parsed with new Uri, so an invalid URL throws here. DrawComponent's
        /// handler then shows the error box.
        /// </summary>
        private void DrawPdfImage(Page page, string url, float x, float y, float width, float height,
            PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            page.Graphics.DrawImage(new Uri(url), x, y, width, height, pictureAlignment, sizeMode);
        }

        /// <summary>
        /// The bytes are copied into a Bitmap while the stream is still open, and the copy is what
        /// gets drawn.
        /// </summary>
        private void DrawPdfImage(Page page, byte[] imageData, float x, float y, float width, float height,
            PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            Image bitmap;
            using (var ms = new MemoryStream(imageData))
            {
                var srcImage = Image.FromStream(ms);
                bitmap = new Bitmap(srcImage);
            }
            DrawPdfImage(page, bitmap, x, y, width, height, pictureAlignment, sizeMode);
        }

        /// <summary>
        /// Drawing errors are logged and swallowed, so a failing image leaves its area empty
        /// instead of showing the error box.
        /// </summary>
        private void DrawPdfImage(Page page, Image image, float x, float y, float width, float height,
            PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            try
            {
                page.Graphics.DrawImage(image, x, y, width, height, pictureAlignment, sizeMode);
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't print image", ex);
            }
        }
    }
}
