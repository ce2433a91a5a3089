/*
 * Builds log text in a StringBuilder, using either a comma-and-space or a newline delimiter, and
 * tracks an indent depth and a character offset. Nested objects get child builders that are one
 * indent deeper and shifted by the width of the object-start marker. The generic variant also
 * carries a context value and copies its parent's null text, empty text, format provider and
 * formatter. Indent() raises the depth until the value it returns is disposed.
 */
using System;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	public class LogBuilder
	{
		internal const string ObjectStart = "[";
		internal const string ObjectEnd = "]";

		internal static readonly string SingleLineDelimeter = ", ";
		internal static readonly string MultiLineDelimeter = Environment.NewLine;

		/// <summary>
		/// ToString trims with these as a character set, so it drops any trailing run of these
		/// characters, not just one whole delimiter.
		/// </summary>
		private static readonly char[] SingleLineDelimeterChars = SingleLineDelimeter.ToCharArray();
		private static readonly char[] MultiLineDelimeterChars = MultiLineDelimeter.ToCharArray();

		private LogBuilder()
		{
			// The delegate is made once per instance, and every Indent call reuses it.
			RemoveIndentDelegate = () => RemoveIndent();
		}

		public LogBuilder(StringBuilder builder = null, bool multiLine = false, int indentCount = 0, int offset = 0) :
			this()
		{
			Text = builder ?? new StringBuilder();
			MultiLine = multiLine;
			IndentCount = indentCount;
			Offset = offset;
		}

		protected LogBuilder(LogBuilder other, StringBuilder builder = null, bool? multiLine = null, int? indentCount = null, int? offset = null) :
			this()
		{
			if (other == null) throw new ArgumentNullException(nameof(other));

			// If no builder is passed, the copy shares the parent's StringBuilder, so both append
			// to the same text.
			Text = builder ?? other.Text;
			MultiLine = multiLine ?? other.MultiLine;
			IndentCount = indentCount ?? other.IndentCount;
			Offset = offset ?? other.Offset;

			NullText = other.NullText;
			EmptyText = other.EmptyText;
			FormatProvider = other.FormatProvider;
			Formatter = other.Formatter;
		}

		public StringBuilder Text { get; }
		public bool MultiLine { get; }

		public string Delimeter
		{
			get
			{
				return MultiLine ? MultiLineDelimeter : SingleLineDelimeter;
			}
		}

		public int IndentCount { get; private set; }
		public int Offset { get; }
		public string NullText { get; set; }
		public string EmptyText { get; set; }
		public IFormatProvider FormatProvider { get; set; }
		public Func<object, string> Formatter { get; set; }

		private Action RemoveIndentDelegate { get; }

		public static LogBuilder Create(StringBuilder builder = null, bool multiLine = false, int indentCount = 0, int offset = 0)
		{
			return new LogBuilder(builder, multiLine, indentCount, offset);
		}

		public static LogBuilder<T> Create<T>(T context, StringBuilder builder = null, bool multiLine = false, int indentCount = 0, int offset = 0)
		{
			return new LogBuilder<T>(context, builder, multiLine, indentCount, offset);
		}

		public LogBuilder AddIndent()
		{
			IndentCount++;

			return this;
		}

		public LogBuilder RemoveIndent()
		{
			IndentCount--;

			return this;
		}

		/// <summary>
		/// The returned value wraps RemoveIndent, so a using block puts the depth back. For
		/// example, IndentCount goes from 2 to 3 inside the block and back to 2 when it is
		/// disposed.
		/// </summary>
		public DisposableValue Indent()
		{
			AddIndent();
			return Disposable.Create(RemoveIndentDelegate);
		}

		protected virtual LogBuilder CreateChildCore()
		{
			// The child gets its own new StringBuilder and none of the text or formatting
			// settings. For example, a parent with indent 1 and offset 0 gives a child with indent
			// 2 and offset 1.
			return new LogBuilder(multiLine: MultiLine, indentCount: IndentCount + 1, offset: Offset + LogBuilder.ObjectStart.Length);
		}

		public LogBuilder CreateChild()
		{
			return CreateChildCore();
		}

		public override string ToString()
		{
			char[] chars = MultiLine ? MultiLineDelimeterChars : SingleLineDelimeterChars;

			// For example, "a, b, " becomes "a, b".
			return Text.ToString().TrimEnd(chars);
		}
	}

	public class LogBuilder<TContext> : LogBuilder
	{
		public LogBuilder(TContext context, StringBuilder builder = null, bool multiLine = false, int indentCount = 0, int offset = 0) :
			base(builder, multiLine, indentCount, offset)
		{
			Context = context;
		}

		internal LogBuilder(LogBuilder other, TContext context, StringBuilder builder = null, bool? multiLine = null, int? indentCount = null, int? offset = null) :
			base(other, builder, multiLine, indentCount, offset)
		{
			Context = context;
		}

		public TContext Context { get; }

		public new LogBuilder<TContext> CreateChild()
		{
			// This goes through the copying constructor, so the child keeps the settings and
			// MultiLine but writes to its own fresh StringBuilder.
			return new LogBuilder<TContext>(this, context: this.Context, builder: new StringBuilder(), indentCount: IndentCount + 1, offset: Offset + ObjectStart.Length);
		}

		public LogBuilder<TNewContext> CreateChild<TNewContext>(TNewContext context)
		{
			return new LogBuilder<TNewContext>(this, context: context, builder: new StringBuilder(), indentCount: IndentCount + 1, offset: Offset + ObjectStart.Length);
		}

		/// <summary>
		/// This makes CreateChild called through a base LogBuilder reference still return a child
		/// that keeps the context and settings.
		/// </summary>
		protected override LogBuilder CreateChildCore()
		{
			return CreateChild();
		}
	}
}
