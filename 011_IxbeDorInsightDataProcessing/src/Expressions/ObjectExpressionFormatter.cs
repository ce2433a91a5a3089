/*
 * Turns an ObjectExpression tree into one line of readable text by visiting each node and
 * appending to a single StringBuilder that is handed from call to call. FormatExpression is the
 * only entry point: it builds a fresh visitor whose state holds the format provider and an
 * optional parent object id, then visits the root. Leaves append fixed markers or decorated
 * values. Composite nodes write their own keywords around their children, through VisitChild,
 * VisitChildren or plain Visit. Only VisitChild wraps a binary child in parentheses, so grouping
 * shows up only where that path is taken. Wherever the parent id recurs in the tree, it is left
 * out of the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Each Visit override takes the builder built so far and returns it after appending, so the
    /// order of the Visit calls inside an override is the order of the text.
    /// </summary>
    internal sealed class ObjectExpressionFormatter : ObjectExpressionContextualVisitor<StringBuilder>
    {
        /// <summary>
        /// Markers for the null, true and false literals, also used by ToString for a null constant
        /// or direct value, so a null string constant prints as "&lt;Null&gt;" inside quotes.
        /// </summary>
        private const string NullText = "<Null>";
        private const string TrueText = "<True>";
        private const string FalseText = "<False>";

        /// <summary>
        /// Private, so every instance comes from FormatExpression and its state is always the
        /// nested VisitorState, which the State cast below relies on.
        /// </summary>
        private ObjectExpressionFormatter(
            Parameters? parameters = null)
                : base(new VisitorState(parameters))
        {
        }

        /// <summary>
        /// The cast cannot fail, because the only constructor passes a VisitorState to the base.
        /// </summary>
        private new VisitorState State => (VisitorState)base.State;

        /// <summary>
        /// Each call gets its own visitor and StringBuilder, so calls share no state; a null
        /// parentObjectId means no id is treated as the parent and every id is printed.
        /// </summary>
        public static string FormatExpression(
            ObjectExpression expression,
            ObjectId? parentObjectId = null,
            IFormatProvider? formatProvider = null)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            var visitor = new ObjectExpressionFormatter(new Parameters { ParentObjectId = parentObjectId, FormatProvider = formatProvider });
            return visitor.Visit(expression, new StringBuilder()).ToString();
        }

        /// <summary>
        /// A null value becomes "&lt;Null&gt;" without reaching ValueFormatter; anything else is
        /// formatted with the optional format and the provider taken from the state.
        /// </summary>
        private string ToString(object? value, string? format = null)
        {
            if (value == null)
            {
                return NullText;
            }

            return ValueFormatter.ToString(value, format, State.FormatProvider);
        }

#pragma warning disable CA1801 // Review unused parameters.
        private string GetParentOrEmpty(
            ObjectId? parent,
            string? prefix = null,
            string? suffix = null,
            string? @default = null)
#pragma warning restore CA1801 // Review unused parameters.
            => parent != State.ParentObjectId
                ? prefix + parent!.Value.Name + suffix
                : @default ?? string.Empty;

        /// <summary>
        /// Appends the prefix, then the child, then the suffix, and puts parentheses round the
        /// child only when it is a BinaryExpression. Because of this, Not over a + b gives "Not (a
        /// + b)" rather than "Not a + b".
        /// </summary>
        private StringBuilder VisitChild(
            ObjectExpression expression,
            StringBuilder context,
            string? prefix = null,
            string? suffix = null)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder actual = context;

            if (!string.IsNullOrEmpty(prefix))
            {
                actual = actual.Append(prefix);
            }

            bool isBinary = expression is BinaryExpression;

            // The parentheses go inside the prefix and suffix, so the prefix "-" with a + b gives
            // "-(a + b)", not "(-a + b)".
            if (expression is BinaryExpression)
            {
                actual = actual.Append('(');
            }

            actual = Visit(expression, actual);

            if (isBinary)
            {
                actual = actual.Append(')');
            }

            if (!string.IsNullOrEmpty(suffix))
            {
                actual = actual.Append(suffix);
            }

            return actual;
        }

        /// <summary>
        /// Appends prefix, left, delimiter, right and then suffix, in that order. Left and right go
        /// through VisitChild, so a binary operand is parenthesized, e.g. "(a + b) * c".
        /// </summary>
        private StringBuilder VisitChildren(
            ObjectExpression left,
            ObjectExpression right,
            StringBuilder context,
            string? prefix = null,
            string? delimeter = null,
            string? suffix = null)
        {
            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }

            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder actual = context;

            if (!string.IsNullOrEmpty(prefix))
            {
                actual = actual.Append(prefix);
            }

            actual = VisitChild(left, actual);

            if (!string.IsNullOrEmpty(delimeter))
            {
                actual = actual.Append(delimeter);
            }

            actual = VisitChild(right, actual);

            if (!string.IsNullOrEmpty(suffix))
            {
                actual = actual.Append(suffix);
            }

            return actual;
        }

        /// <summary>
        /// Writes the prefix, the items with separator output between them, then the suffix. An
        /// empty sequence still writes the prefix and suffix, so MissingSteps with no steps gives
        /// "MissingSteps(#{})".
        /// </summary>
        private StringBuilder VisitChildren(
            IEnumerable<ObjectExpression> values,
            StringBuilder context,
            Func<StringBuilder, StringBuilder> separator,
            string? prefix = null,
            string? suffix = null)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (separator == null)
            {
                throw new ArgumentNullException(nameof(separator));
            }

            StringBuilder actual = context;

            if (!string.IsNullOrEmpty(prefix))
            {
                actual = actual.Append(prefix);
            }

            var first = true;

            foreach (ObjectExpression value in values)
            {
                // The separator runs before every item but the first, so three items get two
                // separators and there is no trailing one.
                if (!first)
                {
                    actual = separator(actual);
                }

                // Items go through Visit, not VisitChild, so a binary item is not parenthesized;
                // the separator itself has to mark where items start and end.
                actual = Visit(value, actual);
                first = false;
            }

            if (!string.IsNullOrEmpty(suffix))
            {
                actual = actual.Append(suffix);
            }

            return actual;
        }

        /// <summary>
        /// Used for function arguments and In values; f with a and b gives "f(a, b)", and with no
        /// arguments gives "f()".
        /// </summary>
        private StringBuilder VisitChildrenCommaSeparated(
            IEnumerable<ObjectExpression> values,
            StringBuilder context,
            string? prefix = null,
            string? suffix = null)
            => VisitChildren(
                values,
                context,
                builder => builder.Append(", "),
                prefix,
                suffix);

        /// <summary>
        /// These literal visits, like the other one-line overrides, append nothing and return null
        /// when no builder is given.
        /// </summary>
        protected override StringBuilder? VisitNull(NullExpression expression, StringBuilder? context)
            => context?.Append(NullText);

        protected override StringBuilder? VisitTrue(TrueExpression expression, StringBuilder? context)
            => context?.Append(TrueText);

        protected override StringBuilder? VisitFalse(FalseExpression expression, StringBuilder? context)
            => context?.Append(FalseText);

        /// <summary>
        /// Picks a format string from the constant's type kind, formats the value, then decorates
        /// the text by kind. A kind missing from the switch throws UnsupportedKind before anything
        /// is appended.
        /// </summary>
        protected override StringBuilder? VisitConstant(ConstantExpression expression, StringBuilder? context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Only Float gets a format: a custom numeric pattern with one required and up to
            // seventeen optional fractional digits, handed on to ValueFormatter. A null Type gives
            // a null format.
            string? format = expression.Type?.Kind switch
            {
                null => null,
                ETypeKind.String => null,
                ETypeKind.Int => null,
                ETypeKind.Float => "0.0################",
                ETypeKind.Bool => null,
                ETypeKind.DateTime => null,
                ETypeKind.Duration => null,
                ETypeKind.Text => null,
                ETypeKind.Guid => null,
                _ => throw MetadataType.UnsupportedKind(expression.Type!.Kind),
            };

            string valueText = ToString(expression.Value, format);

            // With no Type the formatted text is appended bare, since there is no kind to decide
            // the decoration.
            if (expression.Type == null)
            {
                return context.Append(valueText);
            }

            // String and Text are quoted, DateTime goes between # signs, Duration between braces,
            // Guid gets "0b" in front, and Int, Float and Bool are left as they are. For example,
            // a DateTime becomes "#<text>#" and a string abc becomes "\"abc\"".
            string value = expression.Type.Kind switch
            {
                ETypeKind.String => "\"" + valueText + "\"",
                ETypeKind.Int => valueText,
                ETypeKind.Float => valueText,
                ETypeKind.Bool => valueText,
                ETypeKind.DateTime => "#" + valueText + "#",
                ETypeKind.Duration => "{" + valueText + "}",
                ETypeKind.Text => "\"" + valueText + "\"",
                ETypeKind.Guid => "0b" + valueText,
                _ => throw MetadataType.UnsupportedKind(expression.Type.Kind),
            };

            return context.Append(value);
        }

        /// <summary>
        /// Prints one value: DefaultValue when it is set, or else the first entry of Values.Values.
        /// When neither gives a value, it prints "&lt;Null&gt;".
        /// </summary>
        protected override StringBuilder? VisitDirect(DirectExpression expression, StringBuilder? context)
        {
            if (context == null)
            {
                return null;
            }

            StringBuilder actual = context;
            object? value = expression?.DefaultValue ?? expression?.Values.Values.FirstOrDefault();

            return actual.Append(ToString(value));
        }

        /// <summary>
        /// Prints "[table].[column]". A null expression gives "[].[]", because string.Format turns
        /// null arguments into empty text.
        /// </summary>
        protected override StringBuilder? VisitDatabaseColumn(DatabaseColumnExpression expression, StringBuilder? context)
            => context?.Append(string.Format("[{0}].[{1}]", expression?.TableName, expression?.ColumnName));

        /// <summary>
        /// An external parameter prints as "@(name)".
        /// </summary>
        protected override StringBuilder? VisitExternalParameter(ExternalParameterExpression expression, StringBuilder? context)
            => context?.AppendFormat("@({0})", expression?.Name);

        /// <summary>
        /// A stored constant prints as "|name|", and the stored parameter below prints as
        /// "@|name|".
        /// </summary>
        protected override StringBuilder? VisitStoredConstant(StoredConstantExpression expression, StringBuilder? context)
            => context?.AppendFormat("|{0}|", expression?.Name);

        protected override StringBuilder? VisitStoredParameter(StoredParameterExpression expression, StringBuilder? context)
            => context?.AppendFormat("@|{0}|", expression?.Name);

        /// <summary>
        /// A custom calendar prints as "#[name]".
        /// </summary>
        protected override StringBuilder? VisitCustomCalendar(CustomCalendarExpression expression, StringBuilder? context)
            => context?.AppendFormat("#[{0}]", expression?.Name);

        /// <summary>
        /// Writes the whole item as "[Key]" and gives back false through continueVisiting, so no
        /// child of the item is written.
        /// </summary>
        protected override StringBuilder? OnMetadataItemVisiting(MetadataItemExpression expression, StringBuilder? context, out bool continueVisiting)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            continueVisiting = false;
            return context.Append('[').Append(expression.Key).Append(']');
        }

        /// <summary>
        /// Writes "@[name = { ", lets the base visit fill in the body, then closes with " }]". A
        /// known variable, by contrast, is only "@[name]".
        /// </summary>
        protected override StringBuilder? VisitNewVariable(NewVariableExpression expression, StringBuilder? context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder actual = context.AppendFormat("@[{0}", expression.Name).Append(" = { ");
            actual = base.VisitNewVariable(expression, actual)!;
            actual = actual.Append(" }]");

            return actual;
        }

        protected override StringBuilder? VisitKnownVariable(KnownVariableExpression expression, StringBuilder? context)
            => context?.AppendFormat("@[{0}]", expression?.Name);

        /// <summary>
        /// Prints "metric in derived as operand". The " in derived" part is dropped when the
        /// derived metric is the parent id, giving "M as op".
        /// </summary>
        protected override StringBuilder? VisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression, StringBuilder? context)
            => context?.Append(string.Format(
                "{0}{1} as {2}",
                expression?.MetricId.Name,
                GetParentOrEmpty(expression?.DerivedMetricId, " in "),
                expression?.OperandId));

        /// <summary>
        /// Each step goes inside "#{...}", with "}, #{" between steps, e.g. "MissingSteps(#{s1},
        /// #{s2})".
        /// </summary>
        protected override StringBuilder? VisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression, StringBuilder? context)
            => VisitChildren(
                expression?.Steps,
                context,
                builder => builder.Append("}, #{"),
                "MissingSteps(#{",
                "})");

        /// <summary>
        /// Gives "StepRepetition(#{step} More Than #{count} times)". Both parts go through
        /// VisitChild, so a binary count is parenthesized.
        /// </summary>
        protected override StringBuilder? VisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression, StringBuilder? context)
            => VisitChildren(
                expression?.Step,
                expression?.Count,
                context,
                "StepRepetition(#{",
                "} More Than #{",
                "} times)");

        /// <summary>
        /// Writes the four parts in a fixed order, "TransitionBetweenSteps(#{from} And #{to} :
        /// #{length} / #{frequency})", each visited without added parentheses.
        /// </summary>
        protected override StringBuilder? VisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression, StringBuilder? context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder actual = context.Append("TransitionBetweenSteps(#{");
            actual = Visit(expression.From, actual);
            actual = actual.Append("} And #{");
            actual = Visit(expression.To, actual);
            actual = actual.Append("} : #{");
            actual = Visit(expression.IntervalLength, actual);
            actual = actual.Append("} / #{");
            actual = Visit(expression.IntervalFrequency, actual);
            actual = actual.Append("})");

            return actual;
        }

        /// <summary>
        /// Each item's text comes from Name.Or with the Id's string, and the results are joined
        /// with ", ". A null expression gives "In Swimlanes()".
        /// </summary>
        protected override StringBuilder? VisitSwimlaneGroups(SwimlaneGroupsExpression expression, StringBuilder? context)
        {
            if (context == null)
            {
                return null;
            }

            StringBuilder actual = context.Append("In Swimlanes(");

            var names = expression?.Items.Select(item => item.Name.Or(item.Id.ToString())) ?? Enumerable.Empty<string>();
            return actual.Append(string.Join(", ", names)).Append(")");
        }

        /// <summary>
        /// Prints "Is InstanceFilter([process]::object)". The "[process]::" part is dropped when
        /// the process id is the parent id.
        /// </summary>
        protected override StringBuilder? VisitInstanceFilter(InstanceFilterExpression expression, StringBuilder? context)
            => context?.Append(string.Format(
                "Is InstanceFilter({0}{1})",
                GetParentOrEmpty(expression?.ProcessId, "[", "]::"),
                expression?.ObjectId.Name));

        /// <summary>
        /// Writes "name(args)" itself and gives back false through continueVisiting, so the
        /// arguments are not written a second time.
        /// </summary>
        protected override StringBuilder? OnFunctionVisiting(FunctionExpression expression, StringBuilder? context, out bool continueVisiting)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            continueVisiting = false;

            StringBuilder actual = context.Append(expression.Name).Append("(");
            actual = VisitChildrenCommaSeparated(expression.Arguments, actual);
            actual = actual.Append(")");

            return actual;
        }

        /// <summary>
        /// Appends the pattern between double quotes exactly as it is, after the possibly
        /// parenthesized operand, e.g. "(a + b) Like \"x%\"".
        /// </summary>
        protected override StringBuilder? VisitLike(LikeExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, suffix: string.Format(" Like \"{0}\"", expression?.Pattern));

        /// <summary>
        /// Writes "x Between low And high". All three parts are visited directly, so none of them
        /// gets added parentheses.
        /// </summary>
        protected override StringBuilder? VisitBetween(BetweenExpression expression, StringBuilder? context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder? actual = Visit(expression.Expression, context);
            actual = actual.Append(" Between ");
            actual = Visit(expression.Left, actual);
            actual = actual.Append(" And ");
            actual = Visit(expression.Right, actual);

            return actual;
        }

        /// <summary>
        /// IsNot chooses between " Not In " and " In ". The values follow in parentheses,
        /// comma-separated, e.g. "x Not In (1, 2)".
        /// </summary>
        protected override StringBuilder? VisitIn(InExpression expression, StringBuilder? context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            StringBuilder? actual = Visit(expression.Expression, context);
            actual = actual.Append(expression.IsNot ? " Not In " : " In ").Append('(');
            actual = VisitChildrenCommaSeparated(expression.Values, actual);
            actual = actual.Append(')');

            return actual;
        }

        /// <summary>
        /// The unary forms below all route through VisitChild, so a binary operand is
        /// parenthesized, e.g. "(a) Is Null" never appears but "(a + b) Is Null" does.
        /// </summary>
        protected override StringBuilder? VisitNot(NotExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, prefix: "Not ");

        protected override StringBuilder? VisitIsNull(IsNullExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, suffix: " Is Null");

        protected override StringBuilder? VisitIsNotNull(IsNotNullExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, suffix: " Is Not Null");

        /// <summary>
        /// Bitwise not, unary plus and unary minus are written as a prefix symbol glued to the
        /// operand, e.g. "~x" or "-(a + b)".
        /// </summary>
        protected override StringBuilder? VisitBitwiseNot(BitwiseNotExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, prefix: "~");

        protected override StringBuilder? VisitPlus(PlusExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, prefix: "+");

        protected override StringBuilder? VisitMinus(MinusExpression expression, StringBuilder? context)
            => VisitChild(expression?.Expression!, context, prefix: "-");

        /// <summary>
        /// Puts single spaces around the operator. Any prefix and suffix go outside both operands,
        /// and the operands get parentheses when they are binary.
        /// </summary>
        private StringBuilder? VisitBinary(BinaryExpression expression, StringBuilder? context, string @operator, string? prefix = null, string? suffix = null)
            => VisitChildren(
                expression?.Left!,
                expression?.Right!,
                context,
                prefix,
                " " + @operator + " ",
                suffix);

        protected override StringBuilder? VisitAnd(AndExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "&&");

        /// <summary>
        /// Or adds its own outer parentheses, so a top-level Or prints as "(a || b)", and an Or on
        /// the left of an And prints as "((a || b)) &amp;&amp; c", because VisitChild adds another
        /// pair.
        /// </summary>
        protected override StringBuilder? VisitOr(OrExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "||", "(", ")");

        /// <summary>
        /// Prints "~=" only when IgnoreCase is true. Otherwise it prints "==", which includes the
        /// case of a null expression.
        /// </summary>
        protected override StringBuilder? VisitEqual(EqualExpression expression, StringBuilder? context) =>
            VisitBinary(
                expression,
                context,
                expression?.IgnoreCase == true ? "~=" : "==");

        protected override StringBuilder? VisitNotEqual(NotEqualExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "!=");

        protected override StringBuilder? VisitLessThan(LessThanExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "<");

        protected override StringBuilder? VisitLessThanOrEqual(LessThanOrEqualExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "<=");

        protected override StringBuilder? VisitGreaterThan(GreaterThanExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, ">");

        protected override StringBuilder? VisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, ">=");

        protected override StringBuilder? VisitAdd(AddExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "+");

        protected override StringBuilder? VisitSubtract(SubtractExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "-");

        protected override StringBuilder? VisitMultiply(MultiplyExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "*");

        protected override StringBuilder? VisitDivide(DivideExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "/");

        protected override StringBuilder? VisitModulo(ModuloExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "%");

        protected override StringBuilder? VisitBitwiseAnd(BitwiseAndExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "&");

        protected override StringBuilder? VisitBitwiseOr(BitwiseOrExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "|");

        protected override StringBuilder? VisitBitwiseXor(BitwiseXorExpression expression, StringBuilder? context)
            => VisitBinary(expression, context, "^");

        /// <summary>
        /// Adds the parent object id to the base parameters. FormatExpression fills it in, and the
        /// state copies it once at construction.
        /// </summary>
        public new class Parameters : ObjectExpressionContextualVisitor<StringBuilder>.Parameters
        {
            public ObjectId? ParentObjectId { get; set; }
        }

        private new class VisitorState : ObjectExpressionContextualVisitor<StringBuilder>.VisitorState
        {
            public VisitorState(
                Parameters? parameters = null)
                    : base(parameters)
            {
                // Copied once here and read-only afterwards, so the parent id stays fixed for the
                // whole visit.
                ParentObjectId = parameters?.ParentObjectId;
            }

            public ObjectId? ParentObjectId { get; }
        }
    }
}
