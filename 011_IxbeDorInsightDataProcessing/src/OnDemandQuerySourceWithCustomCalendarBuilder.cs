/*
 * Rewrites an on-demand query so that dimensions whose transformation expressions use business
 * calendar functions (business-time differences, adding business time, and business-date tests)
 * become SQL expressions over calculated calendar rows. CreateSource first scans each document
 * item's linked derived field with CalendarFunctionFinder. It returns null when no item has such a
 * function; otherwise it runs the builder as a statement visitor over each expression. Each
 * visited function left-joins calendar row tables onto the main select and pushes a CASE-based
 * expression onto the visitor stack, which GetSqlExpression collects one block at a time. When any
 * dimension adds business time, a wrapper select is built over the main select: intermediate
 * values become aliased main-select columns, and a second calendar join in the wrapper finds the
 * target row. Calendar constants and date joins are cached for the life of one builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;

namespace IxbeDor.Insight.DataProcessing
{
    //---------------------------------------------------------------------------------------------
    internal sealed class OnDemandQuerySourceWithCustomCalendarBuilder:
        SqlLayerExpressionConverter
    {
        //-----------------------------------------------------------------------------------------
        private Dictionary<ObjectId, CalendarInfo> Calendars { get; } =
            new Dictionary<ObjectId, CalendarInfo>();

        //-----------------------------------------------------------------------------------------
        private Dictionary<(SqlSelect, ObjectId, ObjectExpression), CalculatedCalendarRowTable> JoinedCalendarTables { get; } =
            new Dictionary<(SqlSelect, ObjectId, ObjectExpression), CalculatedCalendarRowTable>();

        //-----------------------------------------------------------------------------------------
        private OnDemandQuerySourceWithCustomCalendarBuilder(
            ProjectCalendars projectCalendars,
            OnDemandQuerySource mainSource,
            StatementToObjectExpressionConverter converter,
            SqlSelect wrapperSelect,
            Project project,
             string locale, QueryParameters customParameters = null)
            : base(project, locale, null, null)
        {
            // Project calendars, the main source and the converter are required. The wrapper
            // select and custom parameters may be null; a null wrapper puts Visit(FieldOperand)
            // and PassToTopSelect into single-select mode.
            ProjectCalendars = projectCalendars ??
                throw new ArgumentNullException(nameof(projectCalendars));
            MainSource = mainSource ?? throw new ArgumentNullException(nameof(mainSource));
            Converter = converter ?? throw new ArgumentNullException(nameof(converter));
            WrapperSelect = wrapperSelect;
            CustomParameters = customParameters;
        }

        //-----------------------------------------------------------------------------------------
        private ProjectCalendars ProjectCalendars { get; }

        //-----------------------------------------------------------------------------------------
        private OnDemandQuerySource MainSource { get; }

        //-----------------------------------------------------------------------------------------
        private StatementToObjectExpressionConverter Converter { get; }

        //-----------------------------------------------------------------------------------------
        private SqlSelect WrapperSelect { get; }

        //-----------------------------------------------------------------------------------------
        private SqlSelect MainSelect => MainSource.Select;

        //-----------------------------------------------------------------------------------------
        private QueryParameters CustomParameters { get; }

        //-----------------------------------------------------------------------------------------
        private bool IsMainSelectLevel { get; set; }

        //-----------------------------------------------------------------------------------------
        public static OnDemandQuerySource CreateSource(
            OnDemandQuerySource mainSource,
            Project project,
            ReaderParameters parameters,
            QueryParameters queryParameters)
        {
            // Returns null when no document item has a business calendar function in its linked
            // transformation expression. Otherwise it returns an
            // OnDemandQuerySourceWithCustomCalendar carrying one SQL expression per such
            // dimension.
            if (mainSource == null)
                throw new ArgumentNullException(nameof(mainSource));

            // The root mapping source resolves both dimension links and field table aliases, so
            // the local function and the finder both use it.
            DBMappingSourceBase rootSource = mainSource.RootSource;

            // Resolves a dimension id to the transformation expression of the derived field its
            // link points at. It yields null when there is no link, or when the derived field is
            // absent or has no expression.
            BaseStatement FindTransformationExpression(string dimensionId)
            {
                var link = rootSource.FindLink(dimensionId, null);
                if (link == null)
                    return null;

                DBMappingSourceBase linkSource = rootSource.FindMappingSource(link.Path);
                return link.DerivedField(linkSource)?.TransformationExpression;
            }

            // Keeps only items that have a transformation expression in which
            // CalendarFunctionFinder finds a business calendar function. The finder throws if one
            // expression holds more than one such function or refers to an unknown table alias.
            // Each tuple carries the item id, its metadata type, the function type found and the
            // expression.
            List<(string dimension, MetadataType type, EOperandType? functionType, BaseStatement expression)> dimensions =
                mainSource.Document
                    .Items
                    .Select(dimensionItem => new { dimensionItem, statement = FindTransformationExpression(dimensionItem.Id) })
                    .Where(x => x.statement != null)
                    .Select(x => new { x.dimensionItem, x.statement, functionType = CalendarFunctionFinder.GetCustomCalendarFunctionType(x.statement, rootSource) })
                    .Where(x => x.functionType != null)
                    .Select(x => (x.dimensionItem.Id, x.dimensionItem.MetaType(), x.functionType, x.statement))
                    .ToList();

            // With no calendar dimensions there is nothing to rewrite, and no provider lookup or
            // connection check happens.
            if (!dimensions.Any())
                return null;

            // Calendar row tables are joined into the generated SQL, so the on-demand connection
            // must be usable in a single query with the project's deploy connection. Otherwise the
            // request is rejected before the builder is created.
            if (!mainSource.OnDemandConnection.CanMakeSingleQuery(project.DeployConnection))
                throw new InvalidOperationException("Custom calendar functions are not supported for external sources.");

            // Calendar data comes once per call from the globally registered ICalendarProvider and
            // is then read per calendar id through GetCalendarInfo.
            ProjectCalendars projectCalendars =
                GlobalServiceProvider.GetService<ICalendarProvider>().GetProjectCalendars(project);
            // The converter turns date argument statements into ObjectExpression keys, which
            // JoinCalendarTableByDate uses to reuse one join per date expression and calendar.
            var converter = new StatementToObjectExpressionConverter(project, mainSource.Document);
            // Adding business time needs a second level: its target row is found by joining
            // calendars onto values computed in the main select. A wrapper select over the main
            // select is therefore created when any dimension uses that function, and stays null
            // otherwise.
            SqlSelect wrapperSelect = dimensions.Any(item => item.functionType == EOperandType.DateAddBusinessFunction)
                ? new SqlSelect(mainSource.Select)
                : null;
            // One builder serves all dimensions, so calendar constants and cached date joins are
            // shared between them.
            var builder = new OnDemandQuerySourceWithCustomCalendarBuilder(
                projectCalendars, mainSource, converter, wrapperSelect, project, parameters.Locale, queryParameters);

            // Each dimension's expression is built at the outer level and tagged with the
            // dimension id as alias prefix. It is then typed with the dimension's metadata type
            // and keyed by dimension id.
            Dictionary<string, ITypedExpression<ISqlExpression>> customDimensions = dimensions
                .Select(dimension => new
                {
                    dimension,
                    expression = AddAliasPrefix(
                        builder.BuildCalendarDimension(dimension.expression), dimension.dimension)
                })
                .Select(x => Pair.Create(
                    x.dimension.dimension, TypedExpression.Typed(x.expression, x.dimension.type)))
                .ToDictionary();

            // The wrapper select, null when no dimension adds business time, is passed on together
            // with the built dimension expressions.
            return new OnDemandQuerySourceWithCustomCalendar(mainSource, wrapperSelect, customDimensions, project, parameters, queryParameters);
        }

        //-----------------------------------------------------------------------------------------
        private ISqlExpression BuildCalendarDimension(BaseStatement statement)
        {
            // Starting at the outer level makes plain fields of the dimension expression resolve
            // through main-select aliases when a wrapper exists. The arguments of calendar
            // functions are built at main-select level by the nested GetSqlExpression calls.
            return GetSqlExpression(statement, isMainSelectLevel: false);
        }

        //-----------------------------------------------------------------------------------------
        public override void Visit(DateDiffBusinessFunctionOperand operand)
        {
            // Arguments are read by position: start date, end date, then the calendar operand.
            // Each date is converted to a join key and is also translated to SQL inside the main
            // select, where the calendar joins are added.
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));

            // The ObjectExpression keys only identify the date arguments for join reuse; the SQL
            // translations below are what the join conditions compare.
            ObjectExpression dateFromKey = Converter.Convert(operand.ArgumentsStatements[0]);
            ObjectExpression dateToKey = Converter.Convert(operand.ArgumentsStatements[1]);

            // Each argument is translated in its own stack block at main-select level, so fields
            // inside it are not aliased through the wrapper.
            ITypedExpression<ISqlExpression> dateFrom = TypedExpression.Typed(
                GetSqlExpression(operand.ArgumentsStatements[0]), MetadataType.DateTime);
            ITypedExpression<ISqlExpression> dateTo = TypedExpression.Typed(
                GetSqlExpression(operand.ArgumentsStatements[1]), MetadataType.DateTime);

            // The third argument must be a plain calendar reference; GetCalendar throws otherwise.
            CalendarInfo calendarInfo =
                GetCalendar(operand.ArgumentsStatements[2]);

            // Each end gets its own left join of calendar rows matching its day. If both arguments
            // convert to the same key, the cached join is reused.
            CalculatedCalendarRowTable calendarFrom =
                JoinCalendarTableByDate(MainSelect, calendarInfo.Id, dateFrom, dateFromKey);
            CalculatedCalendarRowTable calendarTo =
                JoinCalendarTableByDate(MainSelect, calendarInfo.Id, dateTo, dateToKey);

            ITypedExpression<ISqlExpression> column;

            // All three units are differences of a working position taken at each end. Days
            // compare working-day counts, minutes compare working-minute positions, and hours
            // divide the minute difference by MinutesInHour, for example 510 minutes / 60, with
            // the result typed Int.
            switch (operand.Type)
            {
                case DateDiffBusinessFunctionType.Days:
                    column = GetDiffDaysExpression(
                        calendarInfo, calendarFrom, calendarTo, dateFrom, dateTo);
                    break;
                case DateDiffBusinessFunctionType.Hours:
                    column = TypedExpression.Typed(new SqlMathExpression(
                        GetDiffMinutesExpression(
                            calendarInfo, calendarFrom, calendarTo, dateFrom, dateTo).Expression,
                        SqlExtensions.OpDivide,
                        MinutesInHour), MetadataType.Int);
                    break;
                case DateDiffBusinessFunctionType.Minutes:
                    column = GetDiffMinutesExpression(
                        calendarInfo, calendarFrom, calendarTo, dateFrom, dateTo);
                    break;
                default:
                    throw new InvalidOperationException(
                        $"Unsupported {nameof(DateDiffBusinessFunctionType)}: {operand.Type}.");
            }

            // The result is computed from main-select joins. With a wrapper select it is added as
            // a main-select column and referenced through its alias; without one the expression is
            // used directly.
            ITypedExpression<ISqlExpression> selectColumn = PassToTopSelect(column);
            Stack.Add(selectColumn.Expression);
        }

        //-----------------------------------------------------------------------------------------
        public override void Visit(DateAddBusinessFunctionOperand operand)
        {
            // Requires the wrapper select, which CreateSource creates whenever any dimension uses
            // this function, because the result row is looked up by a join added to the wrapper.
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));
            if (WrapperSelect == null)
                throw new InvalidOperationException($"{nameof(WrapperSelect)} == null");

            // Arguments are read by position: the amount to add (days, hours or minutes according
            // to Type), the start date, then the calendar operand. Only the date gets a join key,
            // as only it is matched against calendar rows.
            ObjectExpression dateKey = Converter.Convert(operand.ArgumentsStatements[1]);

            ITypedExpression<ISqlExpression> daysToAdd = TypedExpression.Typed(
                GetSqlExpression(operand.ArgumentsStatements[0]), MetadataType.Int);
            ITypedExpression<ISqlExpression> date = TypedExpression.Typed(
                GetSqlExpression(operand.ArgumentsStatements[1]), MetadataType.DateTime);

            CalendarInfo calendarInfo =
                GetCalendar(operand.ArgumentsStatements[2]);

            // This main-select join supplies the start date's working-day and working-minute
            // positions.
            CalculatedCalendarRowTable calendar =
                JoinCalendarTableByDate(MainSelect, calendarInfo.Id, date, dateKey);

            ITypedExpression<ISqlExpression> column;

            switch (operand.Type)
            {
                // Days: compute the target working-day index in the main select. Then join, in the
                // wrapper, the business day whose WorkingDaysBefore equals that index, and keep
                // the source time of day.
                case DateDiffBusinessFunctionType.Days:
                    column = GetResultDayExpression(calendarInfo, calendar, date, daysToAdd);

                    // The index must be a main-select column because the wrapper join refers to it
                    // by alias; the ResultDay prefix names it.
                    MainSelect.AddColumn(
                        AddAliasPrefix(column.Expression, "ResultDay"));

                    // This join is not cached, so each visit adds its own wrapper-level calendar
                    // table.
                    CalculatedCalendarRowTable selectCalendar = JoinCalendarTableByWorkingDays(
                        WrapperSelect, calendarInfo.Id, TypedExpression.Alias(column, MainSelect));

                    // Seconds since the start of the source date's day; they are later added to
                    // the target day so the time of day is kept.
                    ITypedExpression<ISqlExpression> resultTime =
                        GetResultTimeExpression(calendarInfo, calendar, date);

                    MainSelect.AddColumn(
                        AddAliasPrefix(resultTime.Expression, "ResultTime"));
                    // The amount and the source date are also carried as main-select columns,
                    // because AddBusinessDaysExpression tests them at wrapper level for the
                    // zero-amount case.
                    MainSelect.AddColumn(
                        AddAliasPrefix(daysToAdd.Expression, "DaysToAdd"));
                    MainSelect.AddColumn(
                        AddAliasPrefix(date.Expression, "SourceDate"));


                    // Every input is referenced through main-select aliases and selectCalendar is
                    // the wrapper join. The result therefore belongs to the wrapper and is pushed
                    // without PassToTopSelect.
                    column = AddBusinessDaysExpression(calendarInfo, selectCalendar,
                        TypedExpression.Alias(column, MainSelect), TypedExpression.Alias(resultTime, MainSelect),
                        TypedExpression.Alias(daysToAdd, MainSelect), TypedExpression.Alias(date, MainSelect));

                    break;

                case DateDiffBusinessFunctionType.Hours:
                    // Fallthrough
                case DateDiffBusinessFunctionType.Minutes:
                    // The amount, held in daysToAdd for every unit, is turned into minutes: 2
                    // hours become 120 minutes, while minutes are used as given.
                    ITypedExpression<ISqlExpression> minutes = operand.Type == DateDiffBusinessFunctionType.Hours
                        ? (ITypedExpression<ISqlExpression>)(new SqlMathExpression(
                            daysToAdd.Expression, SqlExtensions.OpMultiply, MinutesInHour)).Typed(MetadataType.Int)
                        : daysToAdd;

                    // Target working-minute position is the start date's position plus the minutes
                    // to add, for example 1245 + 120 = 1365.
                    ITypedExpression<ISqlExpression> resultMinutes =
                        GetResultMinutesExpression(calendarInfo, calendar, date, minutes);

                    // Stored as a main-select column because the wrapper join and the final
                    // expression both refer to it by alias.
                    MainSelect.AddColumn(AddAliasPrefix(resultMinutes.Expression, "ResultMinutes"));

                    // The wrapper join picks the calendar row whose working-minute range contains
                    // the target position.
                    selectCalendar =
                        JoinCalendarTableByWorkingMinutes(WrapperSelect, calendarInfo.Id,
                            TypedExpression.Alias(resultMinutes, MainSelect));
                    // AddBusinessMinutesExpression turns the offset inside that row into a
                    // date-time, clamped at the calendar's bounds.
                    column = AddBusinessMinutesExpression(
                        calendarInfo, selectCalendar, TypedExpression.Alias(resultMinutes, MainSelect));
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Unsupported {nameof(DateDiffBusinessFunctionType)}: {operand.Type}.");
            }

            // The expression already refers to wrapper-level tables and aliases, so it goes on the
            // stack unchanged.
            Stack.Add(column.Expression);
        }

        //-----------------------------------------------------------------------------------------
        public override void Visit(IsBusinessDateFunctionOperand operand)
        {
            // Arguments are the date and then the calendar operand; the date's calendar row is
            // left-joined in the main select and the test reads from that row.
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));

            ObjectExpression dateKey = Converter.Convert(operand.ArgumentsStatements[0]);

            ITypedExpression<ISqlExpression> date = TypedExpression.Typed(
                GetSqlExpression(operand.ArgumentsStatements[0]), MetadataType.DateTime);

            CalendarInfo calendarInfo =
                GetCalendar(operand.ArgumentsStatements[1]);

            CalculatedCalendarRowTable calendar =
                JoinCalendarTableByDate(MainSelect, calendarInfo.Id, date, dateKey);

            ITypedExpression<ISqlExpression> column;

            switch (operand.Type)
            {
                // A date without a matching calendar row yields a null IsBusiness, which
                // GetIsBusinessDayExpression maps to 0.
                case IsBusinessDateFunctionType.Day:
                    column = GetIsBusinessDayExpression(calendar);
                    break;

                // Time: the full date-time is compared against the working window of its day's
                // row.
                case IsBusinessDateFunctionType.Time:
                    column = GetIsBusinessTimeExpression(calendar, date);
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Unsupported {nameof(IsBusinessDateFunctionType)}: {operand.Type}.");
            }

            // Passed up through the main select in the same way as a difference result.
            ITypedExpression<ISqlExpression> selectColumn = PassToTopSelect(column);
            Stack.Add(selectColumn.Expression);
        }

        //-----------------------------------------------------------------------------------------
        public override void Visit(FieldOperand eventFieldOperand)
        {
            // Fields come from the main source. When a wrapper select exists and the field is
            // outside calendar function arguments, it is referenced through main-select aliases,
            // since the dimension expression is then evaluated in the wrapper.
            if (eventFieldOperand == null)
                throw new ArgumentNullException(nameof(eventFieldOperand));

            ITypedExpression<ISqlExpression> field = 
                MainSource.GetField(eventFieldOperand.FieldId, eventFieldOperand.TableAlias);
            if (WrapperSelect != null && !IsMainSelectLevel)
                field = TypedExpression.Alias(field, MainSelect);
            Stack.Add(field.Expression);
        }

        //-----------------------------------------------------------------------------------------
        public override void Visit(CustomQueryParameterOperand customQueryParameter)
        {
            // When custom parameters are present, the operand is replaced and the replacement is
            // visited by this builder, so any fields in it are handled above. Without them the
            // base conversion applies.
            if (CustomParameters != null)
                CustomParameters.ReplaceParameter(customQueryParameter).Accept(this);
            else
                base.Visit(customQueryParameter);
        }

        //-----------------------------------------------------------------------------------------
        private ITypedExpression<ISqlExpression> PassToTopSelect(ITypedExpression<ISqlExpression> column)
        {
            // Without a wrapper select there is only one level, so the column is returned
            // unchanged.
            return WrapperSelect != null ? WrapColumn(column) : column;
        }

        //-----------------------------------------------------------------------------------------
        private ITypedExpression<ISqlExpression> WrapColumn(ITypedExpression<ISqlExpression> column)
        {
            // Reached only through PassToTopSelect, and only when a wrapper select exists.
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            // Adds the expression as a main-select column, then returns its reference through the
            // main select's alias for use at wrapper level.
            MainSelect.AddColumn(column.Expression);
            return TypedExpression.Alias(column, MainSelect);
        }

        //-----------------------------------------------------------------------------------------
        private CalendarInfo GetCalendar(BaseStatement statement)
        {
            // The calendar argument must be a math expression whose only element is a
            // CalendarOperand. SingleOrDefault throws when there are several elements, and any
            // other shape ends in the exception below.
            var calendarOperand = (statement as MathExpression)?.ExpressionElements.SingleOrDefault() as
                CalendarOperand;

            if (calendarOperand != null)
                return GetCalendarInfo(calendarOperand.Calendar.ObjectId());

            throw new InvalidOperationException($"Expected {nameof(CalendarOperand)} instead of {statement}");
        }

        //-----------------------------------------------------------------------------------------
        private CalendarInfo GetCalendarInfo(ObjectId calendarId)
        {
            // Calendars caches the constants per calendar id for the life of this builder, so
            // functions using the same calendar share one CalendarInfo.
            return Calendars.GetOrAdd(calendarId, () => CreateCalendarInfo(calendarId));
        }

        //-----------------------------------------------------------------------------------------
        private CalendarInfo CreateCalendarInfo(ObjectId calendarId)
        {
            // Calendar data comes from the ProjectCalendars fetched in CreateSource.
            return new CalendarInfo(ProjectCalendars.GetCalendar(calendarId));
        }

        //-----------------------------------------------------------------------------------------
        private ISqlExpression GetSqlExpression(BaseStatement statement, bool isMainSelectLevel = true)
        {
            // Visits one statement in its own stack block and returns the first expression pushed
            // there, or null if none was pushed.
            if (statement == null)
                throw new ArgumentNullException(nameof(statement));

            // The block keeps this visit's pushes apart from an outer visit still in progress,
            // such as the calendar function whose argument is being built.
            Stack.BeginBlock();
            // Visit(FieldOperand) reads this flag. It is set for this visit and then cleared
            // rather than restored, so the outer visit carries on at the outer level.
            IsMainSelectLevel = isMainSelectLevel;
            Visit(statement);
            IsMainSelectLevel = false;
            return Stack.EndBlock<ISqlExpression>().FirstOrDefault();
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetResultDayExpression(
            CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendar,
            ITypedExpression<ISqlExpression> date,
            ITypedExpression<ISqlExpression> daysToAdd)
        {
            // Target working-day index is the start date's index plus daysToAdd. The start index
            // is 0 before the calendar's first start, TotalDays after its last end,
            // WorkingDaysAfter minus 1 for a non-negative amount, and WorkingDaysBefore otherwise.
            // Example: WorkingDaysAfter 11 with daysToAdd 3 gives 11 - 1 + 3 = 13;
            // WorkingDaysBefore 10 with daysToAdd -2 gives 8.
            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (date == null)
                throw new ArgumentNullException(nameof(date));
            if (daysToAdd == null)
                throw new ArgumentNullException(nameof(daysToAdd));

            return TypedExpression.Typed(SqlExtensions.Math(
                new SqlCase(calendar.WorkingDaysBefore.Expression,
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendarInfo.FirstStart.Expression),
                        SqlExtensions.Zero),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendarInfo.LastEnd.Expression),
                        calendarInfo.TotalDays.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(daysToAdd.Expression, SqlExtensions.OpGreaterThanOrEqual, SqlExtensions.Zero),
                        SqlExtensions.Math(calendar.WorkingDaysAfter.Expression, SqlExtensions.OpSubtract, SqlExtensions.One))),
                SqlExtensions.OpAdd,
                daysToAdd.Expression), MetadataType.Int);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetResultTimeExpression(
            CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendar,
            ITypedExpression<ISqlExpression> date)
        {
            // Only the date shapes the value: the number of seconds from the start of its day, for
            // example 09:30 gives 34200.
            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (date == null)
                throw new ArgumentNullException(nameof(date));

            return TypedExpression.Typed(GetMinutesFromDayStartExpression(date.Expression), MetadataType.DateTime);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetResultMinutesExpression(
            CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendar,
            ITypedExpression<ISqlExpression> date,
            ITypedExpression<ISqlExpression> minutesToAdd)
        {
            // Start position in working minutes plus minutesToAdd. The start is 0 before the first
            // start, TotalMinutes after the last end, WorkingMinutesBefore before the row's start
            // time, WorkingMinutesAfter after its end time, and otherwise WorkingMinutesBefore
            // plus the minutes since StartTime. Example: StartTime 09:00, WorkingMinutesBefore
            // 1200 and a date at 09:45 give 1245.
            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (date == null)
                throw new ArgumentNullException(nameof(date));
            if (minutesToAdd == null)
                throw new ArgumentNullException(nameof(minutesToAdd));

            return TypedExpression.Typed(SqlExtensions.Math(
                    new SqlCase(SqlExtensions.Math(calendar.WorkingMinutesBefore.Expression, SqlExtensions.OpAdd,
                            SqlExtensions.DateDiff(ETimeInterval.Minute1, calendar.StartTime.Expression, date.Expression)),
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendarInfo.FirstStart.Expression),
                            SqlExtensions.Zero),
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendarInfo.LastEnd.Expression),
                            calendarInfo.TotalMinutes.Expression),
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendar.StartTime.Expression),
                            calendar.WorkingMinutesBefore.Expression),
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendar.EndTime.Expression),
                            calendar.WorkingMinutesAfter.Expression)),
                    SqlExtensions.OpAdd,
                    minutesToAdd.Expression), MetadataType.Int);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> AddBusinessMinutesExpression(CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendar, ITypedExpression<ISqlExpression> resultMinutes)
        {
            // Turns a target working-minute position into a date on the row joined by
            // JoinCalendarTableByWorkingMinutes: StartTime plus the minutes past that row's
            // WorkingMinutesBefore. Positions at or below 0 clamp to the first start; positions at
            // or beyond TotalMinutes clamp to the last end minus one hour. Example:
            // WorkingMinutesBefore 1320, StartTime 09:00 and position 1365 give 09:45.
            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (resultMinutes == null)
                throw new ArgumentNullException(nameof(resultMinutes));

            return
                TypedExpression.Typed(new SqlCase(
                    SqlExtensions.DateAdd(calendar.StartTime.Expression, ETimeInterval.Minute1,
                        SqlExtensions.Math(resultMinutes.Expression, SqlExtensions.OpSubtract,
                            calendar.WorkingMinutesBefore.Expression)),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(resultMinutes.Expression, SqlExtensions.OpLessThanOrEqual,
                            SqlExtensions.Zero), calendarInfo.FirstStart.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(resultMinutes.Expression, SqlExtensions.OpGreaterThanOrEqual,
                            calendarInfo.TotalMinutes.Expression),
                        calendarInfo.LastEndMinusOneHour.Expression)), MetadataType.DateTime);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> AddBusinessDaysExpression(CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendar,
            ITypedExpression<ISqlExpression> resultDay, ITypedExpression<ISqlExpression> resultTime, ITypedExpression<ISqlExpression> daysToAdd, ITypedExpression<ISqlExpression> sourceDate)
        {
            // The target date is the Day of the business row joined by working days plus
            // resultTime seconds, so a 14:30 source lands at 14:30 on the target day. A zero
            // amount returns the source date, an index at or past TotalDays gives the last end
            // minus one hour, and a negative index gives the first start. The default applies only
            // when none of these hold.
            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (resultDay == null)
                throw new ArgumentNullException(nameof(resultDay));
            if (resultTime == null)
                throw new ArgumentNullException(nameof(resultTime));

            return TypedExpression.Typed(new SqlCase(SqlExtensions.DateAdd(calendar.Day.Expression, ETimeInterval.Second1, resultTime.Expression),
                new KeyValuePair<ISqlExpression, ISqlExpression>(
                    SqlExtensions.Math(daysToAdd.Expression, SqlExtensions.OpEqual, SqlExtensions.Zero), sourceDate.Expression),
                  new KeyValuePair<ISqlExpression, ISqlExpression>(
                    SqlExtensions.Math(resultDay.Expression, SqlExtensions.OpGreaterThanOrEqual, calendarInfo.TotalDays.Expression),
                     calendarInfo.LastEndMinusOneHour.Expression),
                 new KeyValuePair<ISqlExpression, ISqlExpression>(
                     SqlExtensions.Math(resultDay.Expression, SqlExtensions.OpLessThan,
                         SqlExtensions.Zero), calendarInfo.FirstStart.Expression)), MetadataType.DateTime);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetIsBusinessDayExpression(CalculatedCalendarRowTable calendar)
        {
            // A left join leaves IsBusiness null for dates without a calendar row, and IsNull
            // makes such dates count as not business days.
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));

            return TypedExpression.Typed(SqlExtensions.IsNull(
                calendar.IsBusiness.Expression, SqlExtensions.Zero), MetadataType.Bool);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetIsBusinessTimeExpression(
            CalculatedCalendarRowTable calendar, ITypedExpression<ISqlExpression> time)
        {
            // Yields 1 only on a business day with the time inside the half-open window from
            // StartTime to EndTime, so a time equal to EndTime is outside.
            if (calendar == null)
                throw new ArgumentNullException(nameof(calendar));
            if (time == null)
                throw new ArgumentNullException(nameof(time));

            return TypedExpression.Typed(SqlExtensions.IfThenElse(
                    SqlExtensions.Math(calendar.IsBusiness.Expression, SqlExtensions.OpEqual, SqlExtensions.One,
                        SqlExtensions.OpAnd,
                        time.Expression, SqlExtensions.OpGreaterThanOrEqual, calendar.StartTime.Expression,
                        SqlExtensions.OpAnd,
                        time.Expression, SqlExtensions.OpLessThan, calendar.EndTime.Expression),
                    SqlExtensions.One, SqlExtensions.Zero),
                MetadataType.Bool);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetDiffMinutesExpression(CalendarInfo calendarInfo,
            CalculatedCalendarRowTable calendarFrom, CalculatedCalendarRowTable calendarTo,
            ITypedExpression<ISqlExpression> fromDate, ITypedExpression<ISqlExpression> toDate)
        {
            // Working-minute position of a date: 0 before the calendar's first start, TotalMinutes
            // after its last end, WorkingMinutesBefore up to the row's start time,
            // WorkingMinutesAfter from its end time on, and otherwise WorkingMinutesBefore plus
            // the minutes since StartTime.
            SqlCase CreateCase(
                CalculatedCalendarRowTable calendar, ITypedExpression<ISqlExpression> date) =>
                new SqlCase(SqlExtensions.Math(
                        calendar.WorkingMinutesBefore.Expression,
                        SqlOperator.Add,
                        SqlExtensions.DateDiff(ETimeInterval.Minute1,
                            calendar.StartTime.Expression, date.Expression)),

                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendarInfo.FirstStart.Expression),
                        SqlExtensions.Zero),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendarInfo.LastEnd.Expression),
                        calendarInfo.TotalMinutes.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendar.StartTime.Expression),
                        calendar.WorkingMinutesBefore.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendar.EndTime.Expression),
                        calendar.WorkingMinutesAfter.Expression)
                );

            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendarFrom == null)
                throw new ArgumentNullException(nameof(calendarFrom));
            if (calendarTo == null)
                throw new ArgumentNullException(nameof(calendarTo));
            if (fromDate == null)
                throw new ArgumentNullException(nameof(fromDate));
            if (toDate == null)
                throw new ArgumentNullException(nameof(toDate));

            // The difference of the two positions is the working minutes between the dates.
            // Example: 10:00 on a day with WorkingMinutesBefore 0 and StartTime 09:00 gives 60,
            // and 10:30 on a later day with WorkingMinutesBefore 480 gives 570, so the result is
            // 510. It is negative when the end date precedes the start.
            SqlCase minuteTo = CreateCase(calendarTo, toDate);
            SqlCase minuteFrom = CreateCase(calendarFrom, fromDate);

            return TypedExpression.Typed(new SqlMathExpression(minuteTo, SqlExtensions.OpSubtract, minuteFrom), MetadataType.Int);
        }

        //-----------------------------------------------------------------------------------------
        private static ITypedExpression<ISqlExpression> GetDiffDaysExpression(
            CalendarInfo calendarInfo, CalculatedCalendarRowTable calendarFrom,
            CalculatedCalendarRowTable calendarTo, ITypedExpression<ISqlExpression> fromDate,
            ITypedExpression<ISqlExpression> toDate)
        {
            // Working-day position of a date: 0 before the calendar's first start, TotalDays after
            // its last end, WorkingDaysAfter from the row's end time on, and WorkingDaysBefore up
            // to the start time and in every other case.
            SqlCase CreateCase(CalculatedCalendarRowTable calendar, ITypedExpression<ISqlExpression> date) =>
                new SqlCase(calendar.WorkingDaysBefore.Expression,
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendarInfo.FirstStart.Expression),
                        SqlExtensions.Zero),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendarInfo.LastEnd.Expression),
                        calendarInfo.TotalDays.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpLessThanOrEqual, calendar.StartTime.Expression),
                        calendar.WorkingDaysBefore.Expression),
                    new KeyValuePair<ISqlExpression, ISqlExpression>(
                        SqlExtensions.Math(date.Expression, SqlExtensions.OpGreaterThanOrEqual, calendar.EndTime.Expression),
                        calendar.WorkingDaysAfter.Expression));

            if (calendarInfo == null)
                throw new ArgumentNullException(nameof(calendarInfo));
            if (calendarFrom == null)
                throw new ArgumentNullException(nameof(calendarFrom));
            if (calendarTo == null)
                throw new ArgumentNullException(nameof(calendarTo));
            if (fromDate == null)
                throw new ArgumentNullException(nameof(fromDate));
            if (toDate == null)
                throw new ArgumentNullException(nameof(toDate));

            // Example: WorkingDaysBefore 3 at the start date and WorkingDaysAfter 8 at an end date
            // past its end time give 8 - 3 = 5.
            SqlCase daysTo = CreateCase(calendarTo, toDate);
            SqlCase daysFrom = CreateCase(calendarFrom, fromDate);

            return TypedExpression.Typed(SqlExtensions.Math(daysTo, SqlExtensions.OpSubtract, daysFrom), MetadataType.Int);
        }

        //-----------------------------------------------------------------------------------------
        private CalculatedCalendarRowTable JoinCalendarTableByDate(SqlSelect select, ObjectId calendarId,
            ITypedExpression<ISqlExpression> date, ObjectExpression dateKey)
        {
            // Left-joins the calculated calendar rows of one calendar for the date's day onto
            // select, and returns the table handle whose columns the CASE builders read.
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (date == null)
                throw new ArgumentNullException(nameof(date));

            // Repeated requests with an equal select, calendar and date key return the table
            // already joined, so a date used twice adds only one join.
            var key = (select, calendarId, dateKey);

            if (JoinedCalendarTables.TryGetValue(key, out CalculatedCalendarRowTable calendarRowTable))
                return calendarRowTable;

            var calendar = new CalculatedCalendarRowTable();
            // The calendar id becomes a constant in the ON condition, so joins for different
            // calendars never share rows.
            var calendarIdConstant = new SqlConstant(calendarId.Id);

            // DAY_START truncates the date to its day so it can match the Day column of the
            // calendar rows.
            var dayStart = new SqlFunction("DAY_START", date.Expression);

            var on = SqlExtensions.Math(
                calendar.CalendarId.Expression, SqlExtensions.OpEqual, calendarIdConstant,
                SqlExtensions.OpAnd,
                dayStart, SqlExtensions.OpEqual, calendar.Day.Expression);

            // A left join keeps query rows whose day has no calendar row; their calendar columns
            // are then null, which the CASE branches and IsNull handle.
            select.AddJoin(SqlJoinType.Left, calendar.Table, on);

            // Registered only after the join is added, so the cache holds only tables present in
            // select.
            JoinedCalendarTables.Add(key, calendar);

            return calendar;
        }

        //-----------------------------------------------------------------------------------------
        private CalculatedCalendarRowTable JoinCalendarTableByWorkingDays(SqlSelect select, ObjectId calendarId,
            ITypedExpression<ISqlExpression> resultDay)
        {
            // Finds the business day whose WorkingDaysBefore equals the computed index; for
            // example, index 13 matches the business day with 13 working days before it. This join
            // is not cached: each call adds one.
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (resultDay == null)
                throw new ArgumentNullException(nameof(resultDay));

            var calendar = new CalculatedCalendarRowTable();
            var calendarIdConstant = new SqlConstant(calendarId.Id);

            var on = SqlExtensions.Math(
                calendar.CalendarId.Expression, SqlExtensions.OpEqual, calendarIdConstant,
                SqlExtensions.OpAnd,
                resultDay.Expression, SqlExtensions.OpEqual, calendar.WorkingDaysBefore.Expression, SqlExtensions.OpAnd,
                calendar.IsBusiness.Expression, SqlExtensions.OpEqual, SqlExtensions.One);

            select.AddJoin(SqlJoinType.Left, calendar.Table, on);

            return calendar;
        }

        //-----------------------------------------------------------------------------------------
        private CalculatedCalendarRowTable JoinCalendarTableByWorkingMinutes(SqlSelect select, ObjectId calendarId,
            ITypedExpression<ISqlExpression> resultMinutes)
        {
            // Matches the row whose working-minute range holds the target: WorkingMinutesBefore at
            // most the target and WorkingMinutesAfter above it. For example, 1365 falls in a row
            // spanning 1320 to 1800.
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (resultMinutes == null)
                throw new ArgumentNullException(nameof(resultMinutes));

            var calendar = new CalculatedCalendarRowTable();
            var calendarIdConstant = new SqlConstant(calendarId.Id);

            var on = SqlExtensions.Math(
                calendar.CalendarId.Expression, SqlExtensions.OpEqual, calendarIdConstant,
                SqlExtensions.OpAnd,
                resultMinutes.Expression, SqlExtensions.OpGreaterThanOrEqual,
                calendar.WorkingMinutesBefore.Expression, SqlExtensions.OpAnd,
                resultMinutes.Expression, SqlExtensions.OpLessThan, calendar.WorkingMinutesAfter.Expression);

            select.AddJoin(SqlJoinType.Left, calendar.Table, on);

            return calendar;
        }

        //-----------------------------------------------------------------------------------------
        private static ISqlExpression GetMinutesFromDayStartExpression(ISqlExpression date)
        {
            // The difference is taken in seconds from the start of the date's day, for example
            // 01:00 gives 3600.
            ISqlExpression dayStart = SqlExtensions.IntervalStart(date, ETimeInterval.Day1);
            return SqlExtensions.DateDiff(ETimeInterval.Second1, dayStart, date);
        }

        //-----------------------------------------------------------------------------------------
        private static ISqlExpression AddAliasPrefix(ISqlExpression expression, string aliasPrefix)
        {
            // Sets the prefix on the given instance and returns that same instance; a null
            // expression is passed through.
            if (expression != null)
                expression.AliasPrefix = aliasPrefix;
            return expression;
        }

        //-----------------------------------------------------------------------------------------
        private static SqlConstant MinutesInHour { get; } = new SqlConstant(60);

        //-----------------------------------------------------------------------------------------
        private sealed class CalendarInfo
        {
            //-------------------------------------------------------------------------------------
            public CalendarInfo(CalculatedCalendar calendar)
            {
                // Holds one calculated calendar's bounds and totals as typed SQL constants for the
                // CASE builders; every value is read once, here.
                if (calendar == null)
                    throw new ArgumentNullException(nameof(calendar));

                Id = calendar.CalendarId;
                FirstStart = new SqlConstant(calendar.FirstStart).Typed(MetadataType.DateTime);
                LastStart = new SqlConstant(calendar.LastStart).Typed(MetadataType.DateTime);
                LastEnd = new SqlConstant(calendar.LastEnd).Typed(MetadataType.DateTime);
                // The one-hour shift is applied to the calendar's last end before it becomes a
                // constant; it is the clamp value for results past the calendar's end.
                LastEndMinusOneHour = new SqlConstant(calendar.LastEnd.AddHours(-1)).Typed(MetadataType.Int);
                // TotalDays and TotalMinutes are the positions given to dates after the last end,
                // and the upper clamp for target positions.
                TotalDays = new SqlConstant(calendar.TotalDays).Typed(MetadataType.Int);
                TotalMinutes = new SqlConstant(calendar.TotalMinutes).Typed(MetadataType.Int);
            }

            //-------------------------------------------------------------------------------------
            public ObjectId Id { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> FirstStart { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> LastStart { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> LastEnd { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> LastEndMinusOneHour { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> TotalDays { get; }

            //-------------------------------------------------------------------------------------
            public ITypedExpression<SqlConstant> TotalMinutes { get; }
        }

        //-----------------------------------------------------------------------------------------
        private sealed class CalendarFunctionFinder : StatementVisitorBase
        {
            //-------------------------------------------------------------------------------------
            private CalendarFunctionFinder(DBMappingSourceBase rootSource)
            {
                // CalendarFunctionFinder visits one statement and records the type of the business
                // calendar function it meets, following fields into derived field expressions; the
                // root source resolves field table aliases.
                RootSource = rootSource ?? throw new ArgumentNullException(nameof(rootSource));
            }

            //-------------------------------------------------------------------------------------
            private DBMappingSourceBase RootSource { get; }

            //-------------------------------------------------------------------------------------
            private EOperandType? FunctionType { get; set; }

            //-------------------------------------------------------------------------------------
            public static EOperandType? GetCustomCalendarFunctionType(BaseStatement statement,
                DBMappingSourceBase rootSource)
            {
                // A fresh finder is made for each statement, so FunctionType starts empty; null
                // means no business calendar function was found.
                var finder = new CalendarFunctionFinder(rootSource);
                finder.Visit(statement);
                return finder.FunctionType;
            }

            //-------------------------------------------------------------------------------------
            public override void Visit(DateDiffBusinessFunctionOperand operand)
            {
                SetCheckedFunctionType(operand);
            }

            //-------------------------------------------------------------------------------------
            public override void Visit(DateAddBusinessFunctionOperand operand)
            {
                SetCheckedFunctionType(operand);
            }

            //-------------------------------------------------------------------------------------
            public override void Visit(IsBusinessDateFunctionOperand operand)
            {
                SetCheckedFunctionType(operand);
            }

            //-------------------------------------------------------------------------------------
            public override void Visit(FieldOperand eventFieldOperand)
            {
                if (eventFieldOperand == null)
                    throw new ArgumentNullException(nameof(eventFieldOperand));

                // Field table aliases are resolved among the root source's mapping sources; an
                // unknown alias raises an ArgumentException, which aborts CreateSource before any
                // SQL is built.
                DBMappingSourceBase mappingSource = RootSource.MappingSources(true)
                    .FirstOrDefault(item => item.AliasOrName == eventFieldOperand.TableAlias);

                if (mappingSource == null)
                    throw new ArgumentException($"DataSource with name '{eventFieldOperand.TableAlias}' is not found");

                // A field backed by a derived field is followed into its transformation
                // expression, so a function reached through a derived field is found too.
                DerivedField derivedField = mappingSource.DerivedFields.GetItemOrDefault(eventFieldOperand.FieldId);
                if (!derivedField.IsNullOrEmpty())
                    Visit(derivedField.TransformationExpression);
            }

            //-------------------------------------------------------------------------------------
            private void SetCheckedFunctionType(SpecialFunctionOperandBase operand)
            {
                // Shared by all three calendar function visits.
                if (operand == null)
                    throw new ArgumentNullException(nameof(operand));

                // Any second business calendar function in the statement fails here, whether it is
                // nested in an argument, a sibling, or reached through a derived field.
                if (FunctionType.HasValue)
                    throw new InvalidOperationException("Embedded business calendar functions are not supported.");

                // The type is recorded before the arguments are visited, so a function inside them
                // hits the check above.
                FunctionType = operand.OperandType;

                foreach (BaseStatement sourceStatement in operand.ArgumentsStatements)
                    sourceStatement.Accept(this);
            }
        }
    }
}
