/*
 * Turns a component's data rows into the arrays the lag finder needs, runs the search and writes
 * the coefficients and fit statistics back onto the component. Work happens only with more than
 * one series filter. In each row the last cell is the output series and the earlier cells are the
 * inputs. CovertData groups rows by time point and gives each distinct combination of scope cells
 * its own dimension index. ConvertCoefficients then appends the constant term after the per-series
 * coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.Common.DataService;
using LagsFinder;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code.Regression
{
	public static class RegressionCalculator
	{
		public static void CalculateRegression(InsightService.SessionDocuments sessionDocuments, ComponentData data, DataRequestConfiguration configuration)
		{
			if (configuration.SeriesFilters.Count > 1)
			{
				float[, ,] incomings;
				float[,] outgoings;
				DateTime[] timepoints;
				CovertData(sessionDocuments, data, configuration, out incomings, out outgoings, out timepoints);
				var result = Finder.Find(incomings, outgoings, timepoints, ConvertLag(configuration.MaxLag));
				data.RegressionCoefficients =  ConvertCoefficients(result);
				data.RegressionParameter = result.RegressionParameters;
			}
		}

		private static void CovertData(InsightService.SessionDocuments sessionDocuments, ComponentData data, DataRequestConfiguration configuration,
			out float[, ,] incomings, out float[,] outgoings, out DateTime[] timePoints)
		{
			var timeDimenseionData = new Dictionary<DateTime, List<RowData>>();
			var dimensionValuesDictionary = new Dictionary<ScopeCells, int>();
			var timeDrillDown = configuration.ComponentDefinition.FindDrillDown(configuration.DrillDownIds.FirstOrDefault()) as TimeDrillDown;
			// Iterates over a copy so that removing rows from data.DataRows during the loop is
			// allowed.
			foreach (var row in new List<RowData>(data.DataRows))
			{
				if (row.ScopeCells.Count > 1)
					data.DataRows.Remove(row);
				// Only rows whose scope-cell count equals the number of drill-downs are grouped.
				// The first scope cell supplies the time and the whole set of scope cells selects
				// the dimension.
				if (row.ScopeCells.Count > 0 && row.ScopeCells.Count == configuration.DrillDownIds.Count)
				{
					var date = DateTime.Now;
					if (row.ScopeCells[0].RawResult is DateTimeInterval)
					{
						date = ((DateTimeInterval)row.ScopeCells[0].RawResult).From;
						// Snaps the interval start to the start of its period for the drill-down
						// frequency, so rows in the same period share one time point.
						if (timeDrillDown != null)
							date = TimeIntervalUtils.NearestStartTime(date, timeDrillDown.Frequency, sessionDocuments.DateTimeFormat.FirstDayOfWeek);
					}
					if (!timeDimenseionData.ContainsKey(date))
						timeDimenseionData.Add(date, new List<RowData>());
					timeDimenseionData[date].Add(row);
					
					var key = new ScopeCells(row.ScopeCells);
					if (!dimensionValuesDictionary.ContainsKey(key))
						dimensionValuesDictionary.Add(key, dimensionValuesDictionary.Count);
				}

			}
			// The series axis is SeriesFilters.Count - 1 because the last series is the output,
			// not a regressor.
			incomings = new float[timeDimenseionData.Count, configuration.SeriesFilters.Count - 1, dimensionValuesDictionary.Count];
			outgoings = new float[timeDimenseionData.Count, dimensionValuesDictionary.Count];
			timePoints = new DateTime[timeDimenseionData.Count];
			var time_point = 0;
			// Time points are written in ascending date order, which gives the lag search a
			// chronological time axis.
			foreach (var timepoint in timeDimenseionData.OrderBy(pair => pair.Key))
			{
				timePoints[time_point] = timepoint.Key;
				foreach (var row in timepoint.Value)
				{
					var dimension = dimensionValuesDictionary[new ScopeCells(row.ScopeCells)];
					for (int i = 0; i < row.Cells.Count - 1; i++)
					{
						incomings[time_point, i, dimension] = (float)Convert.ToDouble(row.Cells[i].RawResult);
					}
					if (row.Cells.Count > 0)
						outgoings[time_point, dimension] = (float)Convert.ToDouble(row.Cells[row.Cells.Count - 1].RawResult);
				}
				time_point++;
			}
		}

		private static List<RegressionCoefficient> ConvertCoefficients(RegressionLagModel result)
		{
			var coefficients = result.RegressorsCoefficients.Select<RegressionLagCoefficient, RegressionCoefficient>(ConvertCoefficient).ToList();
			// The constant term goes last and has no period set.
			coefficients.Add(new RegressionCoefficient { Coefficient = result.ConstantCoefficient });
			return coefficients;
		}

		private static RegressionCoefficient ConvertCoefficient(RegressionLagCoefficient lagCoefficient)
		{
			return new RegressionCoefficient {
				Coefficient = lagCoefficient.Coefficient,
				Period = ConvertLag(lagCoefficient.Period),
				PeriodValue = lagCoefficient.PeriodValue
			};
		}

		private static ETimeInterval ConvertLag(ELagPeriod lag)
		{
			switch (lag)
			{
				case ELagPeriod.Day:
					return ETimeInterval.Day1;
				case ELagPeriod.Month:
					return ETimeInterval.Month1;
				default:
					return default(ETimeInterval);
			}
		}
		/// <summary>
		/// Months, quarters and years are fixed spans of 30, 90 and 365 days, and any interval not
		/// listed maps to zero.
		/// </summary>
		private static TimeSpan ConvertLag(ETimeInterval maxTimeLag)
		{
			switch (maxTimeLag)
			{
				case ETimeInterval.Second1:
					return TimeSpan.FromSeconds(1);
				case ETimeInterval.Minute1:
					return TimeSpan.FromMinutes(1);
				case ETimeInterval.Hour1:
					return TimeSpan.FromHours(1);
				case ETimeInterval.Day1:
					return TimeSpan.FromDays(1);
				case ETimeInterval.Week1:
					return TimeSpan.FromDays(7);
				case ETimeInterval.Month1:
					return TimeSpan.FromDays(30);
				case ETimeInterval.Quarter1:
					return TimeSpan.FromDays(90);
				case ETimeInterval.Year1:
					return TimeSpan.FromDays(365);
				default:
					return TimeSpan.Zero;
			}
		}
	}
}
