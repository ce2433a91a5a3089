using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node
{
    internal sealed class StatementExpressionVisitor : CommonStatementVisitor<Expression>
    {
        /// <summary> Тип, в котором объявлены все математические функции </summary>
        private static readonly Type MathType = typeof(Math);

        /// <summary> Приоритеты типов по мере возрастания </summary>
        /// <remarks> Чем выше установленный приоритет, тем выше тип в иерархии </remarks>
        private static readonly IReadOnlyDictionary<Type, int> TypesPriority = new Dictionary<Type, int>
        {
            { typeof(bool), 0 },
            { typeof(int), 1 },
            { typeof(long), 2 },
            { typeof(float), 3 },
            { typeof(double), 4 },
            { typeof(decimal), 5 },
            { typeof(string), 6 },
            { typeof(object), 7 },
        }.AsReadOnly();

        /// <summary> Типы и их nullable-представления </summary>
        private static readonly IReadOnlyDictionary<Type, Type> NullableType = new Dictionary<Type, Type>
        {
            { typeof(bool), typeof(bool?) },
            { typeof(int), typeof(int?) },
            { typeof(long), typeof(long?) },
            { typeof(float), typeof(float?) },
            { typeof(double), typeof(double?) },
            { typeof(decimal), typeof(decimal?) },
            { typeof(string), typeof(string) },
            { typeof(object), typeof(object) },
        }.AsReadOnly();

        /// <summary> Поставщик информации о культуре </summary>
        private static readonly Expression InvariantCultureInfo = Expression.Constant(CultureInfo.InvariantCulture);

        /// <summary> Словарь сопоставления типов и методов, преобразующих входящие параметры в строку </summary>
        private static readonly ReadOnlyDictionary<Type, MethodInfo> ConvertToStringMap = new Dictionary<Type, MethodInfo>
        {
            typeof(Convert).
                GetMethods(BindingFlags.Public | BindingFlags.Static).
                Where(item => !item.IsGenericMethod && !item.IsSpecialName && item.Name == "ToString").
                Select(item => new { item, parameters = item.GetParameters() }).
                Where(a => a.parameters?.Length == 2 && a.parameters[1].ParameterType == typeof(IFormatProvider)).
                Select(a => Pair.Create(a.parameters[0].ParameterType, a.item))
        }.AsReadOnly();

        /// <summary> Метод для преобразования Object в строку </summary>
        /// <remarks><para>
        /// Перегрузка Convert.ToString, которая не указывает тип параметра, работает некорректно.
        /// Например, если параметр имеет тип string, он вернёт параметр без изменений.
        /// </para></remarks>
        private static readonly MethodInfo ConvertObjectToString = ConvertToStringMap[typeof(object)];

        /// <summary> Метод, вычисляющий начало заданного интервала для указанной даты </summary>
        private static readonly Func<DateTime, ETimeInterval, CalendarOptions, DateTime> IntervalStartDelegate =
            QueryExtensions.IntervalStart;

        /// <summary>
        /// The method is taken from a typed delegate so that the overload with exactly (DateTime,
        /// ETimeInterval, CalendarOptions) is bound when this class loads, rather than looked up by
        /// name.
        /// </summary>
        private static readonly MethodInfo IntervalStart = IntervalStartDelegate.Method;

        /// <summary> Метод, объединяющий строки </summary>
        private static readonly MethodInfo ConcatInfo = typeof(string).GetMethod("Concat", new[] { typeof(string[]) });

        /// <summary> Фабрика для получения агрегаций, используемых при расчёте производных значений </summary>
        private static readonly DerivedAggregationFactory AggregationFactory = new DerivedAggregationFactory();

        /// <summary> Функция получения выражения для вычисления аргументов агрегаций </summary>
        private readonly Func<Expression, Expression> AggregationArgument;

        /// <summary> Инициализирует новый экземпляр класса StatementExpressionVisitor </summary>
        /// <param name="project">
        /// Проект, к которому относятся метрики, измерения и константы
        /// </param>
        /// <param name="locale">
        /// Язык для локализации наименований констант и параметров
        /// </param>
        /// <param name="variables">
        /// Уже сформированные выражения, которые можно использовать в дальнейшем
        /// </param>
        /// <param name="metric">
        /// Функция получения выражения для извлечения метрик (если null, ссылки на
        /// метрики невозможны)
        /// </param>
        /// <param name="dimension">
        /// Функция получения выражения для извлечения измерений (если null, ссылки
        /// на измерения невозможны)
        /// </param>
        /// <param name="aggregationArgument">
        /// Функция получения выражения для вычисления аргументов агрегаций
        /// </param>
        /// <param name="calendarOptions">
        /// Настройки для календарной обработки дат
        /// </param>
        /// <param name="parameters">
        /// Параметры, на основе которых расчитывается KPI
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// project — <paramref name="project" /> имеет значение NULL.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// <para> Переменная <paramref name="variables" /> содержит в себе пару с неверным ключом </para>
        /// <para> - или - </para>
        /// <para> Переменная <paramref name="variables" /> содержит в себе неверное выражение </para>
        /// </exception>
        private StatementExpressionVisitor(
            Project project, string locale = null,
            IDictionary<string, Expression> variables = null,
            Func<AnotherKPIOperand, Expression> metric = null,
            Func<FieldOperand, Expression> dimension = null,
            Func<Expression, Expression> aggregationArgument = null,
            CalendarOptions calendarOptions = default(CalendarOptions),
            IReadOnlyDictionary<Guid, object> parameters = null) :
            base(project, locale, variables)
        {
            // This check runs after the base constructor, which already receives the null project.
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            this.MetricVisit = metric;
            this.DimensionVisit = dimension;
            this.AggregationArgument = aggregationArgument;
            this.CalendarOptions = calendarOptions;
            // An empty dictionary stands in for null, so parameter lookups never need a null
            // check.
            this.Parameters = parameters ?? new Dictionary<Guid, object>().AsReadOnly();
        }

        /// <summary> Возвращает настройки календаря для обработки дат </summary>
        private CalendarOptions CalendarOptions
        {
            get;
        }

        /// <summary> Возвращает параметры, на основе которых расчитывается KPI </summary>
        private IReadOnlyDictionary<Guid, object> Parameters
        {
            get;
        }

        /// <summary> Возвращает функцию-посетитель метрик </summary>
        private Func<AnotherKPIOperand, Expression> MetricVisit
        {
            get;
        }

        /// <summary> Возвращает функцию-посетитель измерений </summary>
        private Func<FieldOperand, Expression> DimensionVisit
        {
            get;
        }

        /// <summary> Создаёт копию текущего StatementExpressionVisitor с теми же обработчиками метрик и измерений </summary>
        /// <returns> <see cref="StatementExpressionVisitor"/> </returns>
        private StatementExpressionVisitor CreateCopy()
        {
            // стоит отметить, что локализация и значения переменных передаются по ссылке
            return new StatementExpressionVisitor(
                this.State.Project,
                this.State.Locale,
                this.State.KnownVariables,
                this.MetricVisit,
                this.DimensionVisit,
                this.AggregationArgument,
                this.CalendarOptions,
                this.Parameters);
        }

        /// <summary> Преобразовывает выражение </summary>
        /// <param name="project">
        /// Проект, к которому относится произодное KPI
        /// </param>
        /// <param name="locale">
        /// Название локали, на основе которой производится локализация значений
        /// </param>
        /// <param name="statement">
        /// Выражение, принадлежащее производному KPI
        /// </param>
        /// <param name="metricVisit">
        /// Функция вычисления метрик (если null, метрики будут недоступны)
        /// </param>
        /// <param name="calendarOptions">
        /// Настройки для календарной обработки дат
        /// </param>
        /// <param name="parameters">
        /// Параметры, на основе которых расчитывается KPI
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> statement — <paramref name="statement" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Переданное выражение содержит неподдерживаемый элемент
        /// </exception>
        public static Expression VisitDerivedMetric(
            Project project,
            string locale,
            BaseStatement statement,
            Func<AnotherKPIOperand, Expression> metricVisit = null,
            CalendarOptions calendarOptions = default(CalendarOptions),
            IReadOnlyDictionary<Guid, object> parameters = null)
        {
            // Only the metric handler is supplied, so field references and aggregates are
            // unavailable in this mode.
            var visitor = new StatementExpressionVisitor(project, locale, metric: metricVisit, calendarOptions: calendarOptions, parameters: parameters);

            return visitor.VisitStatement<Expression>(statement);
        }

        /// <summary> Преобразовывает выражение </summary>
        /// <param name="project">
        /// Проект, к которому относится произодное KPI
        /// </param>
        /// <param name="locale">
        /// Название локали, на основе которой производится локализация значений
        /// </param>
        /// <param name="statement">
        /// Выражение, принадлежащее производному KPI
        /// </param>
        /// <param name="fieldVisit">
        /// Функция получения выражения для извлечения полей
        /// </param>
        /// <param name="aggregateArgument">
        /// Функция получения выражения для вычисления аргументов агрегаций
        /// </param>
        /// <param name="calendarOptions">
        /// Настройки для календарной обработки дат
        /// </param>
        /// <param name="parameterValues">
        /// Параметры, на основе которых расчитывается KPI
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> statement — <paramref name="statement" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Переданное выражение содержит неподдерживаемый элемент
        /// </exception>
        public static Expression VisitStatement(
            Project project,
            string locale,
            BaseStatement statement,
            Func<FieldOperand, Expression> fieldVisit,
            Func<Expression, Expression> aggregateArgument = null,
            CalendarOptions calendarOptions = default(CalendarOptions),
            IReadOnlyDictionary<Guid, object> parameterValues = null)
        {
            var visitor = new StatementExpressionVisitor(
                project,
                locale,
                dimension: fieldVisit,
                aggregationArgument: aggregateArgument,
                calendarOptions: calendarOptions,
                parameters: parameterValues);

            return visitor.VisitStatement<Expression>(statement);
        }

        /// <summary> Преобразовывает операнд </summary>
        /// <param name="project">
        /// Проект, к которому относится произодное KPI
        /// </param>
        /// <param name="locale">
        /// Название локали, на основе которой производится локализация значений
        /// </param>
        /// <param name="operand">
        /// Операнд, принадлежащий выражению
        /// </param>
        /// <param name="fieldVisit">
        /// Функция получения выражения для извлечения полей
        /// </param>
        /// <param name="aggregateArgument">
        /// Функция получения выражения для вычисления аргументов агрегаций
        /// </param>
        /// <param name="calendarOptions">
        /// Настройки для календарной обработки дат
        /// </param>
        /// <param name="parameterValues">
        /// Параметры, на основе которых расчитывается KPI
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> operand — <paramref name="operand" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Переданный операнд содержит неподдерживаемый элемент
        /// </exception>
        public static Expression VisitOperand(
            Project project,
            string locale,
            BaseOperand operand,
            Func<FieldOperand, Expression> fieldVisit,
            Func<Expression, Expression> aggregateArgument = null,
            CalendarOptions calendarOptions = default(CalendarOptions),
            IReadOnlyDictionary<Guid, object> parameterValues = null)
        {
            var visitor = new StatementExpressionVisitor(
                project,
                locale,
                dimension: fieldVisit,
                aggregationArgument: aggregateArgument,
                calendarOptions: calendarOptions,
                parameters: parameterValues);
            
            return visitor.VisitOperand(operand);
        }

        /// <summary> Преобразовывает операнд </summary>
        /// <param name="operand">
        /// Операнд, принадлежащий выражению
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> operand — <paramref name="operand" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Переданный операнд содержит неподдерживаемый элемент
        /// </exception>
        private Expression VisitOperand(BaseOperand operand)
        {
            if (operand == null)
            {
                throw new ArgumentNullException("operand");
            }

            this.Stack.BeginBlock();
            this.Visit(operand);
            // The operand must push exactly one expression into the block. Single throws if it
            // pushed none or more than one.
            return this.Stack.EndBlock<Expression>().Single();
        }

        /// <summary> Преобразовывает <paramref name="source"/> в выражение типа <paramref name="type"/> </summary>
        /// <param name="source"> Преобразуемо выражение </param>
        /// <param name="type"> Тип, в котором требуется вернуть выражение </param>
        /// <returns> Выражение типа <paramref name="type"/> </returns>
        private static Expression Convert(Expression source, Type type)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (source.Type == type)
            {
                return source;
            }

            // если source это null, возможно создание выражения Expression.Default
            if (IsNull(source))
            {
                return Expression.Default(type);
            }

            // строки требуют специальной обработки (см. комментарий к ConvertObjectToString)
            if (type == typeof(string))
            {
                MethodInfo method;

                // A dedicated overload, for example Convert.ToString(double, IFormatProvider),
                // formats with the invariant culture. With the invariant culture, 1.5 becomes
                // "1.5" rather than a culture-specific "1,5".
                if (StatementExpressionVisitor.ConvertToStringMap.TryGetValue(source.Type, out method))
                {
                    // The lookup uses the exact source type, so a nullable type such as int? has
                    // no entry in the map and falls through to the boxing path below.
                    return Expression.Call(method, source, StatementExpressionVisitor.InvariantCultureInfo);
                }

                // Reference types can be passed straight to the object overload, because they are
                // already assignable to object.
                if (source.Type.IsClass || source.Type.IsInterface)
                {
                    return Expression.Call(
                        StatementExpressionVisitor.ConvertObjectToString,
                        source,
                        StatementExpressionVisitor.InvariantCultureInfo);
                }

                // Expression.Call does not box value-type arguments automatically. A struct with
                // no dedicated Convert.ToString overload must be converted to object explicitly
                // before the object overload will accept it.
                var unaryExpression = Expression.Convert(source, typeof(object));
                return Expression.Call(
                    StatementExpressionVisitor.ConvertObjectToString,
                    unaryExpression,
                    StatementExpressionVisitor.InvariantCultureInfo);
            }

            return Expression.Convert(source, type);
        }

        /// <summary> Получает имеющий больший приоритет из типов выражений </summary>
        private static Type GetPriorityType(Expression first, Expression second)
        {
            if (first == null)
            {
                throw new ArgumentNullException(nameof(first));
            }

            if (second == null)
            {
                throw new ArgumentNullException(nameof(second));
            }

            // если типы одинаковы, не возникает необходимости в поиске
            if (first.Type == second.Type)
            {
                return first.Type;
            }

            // получаем базовый тип, т.к. Nullable допустим к применению
            Type firstType = Nullable.GetUnderlyingType(first.Type) ?? first.Type;
            Type secondType = Nullable.GetUnderlyingType(second.Type) ?? second.Type;

            // если хотя бы один из них null, возвращаем nullable-тип, приведя обоих к нему
            if (IsNull(first) || IsNull(second))
            {
                // The other side's type decides the result, lifted to nullable. For example, null
                // + int gives int?, so the null constant becomes default(int?) and the int is
                // lifted by Convert.
                return IsNull(first) ? GetNullableType(secondType) : GetNullableType(firstType);
            }

            // получаем приоритеты каждого типа
            int firstPriority, secondPriority;

            // Priorities are looked up on the underlying types. Any type outside the table, such
            // as DateTime or Guid, makes mixed-type arithmetic and comparison fail here with
            // InvalidOperationException.
            if (!StatementExpressionVisitor.TypesPriority.TryGetValue(firstType, out firstPriority) ||
                !StatementExpressionVisitor.TypesPriority.TryGetValue(secondType, out secondPriority))
            {
                // This reports whichever side is missing from the table, checking the first
                // operand before the second.
                Type type = !StatementExpressionVisitor.TypesPriority.ContainsKey(firstType) ? first.Type : second.Type;
                throw new InvalidOperationException($"Type {type} does not supported.");
            }

            // The winner keeps its own declared type, including any Nullable wrapper. For example,
            // int? with double gives double, and int with double? gives double?. On equal
            // priority, for example int and int?, the second operand's type is returned.
            return (firstPriority > secondPriority ? first : second).Type;
        }

        /// <summary> Является ли выражение null? </summary>
        private static bool IsNull(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Only an untyped null counts here, meaning a null constant whose static type is
            // object, as produced for a NullOperand. A typed null such as Constant(null,
            // typeof(int?)) is not treated as null.
            return expression.NodeType == ExpressionType.Constant && expression.Type == typeof(object) &&
                ((ConstantExpression)expression).Value == null;
        }

        /// <summary> Возвращает nullable-представление для типа <paramref name="type"/> </summary>
        /// <param name="type"> Обрабатываемый тип </param>
        public static Type GetNullableType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (Nullable.GetUnderlyingType(type) != null)
            {
                return type;
            }

            return StatementExpressionVisitor.NullableType[type];
        }

        /// <summary> Выполняет обработку операнда, обращающегося к метрике </summary>
        /// <param name="metricOperand">
        /// Обрабатываемый операнд
        /// </param>
        public override void Visit(AnotherKPIOperand metricOperand)
        {
            // MetricVisit is set only through VisitDerivedMetric; the other entry points leave it
            // null.
            if (this.MetricVisit == null)
            {
                throw new ArgumentException("Metric visitor isn't defined for this expression");
            }

            var expression = this.MetricVisit.Invoke(metricOperand);
            this.Stack.Add(expression);
        }

        /// <summary> Выполняет обработку операнда-константы </summary>
        /// <param name="constant">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="ArgumentNullException"> <paramref name="constant"/> = null </exception>
        public override void Visit(IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands.Constant constant)
        {
            if (constant == null)
            {
                throw new ArgumentNullException(nameof(constant));
            }

            var type = constant.ValueType.GetRuntimeType(false);
            object value = GetConstantValue(constant);
            // A null value is emitted as a null constant of the nullable form of the declared
            // type. That keeps it typed, so IsNull does not treat it as an untyped null.
            var expression = value != null ? Expression.Constant(value) : Expression.Constant(null, GetNullableType(type));
            this.Stack.Add(expression);
        }

        /// <summary> Преобразовывает <paramref name="constant"/> в значение CLR </summary>
        /// <param name="constant">
        /// Преобразуемая константа
        /// </param>
        /// <returns> Значение типа в рантайме, которое соответствует типу константы </returns>
        /// <exception cref="ArgumentNullException"> <paramref name="constant"/> = null </exception>
        /// <exception cref="ArgumentOutOfRangeException"> Тип константы не поддерживается </exception>
        private static object GetConstantValue(IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands.Constant constant, bool nullable = false)
        {
            if (constant == null)
            {
                throw new ArgumentNullException(nameof(constant));
            }

            // A missing value becomes that type's zero value, such as "" for text, 0, false or an
            // empty byte array. This happens because nullable defaults to false and no caller here
            // passes true.
            if (constant.DirectValue == null)
            {
                switch (constant.ValueType)
                {
                    case ETypeKind.String:
                    case ETypeKind.Text:
                        return !nullable ? string.Empty : (string)null;
                    case ETypeKind.Int:
                        return !nullable ? (int?)0 : null;
                    case ETypeKind.Float:
                        return !nullable ? (double?)0 : null;
                    case ETypeKind.Bool:
                        return !nullable ? (bool?)false : null;
                    case ETypeKind.DateTime:
                        return !nullable ? (DateTime?)default(DateTime) : null;
                    case ETypeKind.Guid:
                        return !nullable ? (Guid?)default(Guid) : null;
                    case ETypeKind.Binary:
                        // The empty array comes from a shared helper.
                        return !nullable ? Sequence.EmptyArray<byte>() : null;

                    default:
                        string message = $"Can't get value of constant {constant}(type is {constant.ValueType})";
                        throw new ArgumentOutOfRangeException(nameof(constant), constant.ValueType, message);
                }
            }

            return constant.GetValue();
        }

        /// <summary> Выполняет обработку математического выражения </summary>
        /// <param name="mathExpression">
        /// Обрабатываемое выражение
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> mathExpression — <paramref name="mathExpression" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Математическое выражение содержит неподдерживаемый элемент
        /// </exception>
        public override void Visit(MathExpression mathExpression)
        {
            if (mathExpression == null)
            {
                throw new ArgumentNullException(nameof(mathExpression));
            }

            // The calculator creates a fresh visitor copy for each operand, so operand blocks
            // cannot interleave with this visitor's open block.
            var calculator = new StatementCalculator(mathExpression, this.CreateCopy);
            var expression = calculator.BuildExpression();
            this.Stack.Add(expression);
        }

        /// <summary> Выполняет обработку условного операнда </summary>
        /// <param name="conditionalOperand">
        /// Обрабатываемый условный операнд
        /// </param>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Условный операнд содержит неподдерживаемый элемент
        /// </exception>
        public override void Visit(ConditionalOperand conditionalOperand)
        {
            this.Stack.BeginBlock();
            base.Visit(conditionalOperand);
            var items = this.Stack.EndBlock<Expression>();

            // формируем необходимый результирующий тип
            // для проверки, осуществляем приведение типов
            Expression[] inputs = conditionalOperand.UseDefault ? items.TakeWhile((item, index) => index < items.Length - 1).ToArray() : items;
            Type resultType = inputs[1].Type;
            // Elements are laid out as condition, value, condition, value, with an optional
            // default as the last item. The result type is taken from the first branch value,
            // inputs[1], and every other branch and the default are converted to it. Without a
            // default, the fallback is default(resultType): null for reference and nullable types,
            // zero for plain value types.
            Expression finalExpression = conditionalOperand.UseDefault ? StatementExpressionVisitor.Convert(items[items.Length - 1], resultType) : Expression.Default(resultType);

            // конечным условием будет являться ConditionalExpression
            for (int i = inputs.Length - 2; i >= 0; i -= 2)
            {
                var result = StatementExpressionVisitor.Convert(inputs[i + 1], resultType);
                finalExpression = Expression.Condition(inputs[i], result, finalExpression);
            }

            this.Stack.Add(finalExpression);
        }

        /// <summary> Выполняет обработку операнда-ссылки на константу </summary>
        /// <param name="constant">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="ArgumentNullException"> <paramref name="constant"/>  = null </exception>
        public override void Visit(StoredConstant constant)
        {
            if (constant == null)
            {
                throw new ArgumentNullException(nameof(constant));
            }

            var constantDocument = this.State.GetDocument<ConstantDocument>(constant.ConstantId, constant.Name, constant);
            string value = this.State.Localize(constantDocument);
            var type = constantDocument.Type.GetRuntimeType(false);
            // Stored constants are kept as localized strings, and the target type comes from the
            // constant document. A non-string target is parsed from the string with the invariant culture,
            // as the in-memory object expressions parse stored constants.
            var expression = type == typeof(string)
                ? Convert(Expression.Constant(value), type)
                : Convert(Expression.Constant(ValueConverter.ConvertValue(value, constantDocument.Type)), type);
            this.Stack.Add(expression);
        }

        /// <summary> Выполняет обработку операнда-SQL-функции </summary>
        /// <param name="sqlFunction">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> sqlFunction — <paramref name="sqlFunction" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// Переданная функция непподдерживается
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Операнд содержит неподдерживаемый элемент
        /// </exception>
        public override void Visit(SQLFunctionOperand sqlFunction)
        {
            if (sqlFunction == null)
            {
                throw new ArgumentNullException(nameof(sqlFunction));
            }

            this.Stack.BeginBlock();
            base.Visit(sqlFunction);
            var arguments = this.Stack.EndBlock<Expression>();

            var sqlFunctionExpression = this.CreateFunction(sqlFunction.Name, arguments);
            this.Stack.Add(sqlFunctionExpression);
        }

        /// <summary> Выполняет обработку операнда-вычисляемой-функции </summary>
        /// <param name="functionOperand">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para> functionOperand — <paramref name="functionOperand" /> имеет значение NULL. </para>
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// Переданная функция непподдерживается
        /// </exception>
        /// <exception cref="T:IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Операнд содержит неподдерживаемый элемент
        /// </exception>
        public override void Visit(ExpressionFunctionOperand functionOperand)
        {
            if (functionOperand == null)
            {
                throw new ArgumentNullException(nameof(functionOperand));
            }

            this.Stack.BeginBlock();
            base.Visit(functionOperand);
            var arguments = this.Stack.EndBlock<Expression>();

            var result = this.CreateFunction(functionOperand.Name, arguments);
            this.Stack.Add(result);
        }

        /// <summary> Выполняет обработку операнда-ссылки на поле </summary>
        /// <param name="eventFieldOperand">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="T:System.ArgumentException">
        /// Свойство DimensionVisit не задано
        /// </exception>
        public override void Visit(FieldOperand eventFieldOperand)
        {
            // DimensionVisit is set only through VisitStatement and VisitOperand.
            if (this.DimensionVisit == null)
            {
                throw new ArgumentException("Dimension visitor isn't defined for this expression");
            }

            var expression = this.DimensionVisit.Invoke(eventFieldOperand);
            this.Stack.Add(expression);
        }

        /// <summary> Выполняет обработку операнда-ссылки на параметр </summary>
        /// <param name="customQueryParameter">
        /// Обрабатываемый операнд
        /// </param>
        /// <exception cref="ArgumentNullException"> <paramref name="customQueryParameter"/> не может быть пустым </exception>
        /// <exception cref="IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors.UnsupportedNodeException">
        /// Типа параметра <paramref name="customQueryParameter"/> не определен.
        /// </exception>
        public override void Visit(CustomQueryParameterOperand customQueryParameter)
        {
            if (customQueryParameter == null)
            {
                throw new ArgumentNullException(nameof(customQueryParameter));
            }

            var parameter = customQueryParameter.Parameter;

            switch (parameter.QueryParameterType)
            {
                case ECustomQueryParameter.Parameter:
                    {
                        object value;

                        // A value supplied by the caller takes precedence. Otherwise the parameter
                        // document's default value is used.
                        if (!this.Parameters.TryGetValue(parameter.Parameter.Id, out value))
                        {
                            value = this.State.GetDocument<IxbeDor.Insight.DataDefs.CalculationParameters.Parameter>(parameter.Parameter.Id, parameter.Parameter.Name, customQueryParameter).DefaultValue;
                        }

                        // The constant's static type is the runtime type of the value, so a null
                        // value gives an untyped object null that IsNull treats as null.
                        Expression expression = Expression.Constant(value);

                        this.Stack.Add(expression);

                        break;
                    }
                default:
                    throw CommonStatementVisitor<Expression>.NotSupported(customQueryParameter);
            }
        }

        /// <summary> Выполняет обработку операнда, возвращающего null </summary>
        /// <param name="operand">Обрабатываемый операнд</param>
        /// <exception cref="ArgumentNullException"> <paramref name="operand"/> не может быть пустым </exception>
        public override void Visit(NullOperand operand)
        {
            if (operand == null)
            {
                throw new ArgumentNullException(nameof(operand));
            }

            var expression = Expression.Constant(null);
            this.Stack.Add(expression);
        }

        /// <summary> Выполняет обработку <paramref name="op"/> </summary>
        /// <param name="op">Обрабатываемый графический оператор</param>
        public override void Visit(Operator op)
        {
            // Operators are consumed by StatementCalculator inside MathExpression. Reaching one
            // through the generic visit means it appeared outside a math expression.
            throw CommonStatementVisitor<Expression>.NotSupported(op);
        }

        public override void Visit(SpecialAggregationFunctionOperand functionOperand)
        {
            this.Stack.BeginBlock();
            base.Visit(functionOperand);
            var arguments = this.Stack.EndBlock<Expression>();

            var functionExpression = this.CreateFunction(functionOperand.Name, arguments);

            this.Stack.Add(functionExpression);
        }

        /// <summary> Создаёт выражение для sql-функции или вычисляемой функции </summary>
        /// <param name="functionName"> Имя функции </param>
        /// <param name="arguments"> Список аргументов, переданных функции </param>
        /// <returns> Выражение </returns>
        /// <remarks><para>
        /// Функция может быть как математической (POWER, SQRT), так и агрегирующей (SUM, MIN, MAX) или общей (TO_CHAR)
        /// </para></remarks>
        /// <exception cref="ArgumentNullException">
        /// <para> functionName = null </para>
        /// <para> - или - </para>
        /// <para> arguments = null </para>
        /// </exception>
        /// <exception cref="ArgumentException"> Функция <paramref name="functionName"/> не явлается поддерживаемо функцией </exception>
        /// <exception cref="ArgumentOutOfRangeException"> Ожидаемое количество аргументов не соответствует фактическому </exception>
        private Expression CreateFunction(string functionName, Expression[] arguments)
        {
            if (functionName == null)
            {
                throw new ArgumentNullException(nameof(functionName));
            }

            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // метод проверки, что количество переданных аргументов соответствует ожидаемому количеству
            Action<int> checkArgumentsCount = (count) =>
            {
                // The expected count is exact; for example, POWER with 3 arguments is rejected.
                if (count != arguments.Length)
                {
                    string message = $"Expected count of arguments for function {functionName} is {count}";
                    throw new ArgumentOutOfRangeException(nameof(arguments), message);
                }
            };

            Func<Expression, ETimeInterval, string, Expression> intervalStartCalculate = (date, interval, financialName) =>
           {
               // Every interval-start function takes exactly one date argument. This check runs
               // inside the lambda, so arguments[0] at the call site is read before the count is
               // checked, and an empty list surfaces as IndexOutOfRangeException instead.
               checkArgumentsCount.Invoke(1);
               // The calendar settings apply only when the called name is the financial variant.
               // Calls with a null financial name, such as MONTH_START or DAY_START, never use
               // them and get default(CalendarOptions).
               var calendar = functionName == financialName;
               return IntervalStartFunc(date, interval, calendar);
           };

            switch (functionName)
            {
                case "ABS":
                    {
                        checkArgumentsCount.Invoke(1);
                        // Math.Abs is looked up for the argument's exact type. A type without an
                        // Abs overload, such as int?, makes GetMethod return null and
                        // Expression.Call throw.
                        return Expression.Call(MathType.GetMethod("Abs", new[] { arguments[0].Type }), arguments[0]);
                    }

                case "CEIL":
                    {
                        checkArgumentsCount.Invoke(1);
                        Expression argOne = Convert(arguments[0], typeof(double));
                        return Expression.Call(MathType.GetMethod("Ceiling", new[] { typeof(double) }), argOne);
                    }

                case "FLOOR":
                    {
                        checkArgumentsCount.Invoke(1);
                        Expression argOne = Convert(arguments[0], typeof(double));
                        return Expression.Call(MathType.GetMethod("Floor", new[] { typeof(double) }), argOne);
                    }

                case "MOD":
                    {
                        checkArgumentsCount.Invoke(2);
                        Expression argOne = arguments[0];
                        // The divisor is converted to the dividend's type, so MOD(7, 2.5) with an
                        // int first argument truncates 2.5 to 2 and yields 1.
                        Expression argTwo = Convert(arguments[1], argOne.Type);

                        return Expression.Modulo(argOne, argTwo);
                    }

                case "SQRT":
                    {
                        checkArgumentsCount.Invoke(1);
                        Expression argOne = Convert(arguments[0], typeof(double));
                        return Expression.Call(MathType.GetMethod("Sqrt"), argOne);
                    }

                case "POWER":
                    {
                        checkArgumentsCount.Invoke(2);
                        Expression argOne = Convert(arguments[0], typeof(double));
                        Expression argTwo = Convert(arguments[1], typeof(double));
                        return Expression.Call(MathType.GetMethod("Pow"), argOne, argTwo);
                    }

                case "ROUND":
                    {
                        checkArgumentsCount.Invoke(2);
                        var numericType = typeof(decimal);
                        // Rounding runs on decimal, so that the number of digits is applied to an
                        // exact decimal value. The result is then returned as double; for example,
                        // ROUND(2.345, 2) gives 2.35 as a double.
                        Expression argOne = Convert(arguments[0], numericType);
                        Expression argTwo = Convert(arguments[1], typeof(int));
                        Expression methodCall = Expression.Call(MathType.GetMethod("Round", new[] { numericType, typeof(int) }), argOne, argTwo);

                        // The int digits argument must stay in the 0–15 range accepted by
                        // Math.Round(decimal, int), or the call throws at evaluation time.
                        return Convert(methodCall, typeof(double));
                    }

                case "TO_CHAR":
                    {
                        checkArgumentsCount.Invoke(1);
                        return Convert(arguments[0], typeof(string));
                    }

                case "TO_INT":
                    {
                        checkArgumentsCount.Invoke(1);
                        // TO_INT and TO_FLOAT call Expression.Convert directly, not the
                        // string-aware Convert helper. The source type must have a CLR conversion
                        // to the nullable target.
                        return Expression.Convert(arguments[0], typeof(int?));
                    }

                case "TO_FLOAT":
                    {
                        checkArgumentsCount.Invoke(1);
                        return Expression.Convert(arguments[0], typeof(double?));
                    }

                case "COALESCE":
                    {
                        // The result type is the nullable form of the last argument's type. Every
                        // earlier argument is converted to it, and the last one is left as is.
                        var resultType = GetNullableType(arguments.Last().Type);

                        Func<int, Expression> coalesce = null;

                        // Recursion chains right to left: for three arguments the result is
                        // Coalesce(a0, Coalesce(a1, a2)). With no arguments, Last() throws
                        // InvalidOperationException before this point.
                        coalesce = (int current) =>
                            {
                                if (arguments.Length - current != 1)
                                {
                                    // Expression.Coalesce requires the left side to be nullable or
                                    // a reference type, which is why each left argument is
                                    // converted to the nullable result type.
                                    return Expression.Coalesce(Convert(arguments[current], resultType), coalesce(current + 1));
                                }
                                else
                                {
                                    // A single argument is returned unchanged, without the
                                    // nullable conversion.
                                    return arguments[current];
                                }
                            };

                        return coalesce(0);
                    }

                case "CONCAT":
                    {
                        // Every part is formatted with the invariant culture through Convert
                        // before joining. A null string part contributes nothing to String.Concat.
                        var newArguments = arguments.Select(item => Convert(item, typeof(string))).ToArray();

                        return Expression.Call(ConcatInfo, Expression.NewArrayInit(typeof(string), newArguments));
                    }

                case "CURRENT_DATETIME":
                    {
                        checkArgumentsCount(0);
                        // DateTime.Now is read each time the compiled expression runs, not when it
                        // is built, and it gives local time.
                        return Expression.Property(null, typeof(DateTime), "Now");
                    }

                case "YEAR_START":
                case "FINANCIAL_YEAR_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Year1, "FINANCIAL_YEAR_START");
                    }

                case "QUARTER_START":
                case "FINANCIAL_QUARTER_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Quarter1, "FINANCIAL_QUARTER_START");
                    }

                case "MONTH_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Month1, null);
                    }

                case "WEEK_START_MONDAY":
                case "WEEK_START_TUESDAY":
                case "WEEK_START_WEDNESDAY":
                case "WEEK_START_THURSDAY":
                case "WEEK_START_FRIDAY":
                case "WEEK_START_SATURDAY":
                case "WEEK_START_SUNDAY":
                    {
                        checkArgumentsCount(1);
                        var dayOfWeek = GetDayOfWeek(functionName);
                        return WeekStartFunc(arguments[0], dayOfWeek);
                    }

                case "DAY_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Day1, null);
                    }

                case "HOUR_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Hour1, null);
                    }

                case "MINUTE_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Minute1, null);
                    }

                case "SECOND_START":
                    {
                        return intervalStartCalculate(arguments[0], ETimeInterval.Second1, null);
                    }

                case "NVL":
                    {
                        checkArgumentsCount(2);
                        Expression firstArgument = arguments[0];
                        Expression secondArgument = arguments[1];
                        // Unlike COALESCE, no conversion happens here. Both arguments must already
                        // have compatible types, with the first nullable or a reference type, or
                        // Expression.Coalesce throws.
                        return Expression.Coalesce(firstArgument, secondArgument);
                    }

                case "SUM":
                case "COUNT":
                case "AVG":
                case "MIN":
                case "MAX":
                case "STDEV":
                // Median and Percentile are matched case-sensitively in mixed case. Upper-case
                // forms fall to the unsupported default.
                case "Median":
                case "Percentile":
                    {
                        // The first argument is passed through the caller-supplied
                        // AggregationArgument to obtain the value sequence. The visitor must have
                        // been created with aggregationArgument set for any aggregate to work.
                        // Extra arguments are only used for type detection.
                        var argument = this.AggregationArgument(arguments[0]);
                        var aggregation = GetAggregation(functionName, arguments);
                        // Aggregate is found by reflection on its name, so it must stay public and
                        // static with this name and signature. GetMethod without binding flags
                        // finds public members only.
                        var xDelegate = this.GetType().GetMethod("Aggregate");

                        var expression = Expression.Call(
                            null,
                            xDelegate,
                            Expression.Constant(aggregation.Item1),
                            argument);
                        // Aggregate returns object, so the result is unboxed to the CLR type of
                        // the metadata type chosen in GetAggregation.
                        return Expression.Convert(expression, aggregation.Item2.GetRuntimeType());
                    }

                default:
                    {
                        var message = $"SqlFunction {functionName} isn't supported for the node";
                        throw new ArgumentException(message, functionName);
                    }
            }
        }

        /// <summary> Вычисляет агрегацию для агрегирующих функций </summary>
        /// <param name="sqlFunction">
        /// Агрегирующая функция SQL
        /// </param>
        /// <param name="arguments">
        /// Аргументы агрегирующей функции
        /// </param>
        /// <exception cref="T:System.InvalidOperationException">
        /// Переданные аргументы имеют неправильное значение
        /// </exception>
        private static Tuple<IAggregation<object>, MetadataType> GetAggregation(string sqlFunction, IReadOnlyList<Expression> arguments)
        {
            // An empty name is rejected with ArgumentNullException as well.
            if (string.IsNullOrEmpty(sqlFunction))
            {
                throw new ArgumentNullException(nameof(sqlFunction));
            }

            DimensionMetadata dimension = null;
            MetadataType resultType;

            if (arguments != null && arguments.Count > 0)
            {
                // The aggregated value type comes from the last argument. For Percentile, which
                // takes exactly one argument, that is the same argument whose value is read below.
                var argumentType = TypeToMetadataType(arguments.Last().Type);
                dimension = new DimensionMetadata("DerivedAggregation", "DerivedAggregation", null, argumentType,
                                                    DimensionPurpose.Value,
                                                    null, null, null);
            }

            // SUM, MAX and MIN keep the argument's own metadata type. COUNT, AVG, STDEV and Median
            // override it with a fixed nullable int or float.
            resultType = dimension?.Type;
            double argument = 0;

            AggregationKind derivedAggregationType;
            switch (sqlFunction)
            {
                case "SUM":
                    derivedAggregationType = AggregationKind.Sum;
                    break;

                case "COUNT":
                    derivedAggregationType = AggregationKind.Count;
                    resultType = MetadataType.NullableInt;
                    break;

                case "AVG":
                    derivedAggregationType = AggregationKind.Average;
                    resultType = MetadataType.NullableFloat;
                    break;

                case "MAX":
                    derivedAggregationType = AggregationKind.Max;
                    break;

                case "MIN":
                    derivedAggregationType = AggregationKind.Min;
                    break;

                case "STDEV":
                    derivedAggregationType = AggregationKind.StdDev;
                    resultType = MetadataType.NullableFloat;
                    break;

                case "Median":
                    derivedAggregationType = AggregationKind.Median;
                    resultType = MetadataType.NullableFloat;
                    break;

                case "Percentile":
                    // This also catches null arguments, because a null count compares unequal to
                    // 1.
                    if (arguments?.Count != 1)
                    {
                        // в процентиль может быть передано только одно значение
                        throw new ArgumentOutOfRangeException(nameof(arguments), "Expected count of arguments for percentile function is 1");
                    }

                    derivedAggregationType = AggregationKind.Percentile;
                    // The unboxing cast requires the argument to be a ConstantExpression whose
                    // value is a boxed double. An int constant or a computed expression throws
                    // InvalidCastException here.
                    argument = (double)((ConstantExpression)arguments[0]).Value;

                    break;

                default:
                    throw new ArgumentException($"Aggregation {sqlFunction} is not supported for derived aggregation expressions");
            }

            // The numeric argument is used only by Percentile and stays 0 for every other kind.
            // The dimension is null when no arguments were passed.
            AggregationKey key = new AggregationKey(derivedAggregationType, dimension, null, null, argument);
            IAggregation<object> aggregation = AggregationFactory.GetAggregation(key);

            return Tuple.Create(aggregation, resultType);
        }

        public static object Aggregate(IAggregation<object> aggegation, IEnumerable<object> values)
        {
            if (aggegation == null)
            {
                throw new ArgumentNullException(nameof(aggegation));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // A fresh aggregator is taken on each call, so repeated evaluations do not accumulate
            // state.
            var aggregator = aggegation.GetAggregator();

            foreach (var value in values)
            {
                aggregator.Add(value);
            }

            // Every value, including nulls, goes to the aggregator. How nulls and an empty
            // sequence are handled is left to the aggregator returned by the factory.
            return aggregator.GetResult().Value;
        }

        /// <summary>
        /// Преобразует тип dotnet в тип метаданных
        /// </summary>
        private static MetadataType TypeToMetadataType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // For a generic type, the first type argument is inspected, so int? maps like int.
            // Every result is the nullable metadata kind.
            switch (Type.GetTypeCode(type.IsGenericType ? type.GenericTypeArguments[0] : type))
            {
                case TypeCode.Boolean:
                    return MetadataType.NullableBool;

                case TypeCode.Char:
                case TypeCode.String:
                    return MetadataType.NullableString;

                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return MetadataType.NullableInt;

                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return MetadataType.NullableFloat;

                case TypeCode.DateTime:
                    return MetadataType.NullableDateTime;

                case TypeCode.Object:
                    // Guid and byte[] have TypeCode.Object and are told apart here by exact type.
                    // Any other object type falls through to the exception.
                    if (typeof(Guid) == (Nullable.GetUnderlyingType(type) ?? type))
                    {
                        return MetadataType.NullableGuid;
                    }
                    else if (typeof(byte[]) == type)
                    {
                        return MetadataType.NullableBinary;
                    }

                    break;
            }

            // Char, the unsigned integers and decimal are folded into the nearest metadata kind.
            // Any other type throws.
            throw new ArgumentException($"Unsupported value type: \"{type}\" ", nameof(type));
        }

        /// <summary> Возвращает день недели по имени метода </summary>
        private static DayOfWeek GetDayOfWeek(string weekStartFunctionName)
        {
            switch (weekStartFunctionName)
            {
                case "WEEK_START_MONDAY":
                    return DayOfWeek.Monday;

                case "WEEK_START_TUESDAY":
                    return DayOfWeek.Tuesday;

                case "WEEK_START_WEDNESDAY":
                    return DayOfWeek.Wednesday;

                case "WEEK_START_THURSDAY":
                    return DayOfWeek.Thursday;

                case "WEEK_START_FRIDAY":
                    return DayOfWeek.Friday;

                case "WEEK_START_SATURDAY":
                    return DayOfWeek.Saturday;

                case "WEEK_START_SUNDAY":
                    return DayOfWeek.Sunday;

                default:
                    // Reachable only if the name list in CreateFunction and this switch diverge.
                    throw new ArgumentException($"function {weekStartFunctionName} isn't weekStart function");
            }
        }

        /// <summary> Возвращает начало недели для заданной даты </summary>
        /// <param name="date"> Вычисляемая дата </param>
        /// <param name="dayOfWeek"> День, с которого начинается неделя </param>
        /// <returns> Expression для получения начала недели </returns>
        private Expression WeekStartFunc(Expression date, DayOfWeek dayOfWeek)
        {
            if (date == null)
            {
                throw new ArgumentNullException(nameof(date));
            }

            // Week starts ignore the visitor's CalendarOptions. They combine
            // CalendarOptions.YearStart with the weekday named by the function.
            CalendarOptions calendarSettings = new CalendarOptions(CalendarOptions.YearStart, dayOfWeek);
            ConstantExpression measurementConstant = Expression.Constant(ETimeInterval.Week1);
            ConstantExpression calendarOptionsConstant = Expression.Constant(calendarSettings);
            return Expression.Call(IntervalStart, date, measurementConstant, calendarOptionsConstant);
        }

        /// <summary> Вычисляет начало интервала даты </summary>
        /// <param name="date"> Дата </param>
        /// <param name="interval"> Интервал начала </param>
        /// <param name="useCalendar">
        /// Использовать ли настройки календаря для определения начала интервала
        /// </param>
        /// <returns> Expression для получения начала интервала </returns>
        private Expression IntervalStartFunc(Expression date, ETimeInterval interval, bool useCalendar = false)
        {
            if (date == null)
            {
                throw new ArgumentNullException(nameof(date));
            }

            // в случае, если настройки календаря использовать нельзя
            // передаём значение по умолчанию
            Expression calendarOptions = useCalendar ? Expression.Constant(CalendarOptions) : Expression.Default(typeof(CalendarOptions));

            var intervalConstant = Expression.Constant(interval);

            return Expression.Call(IntervalStart, date, intervalConstant, calendarOptions);
        }

        /// <summary> Вычислитель математических выражений </summary>
        private sealed class StatementCalculator
        {
            /// <summary> Инициализирует новый экземпляр класса StatementCalculator </summary>
            /// <param name="statement"> <inheritdoc cref="Context"/> </param>
            /// <param name="createVisitor"> <inheritdoc cref="CreateVisitor"/> </param>
            /// <exception cref="ArgumentNullException"> <paramref name="statement"/> = null </exception>
            /// <exception cref="ArgumentNullException"> <paramref name="createVisitor"/> = null </exception>
            public StatementCalculator(MathExpression statement, Func<StatementExpressionVisitor> createVisitor)
            {
                if (statement == null)
                {
                    throw new ArgumentNullException(nameof(statement));
                }

                if (createVisitor == null)
                {
                    throw new ArgumentNullException(nameof(createVisitor));
                }

                this.CreateVisitor = createVisitor;
                this.Context = new ExpressionContext(statement);
            }

            /// <summary> Возвращает контекст для обработки выражения </summary>
            private ExpressionContext Context
            {
                get;
            }

            /// <summary> Возвращает обработчик выражений </summary>
            private Func<StatementExpressionVisitor> CreateVisitor
            {
                get;
            }

            /// <summary> Вычисляет математическое выражение </summary>
            /// <returns> Вычисленное выражение </returns>
            public Expression BuildExpression()
            {
                // Reset puts the index before the first element, and Next moves onto it. Every
                // parser level reads Current, never the index.
                Context.Reset();
                Context.Next();
                Expression expression;
                this.Or(out expression);
                return expression;
            }

            #region Parsers
            private void Or(out Expression left)
            {
                this.And(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (Context.CurrenOperator == EOperatorType.Or)
                {
                    // A trailing operator with no right-hand element is rejected here instead of
                    // reading past the end.
                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Or(out right);
                    // Or is right-recursive, so a OR b OR c parses as a OR (b OR c). Expression.Or
                    // and Expression.And are the non-short-circuit forms, so both sides are always
                    // evaluated.
                    left = Expression.Or(left, right);
                }
            }

            private void And(out Expression left)
            {
                this.Equality(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (Context.CurrenOperator == EOperatorType.And)
                {
                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Equality(out right);
                    left = Expression.And(left, right);
                }
            }

            private void Equality(out Expression left)
            {
                this.Relational(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (Context.CurrenOperator == EOperatorType.Equal || Context.CurrenOperator == EOperatorType.NotEqual)
                {
                    EOperatorType? oper = Context.CurrenOperator;

                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Relational(out right);

                    // When either side is a value type, both sides are converted to the
                    // higher-priority type, as at the relational and arithmetic levels.
                    if (left.Type.IsValueType || right.Type.IsValueType)
                    {
                        Type type = StatementExpressionVisitor.GetPriorityType(left, right);
                        // A nullable side keeps the common type nullable, so an empty value compares unequal
                        // instead of throwing.
                        if (Nullable.GetUnderlyingType(left.Type) != null || Nullable.GetUnderlyingType(right.Type) != null)
                        {
                            type = StatementExpressionVisitor.GetNullableType(type);
                        }

                        left = StatementExpressionVisitor.Convert(left, type);
                        right = StatementExpressionVisitor.Convert(right, type);
                    }

                    switch (oper)
                    {
                        case EOperatorType.Equal:
                            left = Expression.Equal(left, right);
                            break;

                        case EOperatorType.NotEqual:
                            left = Expression.NotEqual(left, right);
                            break;
                    }
                }
            }

            private void Relational(out Expression left)
            {
                this.Additive(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (
                    Context.CurrenOperator == EOperatorType.GreaterThan ||
                    Context.CurrenOperator == EOperatorType.GreaterOrEqual ||
                    Context.CurrenOperator == EOperatorType.LessThan ||
                    Context.CurrenOperator == EOperatorType.LessOrEqual)
                {
                    EOperatorType? oper = Context.CurrenOperator;

                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Additive(out right);
                    // Both sides are converted to the higher-priority type first. For example, int
                    // 3 < double 4.5 compares as 3.0 < 4.5.
                    Type type = StatementExpressionVisitor.GetPriorityType(left, right);

                    left = StatementExpressionVisitor.Convert(left, type);
                    right = StatementExpressionVisitor.Convert(right, type);

                    switch (oper)
                    {
                        case EOperatorType.GreaterThan:
                            left = Expression.GreaterThan(left, right);
                            break;

                        case EOperatorType.GreaterOrEqual:
                            left = Expression.GreaterThanOrEqual(left, right);
                            break;

                        case EOperatorType.LessThan:
                            left = Expression.LessThan(left, right);
                            break;

                        case EOperatorType.LessOrEqual:
                            left = Expression.LessThanOrEqual(left, right);
                            break;

                        default:
                            throw new NotSupportedException($"Relational operator {oper} isn't supported");
                    }
                }
            }

            private void Additive(out Expression left)
            {
                this.Multiplicative(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (Context.CurrenOperator == EOperatorType.Addition || Context.CurrenOperator == EOperatorType.Subtraction)
                {
                    var oper = Context.CurrenOperator;

                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Multiplicative(out right);
                    Type type = StatementExpressionVisitor.GetPriorityType(left, right);

                    left = StatementExpressionVisitor.Convert(left, type);
                    right = StatementExpressionVisitor.Convert(right, type);

                    switch (oper)
                    {
                        case EOperatorType.Addition:
                            Expression additiveExpression;

                            // Plus becomes string concatenation when either side has priority
                            // string. For example, "a" + 1 gives "a1".
                            if (type != typeof(string))
                            {
                                additiveExpression = Expression.Add(left, right);
                            }
                            else
                            {
                                additiveExpression = Expression.Call(StatementExpressionVisitor.ConcatInfo, Expression.NewArrayInit(typeof(string), left, right));
                            }

                            left = additiveExpression;
                            break;

                        case EOperatorType.Subtraction:
                            left = Expression.Subtract(left, right);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("oper", $"Additive operator {oper} isn't supported");
                    }
                }
            }

            private void Multiplicative(out Expression left)
            {
                this.Unary(out left);

                // полагаемся на то, что при первом входе, left содержит свой первый операнд
                while (Context.CurrenOperator == EOperatorType.Multiplication || Context.CurrenOperator == EOperatorType.Division)
                {
                    var oper = Context.CurrenOperator;

                    if (!Context.Next())
                    {
                        throw new ArgumentException("Incorrect statement");
                    }

                    Expression right;
                    this.Unary(out right);
                    Type type = StatementExpressionVisitor.GetPriorityType(left, right);

                    left = StatementExpressionVisitor.Convert(left, type);
                    right = StatementExpressionVisitor.Convert(right, type);

                    switch (oper)
                    {
                        case EOperatorType.Multiplication:
                            left = Expression.Multiply(left, right);
                            break;

                        case EOperatorType.Division:
                            // Division follows the unified type, so two ints divide as integers: 7
                            // / 2 gives 3, and a zero int divisor throws at evaluation time.
                            left = Expression.Divide(left, right);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("oper", $"Multiplicative operator {oper} isn't supported");
                    }
                }
            }

            private void Unary(out Expression result)
            {
                EOperatorType? oper = null;

                if (Context.CurrenOperator == EOperatorType.Addition || Context.CurrenOperator == EOperatorType.Subtraction)
                {
                    oper = Context.CurrenOperator;
                    // Only a leading plus or minus is consumed. The operand it applies to is
                    // parsed through Brackets, so -(a + b) negates the whole group.
                    Context.Next();
                }

                this.Brackets(out result);

                switch (oper)
                {
                    case null:
                        break;

                    case EOperatorType.Addition:
                        result = Expression.MakeUnary(ExpressionType.UnaryPlus, result, result.Type);
                        break;

                    case EOperatorType.Subtraction:
                        result = Expression.MakeUnary(ExpressionType.Negate, result, result.Type);
                        break;

                    case EOperatorType.Not:
                        result = Expression.MakeUnary(ExpressionType.Not, result, result.Type);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("oper", $"Unary operator {oper} isn't supported");
                }
            }

            private void Brackets(out Expression result)
            {
                // A bracket restarts at the lowest-precedence level. The matching closing bracket
                // must follow, or the statement is rejected.
                if (Context.CurrenOperator == EOperatorType.LeftBracket)
                {
                    Context.Next();
                    this.Or(out result);
                    if (Context.CurrenOperator != EOperatorType.RightBracket)
                    {
                        throw new ArgumentException("Invalid brackets");
                    }

                    Context.Next();
                    return;
                }

                this.Primary(out result);
            }

            private void Primary(out Expression result)
            {
                var visitor = CreateVisitor();
                // Each operand gets a fresh copy of the visitor, so its BeginBlock/EndBlock stack
                // is separate from the outer one. The copy shares Locale and KnownVariables by
                // reference. The cast fails if a non-operand element sits where an operand is
                // expected, for example two operators in a row.
                result = visitor.VisitOperand((BaseOperand)Context.Current);
                Context.Next();
            }
            #endregion Parsers

            /// <summary> Контекст обработки выражения </summary>
            private sealed class ExpressionContext
            {
                /// <summary> Индекс текущего элемента </summary>
                private int Index = -1;

                /// <summary> Инициализирует новый экземпляр класса ExpressionContext </summary>
                /// <param name="statement"> <inheritdoc cref="Elements"/> </param>
                /// <exception cref="ArgumentNullException"> <paramref name="statement"/> = null </exception>
                public ExpressionContext(MathExpression statement)
                {
                    if (statement == null)
                    {
                        throw new ArgumentNullException(nameof(statement));
                    }

                    this.Elements = statement.ExpressionElements.ToArray();
                }

                /// <summary> Возвращает массив элементов для обработки </summary>
                private BaseExpressionElement[] Elements
                {
                    get;
                }

                /// <summary> Возвращает текущий элемент </summary>
                public BaseExpressionElement Current
                {
                    get;
                    private set;
                }

                /// <summary> Возвращает текущий оператор </summary>
                public EOperatorType? CurrenOperator
                {
                    get
                    {
                        // A null Current, which happens past the end, or any non-operator element
                        // yields null. That ends every operator loop.
                        return (this.Current as Operator)?.OperatorType;
                    }
                }

                /// <summary> Доступен ли на данный момент элемент с индексом <see cref="Index"/> </summary>
                private bool CanRead
                {
                    get
                    {
                        // This is also true at Index -1 before the first Next, but Current stays
                        // null until Next is called.
                        return this.Index < this.Elements.Length;
                    }
                }

                /// <summary> Переходит к следующему элементу для обработки </summary>
                /// <returns> Доступен ли следующий элемент для обработки </returns>
                public bool Next()
                {
                    this.Index++;
                    // Past the last element Current becomes null instead of throwing. This is how
                    // an operator with nothing after it is detected.
                    this.Current = this.CanRead ? this.Elements[this.Index] : null;

                    return this.CanRead;
                }

                /// <summary> Устанавливает контекст обработчика в исходное состояние </summary>
                public void Reset()
                {
                    this.Index = -1;
                    this.Current = null;
                }
            }
        }

        /// <summary> Фабрика для получения агрегаций, используемых при расчёте производных значений </summary>
        private sealed class DerivedAggregationFactory : AggregationFactory<object>
        {
            /// <summary>
            /// No base configuration is passed; keys are resolved from the AggregationKey alone.
            /// </summary>
            public DerivedAggregationFactory() : base(null)
            {
            }

            protected override LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension)
            {
                var value = Expression.Parameter(typeof(object));

                // The selector receives each boxed value and unboxes it to the dimension's CLR
                // type. A value whose runtime type differs from that type fails the cast when the
                // aggregator runs.
                return Expression.Lambda(
                    Expression.Convert(value, dimension.Type.GetRuntimeType()),
                    value);
            }
        }
    }
}
