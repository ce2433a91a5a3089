// Stand-in for PDFlib_dotnet.PDFlib (PDFlib GmbH's paid PDF library, not to be had here): the
// members the code calls, with PDFlib's option lists, top-down coordinates, pages that can be
// suspended and resumed, templates, textflows, tables, matchboxes, images, bookmarks and links.
// The PDF itself is written by PDFsharp. The "license" option is kept but not checked: this is
// no PDFlib and knows no keys. This file holds the document, page, template and path calls; the
// others are in PDFlib.Text.cs, PDFlib.Table.cs and PDFlib.Image.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PDFlib_dotnet
{
    public partial class PDFlib : IDisposable
    {
        private PdfDocument _document;
        private string _fileName;
        private byte[] _buffer = new byte[0];
        private readonly List<PageCanvas> _pages = new List<PageCanvas>();
        private Canvas _canvas;
        private PageCanvas _templateParent;
        private readonly Dictionary<string, byte[]> _pvf = new Dictionary<string, byte[]>();
        private readonly List<string> _searchPath = new List<string>();
        private readonly Dictionary<string, string> _fontOutlines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<(string Type, OptList Options)> _actions = new List<(string, OptList)>();
        private readonly List<string> _strings = new List<string>();
        private bool _topDown;
        private string _errorPolicy = "return";
        private string _license;

        // Graphics state of the current page or template.
        private XColor? _fillColor = XColors.Black;
        private XColor? _strokeColor = XColors.Black;
        private double _lineWidth = 1;
        private XGraphicsPath _path;
        private readonly Stack<(XColor? Fill, XColor? Stroke, double LineWidth)> _saved = new Stack<(XColor?, XColor?, double)>();

        public PDFlib()
        {
        }

        public string errmsg { get; private set; } = "";

        public int errnum { get; private set; }

        public string apiname { get; private set; } = "";

        /// <summary>
        /// The PDF made by end_document when begin_document got no file name.
        /// </summary>
        public byte[] buffer => _buffer;

        /// <summary>
        /// Global options: topdown, searchpath, errorpolicy, FontOutline, license, logging.
        /// </summary>
        public string option
        {
            // Keys not handled below, logging among them, are dropped without any error. PDFlib
            // acts on logging and reports an option keyword it does not know.
            set
            {
                var opts = new OptList(value);
                foreach (var key in opts.Keys)
                {
                    var v = opts.Get(key);
                    switch (key.ToLowerInvariant())
                    {
                        case "topdown":
                            _topDown = opts.GetBool(key, false);
                            break;
                        case "searchpath":
                            _searchPath.Add(OptList.Unbrace(v));
                            break;
                        case "errorpolicy":
                            _errorPolicy = OptList.Unbrace(v).ToLowerInvariant();
                            break;
                        case "fontoutline":
                            var mapping = OptList.Unbrace(v);
                            int eq = mapping.IndexOf('=');
                            if (eq > 0) _fontOutlines[mapping.Substring(0, eq).Trim()] = OptList.Unbrace(mapping.Substring(eq + 1));
                            break;
                        case "license":
                            _license = v;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Graphics options: fillcolor, strokecolor, linewidth.
        /// </summary>
        public string graphics_option
        {
            set
            {
                var opts = new OptList(value);
                if (opts.Has("fillcolor")) _fillColor = OptList.ParseColor(opts.Get("fillcolor"));
                if (opts.Has("strokecolor")) _strokeColor = OptList.ParseColor(opts.Get("strokecolor"));
                if (opts.Has("linewidth")) _lineWidth = opts.GetDouble("linewidth", _lineWidth);
            }
        }

        /// <summary>
        /// Always returns 1 and ignores optlist, unlike PDFlib, which applies the document options
        /// and returns -1 on failure under errorpolicy=return. Nothing is opened here, so a bad
        /// file name only fails when end_document writes the file.
        /// </summary>
        public int begin_document(string filename, string optlist)
        {
            _document = new PdfDocument();
            _fileName = filename;
            _pages.Clear();
            return 1;
        }

        /// <summary>
        /// optlist is ignored here, while PDFlib reads document options at this call too.
        /// </summary>
        public void end_document(string optlist)
        {
            RequireDocument("end_document");
            foreach (var page in _pages) page.Close();
            using (var ms = new MemoryStream())
            {
                _document.Save(ms, false);
                _buffer = ms.ToArray();
            }
            if (!string.IsNullOrEmpty(_fileName))
                File.WriteAllBytes(_fileName, _buffer);
            _document = null;
            _canvas = null;
        }

        /// <summary>
        /// optlist is ignored, so no page option has any effect here, unlike in PDFlib, which
        /// applies the page options given.
        /// </summary>
        public void begin_page_ext(double width, double height, string optlist)
        {
            RequireDocument("begin_page_ext");
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            var canvas = new PageCanvas(page);
            _pages.Add(canvas);
            _canvas = canvas;
            ResetGraphicsState();
        }

        public void end_page_ext(string optlist)
        {
            var page = _canvas as PageCanvas ?? throw Error("end_page_ext", "No page open");
            page.Ended = true;
            _canvas = null;
        }

        public void suspend_page(string optlist)
        {
            if (!(_canvas is PageCanvas)) throw Error("suspend_page", "No page open");
            _canvas = null;
        }

        public void resume_page(string optlist)
        {
            int number = (int)new OptList(optlist).GetDouble("pagenumber", _pages.Count);
            if (number < 1 || number > _pages.Count) throw Error("resume_page", $"Page {number} does not exist");
            var page = _pages[number - 1];
            if (page.Ended) throw Error("resume_page", $"Page {number} has already been ended");
            _canvas = page;
        }

        public int begin_template_ext(double width, double height, string optlist)
        {
            RequireDocument("begin_template_ext");
            _templateParent = _canvas as PageCanvas;
            var template = new TemplateCanvas(width, height);
            _canvas = template;
            ResetGraphicsState();
            return AddImage(template);
        }

        public void end_template_ext(double width, double height)
        {
            if (!(_canvas is TemplateCanvas)) throw Error("end_template_ext", "No template open");
            _canvas = _templateParent;
            _templateParent = null;
        }

        public void setlinewidth(double width)
        {
            _lineWidth = width;
        }

        public void save()
        {
            _saved.Push((_fillColor, _strokeColor, _lineWidth));
            Current("save").Draw(g => SavedStates(g).Push(g.Save()));
        }

        public void restore()
        {
            if (_saved.Count > 0) (_fillColor, _strokeColor, _lineWidth) = _saved.Pop();
            Current("restore").Draw(g =>
            {
                var states = SavedStates(g);
                if (states.Count > 0) g.Restore(states.Pop());
            });
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<XGraphics, Stack<XGraphicsState>> GraphicsStates =
            new System.Runtime.CompilerServices.ConditionalWeakTable<XGraphics, Stack<XGraphicsState>>();

        private static Stack<XGraphicsState> SavedStates(XGraphics g)
        {
            return GraphicsStates.GetValue(g, _ => new Stack<XGraphicsState>());
        }

        /// <summary>
        /// (x, y) is the rectangle's lower left corner in PDFlib's sense: with topdown the
        /// rectangle reaches from y upwards to y - height.
        /// </summary>
        public void rect(double x, double y, double width, double height)
        {
            var canvas = Current("rect");
            Path.AddRectangle(Box(canvas, x, y, width, height));
        }

        public void moveto(double x, double y)
        {
            var canvas = Current("moveto");
            Path.StartFigure();
            _pathPoint = new XPoint(x, Y(canvas, y));
        }

        public void lineto(double x, double y)
        {
            var canvas = Current("lineto");
            var to = new XPoint(x, Y(canvas, y));
            Path.AddLine(_pathPoint, to);
            _pathPoint = to;
        }

        private XPoint _pathPoint;

        private XGraphicsPath Path => _path ?? (_path = new XGraphicsPath());

        public void stroke()
        {
            var path = TakePath();
            if (_strokeColor.HasValue)
            {
                var pen = new XPen(_strokeColor.Value, _lineWidth);
                Current("stroke").Draw(g => g.DrawPath(pen, path));
            }
        }

        public void fill()
        {
            var path = TakePath();
            if (_fillColor.HasValue)
            {
                var brush = new XSolidBrush(_fillColor.Value);
                Current("fill").Draw(g => g.DrawPath(brush, path));
            }
        }

        public void clip()
        {
            var path = TakePath();
            Current("clip").Draw(g => g.IntersectClip(path));
        }

        private XGraphicsPath TakePath()
        {
            var path = Path;
            _path = null;
            return path;
        }

        public int create_pvf(string filename, byte[] data, string optlist)
        {
            if (_pvf.ContainsKey(filename)) throw Error("create_pvf", $"Virtual file '{filename}' exists already");
            _pvf[filename] = (byte[])data.Clone();
            return 1;
        }

        public int delete_pvf(string filename)
        {
            return _pvf.Remove(filename) ? 1 : -1;
        }

        public double info_pvf(string filename, string keyword)
        {
            switch (keyword.ToLowerInvariant())
            {
                case "exists": return _pvf.ContainsKey(filename) ? 1 : 0;
                case "size": return _pvf.TryGetValue(filename, out var d) ? d.Length : -1;
                default: return -1;
            }
        }

        public int create_action(string type, string optlist)
        {
            _actions.Add((type, new OptList(optlist)));
            return _actions.Count - 1;
        }

        /// <summary>
        /// Bookmarks go to the page their GoTo action names ("destination={page=N}").
        /// </summary>
        public int create_bookmark(string text, string optlist)
        {
            RequireDocument("create_bookmark");
            var action = ActionOf(new OptList(optlist));
            int pageNumber = 1;
            if (action.Type != null && action.Type.Equals("GoTo", StringComparison.OrdinalIgnoreCase))
                pageNumber = (int)(action.Options.GetList("destination")?.GetDouble("page", 1) ?? 1);
            pageNumber = Math.Max(1, Math.Min(_pages.Count, pageNumber));
            if (_pages.Count == 0) throw Error("create_bookmark", "The document has no pages");
            _document.Outlines.Add(text, _pages[pageNumber - 1].Page);
            return _document.Outlines.Count;
        }

        /// <summary>
        /// Link annotations on the current page: URI actions become web links, GoTo actions
        /// links to a page of the document.
        /// </summary>
        public void create_annotation(double llx, double lly, double urx, double ury, string type, string optlist)
        {
            var page = Current("create_annotation") as PageCanvas;
            if (page == null) throw Error("create_annotation", "Annotations need a page");
            var action = ActionOf(new OptList(optlist));
            if (action.Type == null) return;
            double y1 = Y(page, lly), y2 = Y(page, ury);
            // PDF annotation rectangles are given bottom-up.
            var rect = new PdfRectangle(new XPoint(Math.Min(llx, urx), page.Height - Math.Max(y1, y2)),
                                        new XPoint(Math.Max(llx, urx), page.Height - Math.Min(y1, y2)));
            if (action.Type.Equals("URI", StringComparison.OrdinalIgnoreCase))
                page.Page.AddWebLink(rect, OptList.Unbrace(action.Options.Get("url", "")));
            else if (action.Type.Equals("GoTo", StringComparison.OrdinalIgnoreCase))
                page.Page.AddDocumentLink(rect, (int)(action.Options.GetList("destination")?.GetDouble("page", 1) ?? 1));
        }

        private (string Type, OptList Options) ActionOf(OptList opts)
        {
            var action = opts.GetList("action");
            if (action == null) return (null, null);
            int handle = (int)action.GetDouble("activate", -1);
            return handle >= 0 && handle < _actions.Count ? _actions[handle] : (null, null);
        }

        public string get_string(int idx, string optlist)
        {
            return idx >= 0 && idx < _strings.Count ? _strings[idx] : "";
        }

        private int AddString(string s)
        {
            _strings.Add(s ?? "");
            return _strings.Count - 1;
        }

        public void Dispose()
        {
            foreach (var page in _pages) page.Close();
            _pages.Clear();
            _document = null;
        }

        private void ResetGraphicsState()
        {
            _fillColor = XColors.Black;
            _strokeColor = XColors.Black;
            _lineWidth = 1;
            _path = null;
            _saved.Clear();
        }

        private Canvas Current(string api)
        {
            return _canvas ?? throw Error(api, "No page or template open");
        }

        private void RequireDocument(string api)
        {
            if (_document == null) throw Error(api, "No document open (begin_document not called)");
        }

        /// <summary>
        /// The y of PDFlib user coordinates in the canvas's top-down coordinates.
        /// </summary>
        private double Y(Canvas canvas, double y)
        {
            return _topDown ? y : canvas.Height - y;
        }

        /// <summary>
        /// A box given by its lower left reference point (x, y) and size.
        /// </summary>
        private XRect Box(Canvas canvas, double x, double y, double width, double height)
        {
            double bottom = Y(canvas, y);
            return new XRect(x, bottom - height, width, height);
        }

        /// <summary>
        /// A box given by two opposite corners.
        /// </summary>
        private XRect Corners(Canvas canvas, double llx, double lly, double urx, double ury)
        {
            double y1 = Y(canvas, lly), y2 = Y(canvas, ury);
            return new XRect(new XPoint(Math.Min(llx, urx), Math.Min(y1, y2)), new XPoint(Math.Max(llx, urx), Math.Max(y1, y2)));
        }

        /// <summary>
        /// Every error here carries number 2100, whatever its cause, while PDFlib gives each kind
        /// of error its own number.
        /// </summary>
        private PDFlibException Error(string api, string message, int number = 2100)
        {
            errmsg = message;
            errnum = number;
            apiname = api;
            return new PDFlibException(number, api, message);
        }

        /// <summary>
        /// Reports a failure as PDFlib does: -1 under errorpolicy=return, else an exception.
        /// </summary>
        private int Fail(string api, string message, OptList opts)
        {
            var error = Error(api, message);
            var policy = OptList.Unbrace(opts?.Get("errorpolicy") ?? _errorPolicy).ToLowerInvariant();
            if (policy == "exception") throw error;
            return -1;
        }

        private byte[] ReadFile(string filename)
        {
            if (filename == null) return null;
            if (_pvf.TryGetValue(filename, out var data)) return data;
            foreach (var dir in new[] { "" }.Concat(_searchPath))
            {
                var path = dir.Length == 0 ? filename : System.IO.Path.Combine(dir, filename);
                if (File.Exists(path)) return File.ReadAllBytes(path);
            }
            return null;
        }
    }
}
